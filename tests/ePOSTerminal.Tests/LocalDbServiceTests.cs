/*
 * Runs the local database service against a real database file in a per-test folder, writing
 * through its save methods and reading back through its getters. The tests cover receipt and
 * closing numbering, price and happy-hour selection, the pending-upload lists, printer links and
 * the data wipe.
 */
using LorlaNex.Models.LocalCache;

namespace ePOSTerminal.Tests;

public class LocalDbServiceTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder and database and
    /// no rows carry over between tests.
    /// </summary>
    private readonly TempDataFolder _data = new();
    private LorlaNex.Services.LocalDbService Db => _data.Db;

    public void Dispose() => _data.Dispose();

    [Fact]
    public async Task ReceiptNumbers_CountPerRegisterAndYear_SequenceIsTheLastPart()
    {
        // The expected numbers follow the clock: leto % 100 padded with D2, so a year ending in 05
        // gives "05".
        var leto = DateTime.Now.Year;
        // Last year's counter of 57 must not affect this year, which still starts at 000001.
        await Db.NastaviStevilcenjeRacunaAsync(1, 1, leto - 1, 57);   // lanske številke ne štejejo

        Assert.Equal($"1-1-{leto % 100:D2}-000001", await Db.GetNextStevilkaRacunaAsync(1, 1));
        Assert.Equal($"1-1-{leto % 100:D2}-000002", await Db.GetNextStevilkaRacunaAsync(1, 1));
        // A different second argument starts its own sequence at 000001.
        Assert.EndsWith("-000001", await Db.GetNextStevilkaRacunaAsync(1, 2));

        // The stored value is the last issued number, so 41 makes the next call return 000042.
        await Db.NastaviStevilcenjeRacunaAsync(1, 1, leto, 41);
        Assert.EndsWith("-000042", await Db.GetNextStevilkaRacunaAsync(1, 1));
        Assert.True(File.Exists(Path.Combine(_data.Path, "eposterminal.db3")));
    }

    [Fact]
    public async Task Closing_NumbersPerRegister_AndIsReadBackWithItsRows()
    {
        Assert.Equal(1, await Db.GetNextZaporednaStevilkaZakljuckaAsync(1, 1));
        // The returned local ID keys the DDV, payment-method and waiter rows saved below.
        var id = await Db.SaveZakljucekAsync(new ZakljucekBlagajneLokalno { PoslovalnicaID = 1, BlagajnaID = 1, ZaporednaStevilka = 1, DatumZakljucka = DateTime.Now });
        await Db.SaveZakljucekDDVAsync(id, new ZakljucekDDVSpecLokalno { Osnova22 = 10, DDV22 = 2.2m });
        await Db.SaveZakljucekNacinePlacilAsync(id, new() { new() { NazivNacinaPlacila = "Gotovina", PrometBruto = 12.2m } });
        await Db.SaveZakljucekNatakarjeAsync(id, new() { new() { ImeNatakarja = "Ana" }, new() { ImeNatakarja = "Bor" } });

        // Numbering is per pair: (1, 1) moves to 2 after a closing with sequence 1, while (1, 2)
        // still starts at 1.
        Assert.Equal(2, await Db.GetNextZaporednaStevilkaZakljuckaAsync(1, 1));
        Assert.Equal(1, await Db.GetNextZaporednaStevilkaZakljuckaAsync(1, 2));
        // The closing's DateTime.Now falls inside today to tomorrow. It does not fall inside
        // yesterday to today, whose upper bound is today's midnight.
        Assert.Equal(id, Assert.Single(await Db.GetZakljuckiAsync(DateTime.Today, DateTime.Today.AddDays(1))).LocalID);
        Assert.Empty(await Db.GetZakljuckiAsync(DateTime.Today.AddDays(-1), DateTime.Today));
        Assert.Equal(2.2m, (await Db.GetZakljucekDDVAsync(id))!.DDV22);
        Assert.Equal(12.2m, Assert.Single(await Db.GetZakljucekNacinePlacilAsync(id)).PrometBruto);
        Assert.Equal(2, (await Db.GetZakljucekNatakarjeAsync(id)).Count);
    }

    [Theory]
    [InlineData(1, null, null, 10)]   // osnovni cenik
    [InlineData(1, 5, null, 8)]       // cenik cenovne skupine
    [InlineData(1, 5, 7, 6)]          // cenik stranke pred skupino
    [InlineData(1, 9, 8, 10)]         // brez cenika skupine/stranke: osnovni
    [InlineData(2, 5, 7, 12)]         // brez cenikov: prodajna cena artikla
    public async Task Price_CustomerThenGroupThenBaseList_ThenArticlePrice(int artikel, int? skupina, int? stranka, decimal cena)
    {
        var d = DateTime.Now;
        // Price rows for article 1, valid by default from yesterday, open-ended and active; odDni
        // and doDni shift the bounds in days from now.
        CenikCache C(decimal c, int? sk = null, int? st = null, int odDni = -1, int? doDni = null, bool akt = true) =>
            new() { ArtikelID = 1, Cena = c, CenovnaSkupinaID = sk, StrankaID = st, VeljavnostOd = d.AddDays(odDni), VeljavnostDo = doDni.HasValue ? d.AddDays(doDni.Value) : null, Aktivno = akt };
        await Db.SaveArtikliAsync(new() { new() { ArtikelID = 1, ProdajnaCena = 11 }, new() { ArtikelID = 2, ProdajnaCena = 12 } });
        // Only the first three rows are eligible; the other three ended yesterday, start tomorrow,
        // or are inactive.
        await Db.SaveCenikiAsync(new()
        {
            C(10), C(8, sk: 5), C(6, sk: 5, st: 7),
            C(1, st: 7, odDni: -10, doDni: -1), C(2, sk: 5, odDni: 1), C(3, akt: false)   // pretečen, prihodnji, neaktiven
        });

        // Traced: group 5 with customer 7 gives 6, so the customer row beats the group's 8. Group
        // 9 with customer 8 matches nothing and gets the base 10. Article 2 has no rows and
        // returns its ProdajnaCena 12, while article 1's 11 never shows because a base row exists.
        Assert.Equal(cena, await Db.GetCenaAsync(artikel, skupina, stranka));
    }

    [Theory]
    [InlineData(0, true, true, true)]        // danes, v urah
    [InlineData(null, true, true, true)]     // vsak dan
    [InlineData(0, false, true, false)]      // izven ur
    [InlineData(1, true, true, false)]       // drug dan
    [InlineData(0, true, false, false)]      // neaktiven
    public async Task HappyHour_OnlyActiveOnItsDayAndInsideItsHours(int? danOdDanes, bool vUrah, bool aktivno, bool velja)
    {
        // DayOfWeek counts Sunday as 0; this maps Monday to 1 and Sunday to (0 + 6) % 7 + 1 = 7.
        var danes = ((int)DateTime.Now.DayOfWeek + 6) % 7 + 1;   // 1 = ponedeljek ... 7 = nedelja
        var popoldne = DateTime.Now.TimeOfDay >= TimeSpan.FromHours(12);
        await Db.SaveHappyHourAsync(new()
        {
            new()
            {
                // DanVTednu is days from today wrapped into 1..7, e.g. today 7 plus 1 gives (7 - 1
                // + 1) % 7 + 1 = 1; null means any day. In hours the window is the whole day. Out
                // of hours it is the morning when it is now afternoon and the afternoon otherwise,
                // so it never contains the current time.
                HappyHourID = 3, Naziv = "HH", TipPopusta = "Procent", Aktivno = aktivno,
                DanVTednu = danOdDanes.HasValue ? (danes - 1 + danOdDanes.Value) % 7 + 1 : null,
                UraOd = vUrah || popoldne ? TimeSpan.Zero : TimeSpan.FromHours(12),     // izven ur: druga polovica dneva
                UraDo = vUrah || !popoldne ? TimeSpan.FromDays(1) : TimeSpan.FromHours(12)
            }
        }, new() { new() { HappyHourID = 3, ArtikelID = 1 } }, new());

        // A happy hour is current only when it is active, on its day and within UraOd to UraDo;
        // otherwise the result is null.
        Assert.Equal(velja ? 3 : null, (await Db.GetTrenutniHappyHourAsync())?.HappyHourID);
        Assert.Equal(1, Assert.Single(await Db.GetHappyHourArtikliAsync(3)).ArtikelID);
    }

    [Fact]
    public async Task PendingLists_HoldWhatIsNotUploaded_UntilTheUploadIsRecorded()
    {
        var narociloId = await Db.SaveNarociloAsync(new NarociloLokalno { StevilkaNarocila = "A-1", MizaID = 4 });
        await Db.SaveNarociloPostavkeAsync(narociloId, new() { new() { ArtikelNaziv = "Kava", ZaporednaSt = 1 }, new() { ArtikelNaziv = "Čaj", ZaporednaSt = 2 } });
        // Saving lines again replaces the order's earlier set, so only this one line is read back.
        await Db.SaveNarociloPostavkeAsync(narociloId, new() { new() { ArtikelNaziv = "Čaj", ZaporednaSt = 1 } });   // urejena košarica
        var racunId = await Db.SavePosRacunAsync(new PosRacunLokalno { StevilkaRacuna = "1-1-26-000001" });
        // This object is saved again after JeSinhronizirano is set, so the second save must update
        // its row; an insert would leave the original pending.
        var zakljucek = new ZakljucekBlagajneLokalno { DatumZakljucka = DateTime.Now };
        await Db.SaveZakljucekAsync(zakljucek);
        await Db.SaveOfflineTransakcijoAsync(new OfflineTransakcija { StevilkaRacuna = "x", RacunJSON = "{}", PostavkeJSON = "[]", PlacilaJSON = "[]", Status = "Pending" });

        Assert.Equal("Čaj", Assert.Single(await Db.GetNarociloPostavkeAsync(narociloId)).ArtikelNaziv);
        Assert.Single(await Db.GetPendingNarocilaAsync());
        Assert.Single(await Db.GetPendingPosRacuniAsync());
        Assert.Single(await Db.GetPendingZakljuckiAsync());
        var transakcija = Assert.Single(await Db.GetPendingTransakcijeAsync());
        Assert.Equal(1, await Db.GetPendingTransakcijeCountAsync());

        // Recording the server ID takes the order off the pending list and lets it be found by 501
        // below.
        await Db.UpdateNarociloSyncAsync(narociloId, 501, "N-501", "Poslano");
        await Db.UpdatePosRacunSyncAsync(racunId, 701, "1-1-26-000001");
        zakljucek.JeSinhronizirano = true;
        await Db.SaveZakljucekAsync(zakljucek);
        await Db.UpdateTransakcijaStatusAsync(transakcija.LocalID, "Sinhronizirano");

        Assert.Empty(await Db.GetPendingNarocilaAsync());
        Assert.Empty(await Db.GetPendingPosRacuniAsync());
        Assert.Empty(await Db.GetPendingZakljuckiAsync());
        Assert.Equal(0, await Db.GetPendingTransakcijeCountAsync());
        Assert.Equal("Poslano", (await Db.GetNarociloByApiIdAsync(501))!.Status);
        Assert.Equal(racunId, (await Db.GetPosRacunByApiIdAsync(701))!.LocalID);
        // Upload does not end an order: with status Poslano it still counts as active.
        Assert.Single(await Db.GetAktivnaNarocilaAsync());
    }

    [Fact]
    public async Task PrintersOfAProductionPlace_DefaultFirst_LinksBothWays()
    {
        await Db.SaveProizvodnaMestaAsync(new() { new() { ProizvodnoMestoID = 1, Sifra = "KUH", Naziv = "Kuhinja", TipMesta = "Kuhinja" }, new() { ProizvodnoMestoID = 2, Sifra = "SAN", Naziv = "Šank", TipMesta = "Šank" } });
        await Db.SaveTiskalnikiAsync(new() { new() { TiskalnikID = 10, Naziv = "A", TipTiskalnika = "TCP/IP" }, new() { TiskalnikID = 11, Naziv = "B", TipTiskalnika = "TCP/IP" } });
        await Db.SaveProizvodnoMestoTiskalnikAsync(1, 10, true);
        // A second default link for place 1 moves the default to printer 11, which is then listed
        // first; repeating the link adds no row.
        await Db.SaveProizvodnoMestoTiskalnikAsync(1, 11, true);    // nov privzeti
        await Db.SaveProizvodnoMestoTiskalnikAsync(1, 11, true);    // ista povezava ne podvoji
        await Db.SaveProizvodnoMestoTiskalnikAsync(2, 10);

        Assert.Equal(new[] { 11, 10 }, (await Db.GetTiskalnikiZaProizvodnoMestoAsync(1)).Select(t => t.TiskalnikID));
        Assert.Equal(new[] { 1, 2 }, (await Db.GetProizvodnaMestaZaTiskalnikAsync(10)).Select(m => m.ProizvodnoMestoID));

        // Deleting by link ID removes only place 2's link. Two links remain, which shows the
        // repeated link was stored once.
        var povezava = (await Db.GetProizvodnaMestaTiskalnikiAsync()).Single(p => p.ProizvodnoMestoID == 2);
        await Db.DeleteProizvodnoMestoTiskalnikAsync(povezava.ID);
        Assert.Empty(await Db.GetTiskalnikiZaProizvodnoMestoAsync(2));
        Assert.Equal(2, (await Db.GetProizvodnaMestaTiskalnikiAsync()).Count);
    }

    [Fact]
    public async Task ClearAllData_EmptiesEveryTableButTheLoginAndTheDeviceSettings()
    {
        await Db.SaveNastavitevAsync("Tema", "Temna");
        await Db.SavePrijavaAsync(new PrijavaInfo { Email = "a@b.si" });
        await Db.SavePosRacunAsync(new PosRacunLokalno { StevilkaRacuna = "1" });
        await Db.SaveArtikliAsync(new() { new() { ArtikelID = 1 } });

        await Db.ClearAllDataAsync();

        // The second argument is the fallback for a missing key, so getting "Temna" back proves
        // the stored setting survived the wipe.
        Assert.Equal("Temna", await Db.GetNastavitevAsync("Tema", "Svetla"));
        Assert.Equal("a@b.si", (await Db.GetPrijavaAsync())?.Email);
        Assert.Empty(await Db.GetPosRacuniAsync());
        Assert.Empty(await Db.GetArtikliAsync());
    }
}
