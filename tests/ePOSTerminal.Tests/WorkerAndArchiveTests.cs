using BrileNix.Pages;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;
using Microsoft.Maui.StandIn;

namespace ePOSTerminal.Tests;

/// <summary>J8 worker PIN login; receipt archive from the menu: J15 period, J16 copy, J17 storno, J18 customer.</summary>
public class WorkerAndArchiveTests
{
    private static readonly (int, string, decimal, decimal) Juha = (1, "Goveja juha", 4.50m, 9.5m), Pivo = (7, "Pivo 0,5 l", 3.50m, 22m);

    private static Screen Pin(Screen s, string pin)
    {
        foreach (var c in pin) s.Tap(c.ToString());
        return s;
    }

    [Theory]
    [InlineData(false, "True", typeof(IzberiMizoPage))]
    [InlineData(true, "False", typeof(PosTerminalPage))]
    public async Task J8_PinLogin_RefusesAWrongPin_FindsTheWorkerLocallyOrByTheApi_OpensTablesOrPos(bool onlyOnServer, string obveznaMiza, Type opened)
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        var (pin, ime) = ("1234", "Ana Novak");
        if (onlyOnServer)
        {
            (pin, ime) = ("4321", "Nina Kos");
            await app.Get<IApiService>().CreateDelavecAsync(new CreateDelavecDto { Ime = "Nina", Priimek = "Kos", Pin = pin, Vloga = "Natakar" });
        }
        await db.SaveNastavitevAsync("ObveznaMiza", obveznaMiza);
        var s = app.Screen.Tap("POS TERMINAL");

        Pin(s, "5555");
        Assert.IsType<DelavecLoginPage>(s.Page);
        Assert.Contains("Napačen PIN", s.Show());

        Pin(s.Tap("⌫"), pin);
        Assert.IsType(opened, s.Page);
        Assert.Equal(ime, await db.GetNastavitevAsync("CurrentDelavecIme"));
        Assert.IsType<DelavecLoginPage>(s.Back().Tap("✓").Page);          // vneseni PIN ne ostane za naslednjega
    }

    [Fact]
    public async Task J15_Archive_ListsTheReceiptsOfThePeriod()
    {
        await using var app = await TestApp.StartAsync();
        var danes = await app.IssueReceiptAsync("Ana Novak", 1, Juha);
        var prej = await app.IssueReceiptAsync("Ana Novak", 1, Pivo);
        prej.DatumIzdaje = DateTime.Today.AddDays(-3);
        await app.Get<ILocalDbService>().SavePosRacunAsync(prej);
        var s = app.Screen.Tap("ARHIV");
        Assert.Contains("Računi: 2 | Skupaj: 8.00 EUR", s.Show());

        var show = s.Tap("Danes").Show();
        Assert.Contains(danes.StevilkaRacuna, show);
        Assert.DoesNotContain(prej.StevilkaRacuna, show);
        Assert.Contains("Računi: 1 | Skupaj: 4.50 EUR", show);
        Assert.Contains("Računi: 0", s.Tap("Včeraj").Show());
        Assert.Contains(prej.StevilkaRacuna, s.Tap("Teden").Show());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task J16_Archive_ReprintsACopy_CountedOnlyWhenThePrinterTakesIt(bool printerOn)
    {
        await using var app = await TestApp.StartAsync();
        using var printer = new TestPrinter();
        await app.UseReceiptPrinterAsync(printer);
        var racun = await app.IssueReceiptAsync("Ana Novak", 1, Juha);
        racun.DatumIzdaje = DateTime.Today.AddDays(-3).AddHours(12);
        await app.Get<ILocalDbService>().SavePosRacunAsync(racun);
        printer.WaitForJob(1);
        if (!printerOn) printer.Dispose();

        var s = app.Screen.Tap("ARHIV").Tap("🖨");

        var kopije = (await app.Get<ILocalDbService>().GetPosRacunAsync(racun.LocalID))!.Kopije;
        if (printerOn)
        {
            var kopija = printer.WaitForJob(2);
            Assert.Contains(racun.StevilkaRacuna, kopija);
            Assert.Contains($"{racun.DatumIzdaje:dd.MM.yyyy} 12:00:00", kopija);   // datum izvirnega računa
            Assert.Contains("Kopija računa je poslana na tiskalnik.", s.Show());
        }
        else Assert.Contains("Tisk ni uspel", s.Show());
        Assert.Equal(printerOn ? 1 : 0, kopije);
    }

    [Fact]
    public async Task J17_Archive_StornoMakesANegativeReceiptOnTheServer_AStornedReceiptIsRefused()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        var api = app.Get<IApiService>();
        var racun = await app.IssueReceiptAsync("Ana Novak", 1, Juha, Pivo);
        await db.SavePosRacunAsync(new PosRacunLokalno                     // storno računa druge poslovalnice, katerega številka vsebuje našo
        {
            PoslovalnicaID = 11, BlagajnaID = 1, StevilkaRacuna = "11-1-26-000009", Status = "Stornirano",
            Opomba = "Storno računa: 1" + racun.StevilkaRacuna, DatumIzdaje = DateTime.Today.AddMonths(-2)
        });
        var s = app.Screen.Tap("ARHIV").Tap("↩");
        Assert.Contains($"Storniram račun {racun.StevilkaRacuna}?", s.Show());

        s.Answer("Storno");

        var racuni = await db.GetPosRacuniAsync();
        var storno = racuni.Single(r => r.LocalID != racun.LocalID && r.PoslovalnicaID == racun.PoslovalnicaID);
        Assert.Equal(("Stornirano", -8.00m), (storno.Status, storno.ZnesekSkupaj));
        Assert.Equal("Stornirano", racuni.Single(r => r.LocalID == racun.LocalID).Status);
        Assert.Equal(-8.00, (await api.GetPosRacunAsync(storno.PosRacunID!.Value)).Data!.ZnesekSkupaj);
        Assert.Equal("Stornirano", (await api.GetPosRacunAsync(racun.PosRacunID!.Value)).Data!.Status);
        Assert.Contains($"Storno račun {storno.StevilkaRacuna} je ustvarjen.", s.Show());

        Assert.Contains("je že storniran", s.Tap("↩").Show());
        s.Answer("OK");
        Assert.Equal(3, (await db.GetPosRacuniAsync()).Count);
    }

    [Fact]
    public async Task J18_Archive_AttachesAndRemovesACustomer()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        var racun = await app.IssueReceiptAsync("Ana Novak", 1, Juha);
        var s = app.Screen.Tap("ARHIV").Tap("👤+");
        Assert.Null(s.Dialogs.Single().Destruction);                       // brez gumba, ki ga stran ne zahteva
        s.Answer("Mlin d.o.o.");
        Assert.Equal(2, (await db.GetPosRacunAsync(racun.LocalID))!.StrankaID);
        Assert.Contains("Stranka dodana: Mlin d.o.o.", s.Show());

        s.Tap("👤-").Answer("Da");
        Assert.Null((await db.GetPosRacunAsync(racun.LocalID))!.StrankaID);
        Assert.Contains("Račun nima dodane stranke.", s.Tap("👤-").Show());
    }
}
