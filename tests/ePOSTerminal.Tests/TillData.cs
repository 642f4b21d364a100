using LorlaNex.Models;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace ePOSTerminal.Tests;

/// <summary>What a till in use already holds: the receipt printer saved as the settings page saves it, receipts issued as PlaciloPage issues them.</summary>
internal static class TillData
{
    public static async Task UseReceiptPrinterAsync(this TestApp app, TestPrinter printer)
    {
        var db = app.Get<ILocalDbService>();
        await db.SaveNastavitevAsync("RacunPrinterTip", "TCP/IP");
        await db.SaveNastavitevAsync("RacunUsbPort", "127.0.0.1");
        await db.SaveNastavitevAsync("RacunPrinterPort", printer.Port.ToString());
    }

    /// <summary>Issues a paid receipt of the given articles (id, name, price, VAT rate) through the app's IRacunService.</summary>
    public static async Task<PosRacunLokalno> IssueReceiptAsync(this TestApp app, string waiter, int nacinPlacilaId, params (int Id, string Naziv, decimal Cena, decimal Ddv)[] artikli)
    {
        var db = app.Get<ILocalDbService>();
        var prijava = await db.GetPrijavaAsync();
        var skupaj = artikli.Sum(a => a.Cena);
        var nacin = nacinPlacilaId == 1 ? "Gotovina" : "Kartica";
        var rezultat = await app.Get<IRacunService>().CreateAndSendRacunAsync(new RacunData
        {
            PoslovalnicaID = prijava!.PoslovalnicaID ?? 0, BlagajnaID = prijava.BlagajnaID ?? 0, DelavecID = waiter == "Marko Kranjc" ? 2 : 1, DelavecIme = waiter, TotalZnesek = skupaj,
            Postavke = artikli.Select(a => new CartItem { ArtikelID = a.Id, Naziv = a.Naziv, Kolicina = 1, Cena = a.Cena, StopnjaDDV = a.Ddv }).ToList(),
            Placila = { new PlaciloItem { NacinPlacilaID = nacinPlacilaId, NacinPlacilaNaziv = nacin, Naziv = nacin, Znesek = skupaj } }
        });
        Assert.True(rezultat.Success, rezultat.ErrorMessage);
        return (await db.GetPosRacuniAsync()).Single(r => r.StevilkaRacuna == rezultat.StevilkaRacuna);
    }

    /// <summary>Waits until the printer has received the given number of jobs; returns the last of them.</summary>
    public static string WaitForJob(this TestPrinter printer, int count)
    {
        for (var i = 0; i < 250 && printer.Jobs.Count < count; i++) Thread.Sleep(20);
        Assert.Equal(count, printer.Jobs.Count);
        return printer.Jobs[^1];
    }
}
