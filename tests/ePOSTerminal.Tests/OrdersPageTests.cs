/*
 * Runs the orders page once with the order uploaded and once without. The page lists the active
 * order with its lines. "Postreženo" changes the status on the server and locally only when the
 * order already has a server copy; otherwise the local status stays Poslano and the page says it
 * is not on the server yet.
 */
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace ePOSTerminal.Tests;

/// <summary>J40: the orders page from the menu ("NAROČILA"): active orders, an order marked served.</summary>
public class OrdersPageTests
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task J40_Orders_ListsTheActiveOrder_MarkedServedOnTheServerAndLocally_OnlyOnceItIsThere(bool uploaded)
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        var prijava = (await db.GetPrijavaAsync())!;
        // The order uses the logged-in register's IDs, with 0 for any that are missing.
        var id = await db.SaveNarociloAsync(new NarociloLokalno
        {
            StevilkaNarocila = "A-20260101-120000", RacunID = prijava.RacunID, PoslovalnicaID = prijava.PoslovalnicaID ?? 0, BlagajnaID = prijava.BlagajnaID ?? 0,
            DelavecID = 1, DelavecIme = "Ana Novak", MizaID = 1, MizaOznaka = "T1", Status = "Poslano", ZnesekSkupaj = 6.70m
        });
        await db.SaveNarociloPostavkeAsync(id, new()
        {
            new() { ArtikelID = 4, ArtikelNaziv = "Espresso", Kolicina = 2, Cena = 1.60m, StopnjaDDV = 9.5m, ZaporednaSt = 1 },
            new() { ArtikelID = 7, ArtikelNaziv = "Pivo 0,5 l", Kolicina = 1, Cena = 3.50m, StopnjaDDV = 22m, ZaporednaSt = 2 }
        });
        if (uploaded) Assert.True((await app.Get<ISyncService>().SyncNarocilaAsync()).Success);
        var s = app.Screen.Tap("NAROČILA");
        var show = s.Show();
        // The 6.70 shown is ZnesekSkupaj and equals 2 x 1.60 + 3.50.
        Assert.Contains("A-20260101-120000 · Miza T1 · 6.70 EUR  Natakar: Ana Novak · Status: Poslano", show);
        Assert.Contains("2x Espresso, 1x Pivo 0,5 l", show);

        s.Tap("Postreženo");

        var narocilo = (await db.GetNarociloAsync(id))!;
        // The served status is stored without the diacritic, as Postrezeno.
        Assert.Equal(uploaded ? "Postrezeno" : "Poslano", narocilo.Status);
        if (uploaded)
        {
            Assert.Equal("Postrezeno", (await app.Get<IApiService>().GetNarociloAsync(narocilo.NarociloID!.Value)).Data!.Status);
            Assert.Contains("Status: Postrezeno", s.Show());
        }
        else Assert.Contains("še ni na strežniku", s.Show());
    }
}
