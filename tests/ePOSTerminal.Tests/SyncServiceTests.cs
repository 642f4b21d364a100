/*
 * Tests SyncService against a backoffice server on a free loopback port, using a logged-in
 * ApiService and a temporary LocalDbService. Helpers seed a pending order and a pending receipt
 * with its lines and payment. The tests cover the SyncAllAsync download with its per-table
 * switches, the upload of pending orders, receipts and closings without duplicates, and the FURS
 * settings download with confirmation of waiting receipts. The last test checks that an
 * unreachable server gives a failed result and leaves pending data in place. Sync builds a new
 * SyncService on each read, so a test keeps one instance when it needs shared state.
 */
using Backoffice;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;
using Microsoft.AspNetCore.Builder;

namespace ePOSTerminal.Tests;

/// <summary>J36, J35, J6: SyncService z LocalDbService in ApiService proti backoffice stand-inu.</summary>
public class SyncServiceTests : IAsyncLifetime
{
    private readonly TempDataFolder _data = new();
    private readonly ApiService _api = new();
    private WebApplication _server = null!;
    private LocalDbService Db => _data.Db;
    /// <summary>
    /// Each read creates a new instance over the same ApiService and database.
    /// IsNarocilaSyncRunning is therefore only meaningful on an instance the test keeps.
    /// </summary>
    private SyncService Sync => new(_api, Db);

    public async Task InitializeAsync()
    {
        (_server, var url) = await BackofficeServer.StartAsync("http://127.0.0.1:0");
        _api.SetBaseUrl(url);
        Assert.True((await _api.LoginAsync("demo@eposterminal.si", "demo123")).Success);
    }

    public async Task DisposeAsync()
    {
        await _server.DisposeAsync();
        _data.Dispose();
    }

    private async Task<NarociloLokalno> PendingNarociloAsync()
    {
        var narocilo = new NarociloLokalno { PoslovalnicaID = 1, BlagajnaID = 1, StevilkaNarocila = "A-TEST-1", MizaOznaka = "M3", Status = "Poslano" };
        // The lines are keyed by the LocalID the saved order carries. Until a sync succeeds, the
        // order is what GetPendingNarocilaAsync returns.
        await Db.SaveNarociloAsync(narocilo);
        await Db.SaveNarociloPostavkeAsync(narocilo.LocalID, new() { new() { ArtikelID = 2, ArtikelNaziv = "Dunajski zrezek", Kolicina = 1, Cena = 14.90m } });
        return narocilo;
    }

    private async Task<PosRacunLokalno> PendingRacunAsync(string stevilka, string furs = "")
    {
        var racun = new PosRacunLokalno
        {
            PoslovalnicaID = 1, BlagajnaID = 1, StevilkaRacuna = stevilka, ZnesekSkupaj = 3.50m, PlaciloZnesek = 3.50m,
            Status = "Placano", FursStatus = furs, FursNaknadno = furs != "", EOR = ""
        };
        await Db.SavePosRacunAsync(racun);
        await Db.SavePosRacunPostavkeAsync(racun.LocalID, new() { new() { ArtikelID = 7, ArtikelNaziv = "Pivo 0,5 l", Kolicina = 1, Cena = 3.50m, StopnjaDDV = 22, ZnesekSkupaj = 3.50m } });
        await Db.SavePosRacunPlacilaAsync(racun.LocalID, new() { new() { NacinPlacilaID = 1, NacinPlacilaNaziv = "Gotovina", Znesek = 3.50m } });
        return racun;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task SyncAll_StockOfTheChosenWarehouse_ArticlesCustomersPriceListsRegisters_OnlyWhenTheirBoxIsOn(bool vklopljeno)
    {
        // All five switches are set to the same value in each run. SkladisceID 2 selects the
        // warehouse whose stock is downloaded.
        foreach (var kljuc in new[] { "SyncZaloga", "SyncArtikli", "SyncStranke", "SyncCeniki", "SyncBlagajne" })
            await Db.SaveNastavitevAsync(kljuc, vklopljeno.ToString());
        await Db.SaveNastavitevAsync("SkladisceID", "2");

        var r = await Sync.SyncAllAsync(1, 1);

        Assert.True(r.Success, r.ErrorMessage);
        // When the switches are on, only warehouse 2's two items arrive. They are sorted by name
        // for a stable comparison. When off, the stock table stays empty and all four counts are
        // zero.
        Assert.Equal(vklopljeno ? new[] { (2, "Coca-Cola 0,33 l", 48m), (2, "Pivo 0,5 l", 100m) } : Array.Empty<(int, string, decimal)>(),
            (await Db.GetZalogaAsync()).Select(z => (z.SkladisceID, z.ArtikelNaziv, z.KolicinaNaZalogi)).OrderBy(z => z.ArtikelNaziv));
        Assert.Equal(vklopljeno ? (8, 2, 3, 2) : (0, 0, 0, 0), (r.ArtikliCount, r.StrankeCount, r.CenikiCount, (await Db.GetBlagajneAsync()).Count));
    }

    [Fact]
    public async Task SyncAll_FillsTheLocalTablesFromTheServer_AndCountsThem()
    {
        // One server receipt is for shop 1 (register 2) and one for shop 2. SyncAllAsync(1, 1)
        // brings down only the shop 1 receipt, so PosRacuniCount is 1 even though its register
        // differs.
        var naStrezniku = await _api.CreatePosRacunAsync(new CreatePosRacunDto
        {
            StevilkaRacuna = "P1-B2-1", PoslovalnicaID = 1, BlagajnaID = 2, ZnesekSkupaj = 4.50m,
            Postavke = new() { new() { ArtikelID = 1, Naziv = "Goveja juha", Kolicina = 1, Cena = 4.50m, ZnesekSkupaj = 4.50m } },
            Placila = new() { new() { NacinPlacilaID = 2, Znesek = 4.50m } }
        });
        await _api.CreatePosRacunAsync(new CreatePosRacunDto { StevilkaRacuna = "P2-B3-1", PoslovalnicaID = 2, BlagajnaID = 3 });

        var r = await Sync.SyncAllAsync(1, 1);

        Assert.True(r.Success, r.ErrorMessage);
        Assert.Equal((8, 7, 3, 2, 2, 2, 3), (r.ArtikliCount, r.KategorijeCount, r.CenikiCount, r.NaciniPlacilCount, r.StrankeCount, r.ProizvodnaMestaCount, r.DelavciCount));
        Assert.Equal((2, 4, 2, 1, 2, 2, 2, 2, 1), (r.SkladiscaCount, r.EnoteMereCount, r.NabavneSkupineCount, r.CenovneSkupineCount,
            r.DobaviteljiCount, r.TiskalnikiCount, r.UporabnikiCount, r.PoslovalniceCount, r.PosRacuniCount));
        Assert.Equal(8, (await Db.GetArtikliAsync()).Count);
        Assert.Equal(2, (await Db.GetArtikelByIdAsync(7))!.ProizvodnoMestoID);
        Assert.Equal("Tiskalnik šank", Assert.Single(await Db.GetTiskalnikiZaProizvodnoMestoAsync(2)).Naziv);
        Assert.Equal("Ana", (await Db.GetDelavecByPinAsync("1234"))!.Ime);
        Assert.Equal(12.90m, await Db.GetCenaAsync(2, 1));
        Assert.Equal(1, (await Db.GetStrankaByIdAsync(1))!.CenovnaSkupinaID);
        Assert.Equal(new[] { 7, 8 }, (await Db.GetHappyHourArtikliAsync(1)).Select(a => a.ArtikelID).OrderBy(x => x));
        var racun = Assert.Single(await Db.GetPosRacuniAsync());
        Assert.Equal((naStrezniku.Data!.PosRacunID, "P1-B2-1", true), (racun.PosRacunID, racun.StevilkaRacuna, racun.JeSinhronizirano));
        Assert.Equal("Goveja juha", Assert.Single(await Db.GetPosRacunPostavkeAsync(racun.LocalID)).ArtikelNaziv);
        // Payment method 2 is resolved to its name, Kartica, when the receipt is stored locally.
        Assert.Equal("Kartica", Assert.Single(await Db.GetPosRacunPlacilaAsync(racun.LocalID)).NacinPlacilaNaziv);

        Assert.True((await Sync.SyncAllAsync(1, 1)).Success);   // drugič: nič podvojenega
        Assert.Single(await Db.GetPosRacuniAsync());
        // A repeated run must not duplicate the printer links either.
        Assert.Equal(2, (await Db.GetProizvodnaMestaTiskalnikiAsync()).Count);
    }

    [Fact]
    public async Task PendingOrdersReceiptsAndClosings_AreUploadedOnce_AndNoLongerPending()
    {
        var narocilo = await PendingNarociloAsync();
        await PendingRacunAsync("1-1-26-000001");
        var zakljucekId = await Db.SaveZakljucekAsync(new ZakljucekBlagajneLokalno { PoslovalnicaID = 1, BlagajnaID = 1, ZaporednaStevilka = 1, DatumZakljucka = DateTime.Now });
        // One instance is kept so its IsNarocilaSyncRunning flag can be checked after the runs.
        var sync = Sync;

        // Two order syncs run at once on one instance. Both must succeed, and the single match on
        // the server below shows the order was created only once.
        var narocila = await Task.WhenAll(sync.SyncNarocilaAsync(), sync.SyncNarocilaAsync());
        // The second receipt sync finds nothing pending and must still succeed without uploading
        // again.
        var racuni = new[] { await sync.SyncPosRacuniAsync(), await sync.SyncPosRacuniAsync() };
        var zakljucki = await sync.SyncZakljuckiAsync();

        Assert.All(narocila.Concat(racuni).Append(zakljucki), r => Assert.True(r.Success, r.ErrorMessage));
        Assert.False(sync.IsNarocilaSyncRunning);
        var lokalno = (await Db.GetNarociloAsync(narocilo.LocalID))!;
        var streznik = Assert.Single((await _api.GetAktivnaNarocilaAsync()).Data!, n => n.StevilkaNarocila == "A-TEST-1");
        Assert.Equal((streznik.NarociloID, true), (lokalno.NarociloID, lokalno.JeSinhronizirano));
        Assert.Equal("Poslano", streznik.Status);
        Assert.Single((await _api.GetPosRacuniAsync()).Data!, r => r.StevilkaRacuna == "1-1-26-000001");
        Assert.Empty(await Db.GetPendingNarocilaAsync());
        Assert.Empty(await Db.GetPendingPosRacuniAsync());
        Assert.True((await Db.GetZakljucekAsync(zakljucekId))!.JeSinhronizirano);

        // Spremenjeno naročilo s strežniškim ID-jem se posodobi, ne ustvari znova
        await Db.SaveNarociloPostavkeAsync(narocilo.LocalID, new() { new() { ArtikelID = 2, ArtikelNaziv = "Dunajski zrezek", Kolicina = 1 }, new() { ArtikelID = 7, ArtikelNaziv = "Pivo 0,5 l", Kolicina = 2 } });
        lokalno.JeSinhronizirano = false;
        await Db.SaveNarociloAsync(lokalno);
        Assert.True((await sync.SyncNarocilaAsync()).Success);
        var posodobljeno = Assert.Single((await _api.GetAktivnaNarocilaAsync()).Data!, n => n.StevilkaNarocila == "A-TEST-1");
        // The server ID is unchanged and the order now has two lines, so the existing server order
        // received the new lines.
        Assert.Equal((streznik.NarociloID, 2), (posodobljeno.NarociloID, posodobljeno.Postavke!.Count));
    }

    [Fact]
    public async Task FursSync_WritesTheSettings_KeepsNumberingAhead_AndConfirmsTheWaitingReceipt()
    {
        // The two-digit year makes the number match the local numbering format.
        var leto = DateTime.Now.Year % 100;
        // The local counter stands at 5, and this receipt waits for FURS confirmation.
        var caka = await PendingRacunAsync($"1-1-{leto}-000005", "CakaNaFurs");

        var r = await Sync.SyncFiskalizacijaSlovenijaAsync(1, 1);

        Assert.True(r.Success, r.ErrorMessage);
        var n = await Db.GetAllNastavitveAsync();
        Assert.Equal(("True", "Test", "12345679", "B"), (n["FursSlovenijaAktivno"], n["FursSlovenijaOkolje"], n["FursSlovenijaDavcna"], n["FursSlovenijaNacinStevilcenja"]));
        Assert.Equal(("PP1", "BL1", "True"), (n["FursSlovenijaPoslovniProstor"], n["FursSlovenijaNaprava"], n["FursSlovenijaNaknadnoPotrjevanje"]));
        var potrjen = (await Db.GetPosRacunAsync(caka.LocalID))!;
        Assert.False(string.IsNullOrEmpty(potrjen.EOR));
        Assert.Equal((true, "Potrjen"), (potrjen.JeFiskaliziran, potrjen.FursStatus));
        Assert.EndsWith("-000006", await Db.GetNextStevilkaRacunaAsync(1, 1));   // strežnik je na 0, lokalno že 5
        Assert.Contains("Potrjenih računov: 1", r.Message);
    }

    [Theory]
    [InlineData("SyncAll")]
    [InlineData("Narocila")]
    [InlineData("Furs")]
    public async Task UnreachableServer_GivesAFailedResult_AndKeepsThePending(string klic)
    {
        await PendingNarociloAsync();
        // The pending order is saved before the stop, so the test can check that it survives the
        // failed call.
        await _server.StopAsync();

        // Any value other than SyncAll or Narocila runs the FURS sync.
        var r = klic switch
        {
            "SyncAll" => await Sync.SyncAllAsync(1, 1),
            "Narocila" => await Sync.SyncNarocilaAsync(),
            _ => await Sync.SyncFiskalizacijaSlovenijaAsync(1, 1)
        };

        Assert.False(r.Success);
        Assert.False(string.IsNullOrEmpty(r.ErrorMessage));
        Assert.Single(await Db.GetPendingNarocilaAsync());
    }
}
