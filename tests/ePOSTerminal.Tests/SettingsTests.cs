/*
 * Drives NastavitvePage through TestApp's Screen helper. Tap, Pick and Type act for a user, Show
 * renders the visible page as text, and Answer replies to an open dialog. Each test starts its own
 * app and works on one settings tab. It then checks both what the page shows and what
 * ILocalDbService or the API holds, often after closing and reopening the page so the values must
 * be loaded again. The printer tests point the app at a TestPrinter through
 * EPOSTERMINAL_BT_PRINTERS and read the single job it receives.
 */
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;
using Microsoft.Maui.StandIn;

namespace ePOSTerminal.Tests;

/// <summary>Settings jobs J25–J38 on NastavitvePage, opened from the main menu.</summary>
public class SettingsTests
{
    /// <summary>
    /// The returned Screen is reused for every later step of a test, across tabs and after closing
    /// the page.
    /// </summary>
    private static Screen OpenSettings(TestApp app) => app.Screen.Tap("Nastavitve");

    [Fact]
    public async Task J25_AllSettings_AreSaved_AndLoadedWhenThePageOpensAgain()
    {
        await using var app = await TestApp.StartAsync();
        // Tapping ObveznaMiza flips it to False, and tapping TihiZakljucekEnabled flips it to
        // True, as the saved values below show. SaveAllBtn writes all the changed fields in one
        // go.
        var s = OpenSettings(app).Pick("PosFontSize", "20").Pick("PosGumbVelikost", "Velik").Tap("ObveznaMiza")
            .Tap("TabSyncBtn").Type("SyncInterval", "15").Tap("TihiZakljucekEnabled").Type("TihiZakljucekTime", "23:30")
            .Tap("TabApiBtn").Type("ApiTimeout", "60").Tap("SaveAllBtn");

        var n = await app.Get<ILocalDbService>().GetAllNastavitveAsync();
        Assert.Equal(("20", "Velik", "False", "15", "True", "23:30", "60"),
            (n["PosFontSize"], n["PosGumbVelikost"], n["ObveznaMiza"], n["SyncInterval"], n["TihiZakljucekEnabled"], n["TihiZakljucekTime"], n["ApiTimeout"]));
        Assert.Contains("Vse nastavitve so shranjene.", s.Show());

        // Closing and reopening the page means the checks below prove the values were loaded from
        // storage, not kept in the controls.
        s.Tap("CloseBtn").Tap("Nastavitve");
        Assert.Contains("Velikost pisave POS ▾ 20", s.Show());
        Assert.Contains("[ ] ObveznaMiza", s.Show());
        Assert.Contains("Interval v minutah: \"15\"", s.Tap("TabSyncBtn").Show());
        Assert.Contains("[x] TihiZakljucekEnabled", s.Show());
    }

    [Fact]
    public async Task J26_Theme_IsAppliedAtOnce_SavedAndKeptByTheMenu()
    {
        await using var app = await TestApp.StartAsync();
        var s = OpenSettings(app);
        Assert.Contains("Tema ▾ Svetla", s.Show());
        // Picking a theme saves it at once, without SaveAllBtn, and recolors the open page.
        s.Pick("TemaCombo", "Zelena");

        Assert.Equal("Zelena", await app.Get<ILocalDbService>().GetNastavitevAsync("Tema"));
        Assert.Equal("#E8F8F5", s.Page!.BackgroundColor!.ToArgbHex());
        // After CloseBtn, the menu page has the same background.
        Assert.Equal("#E8F8F5", s.Tap("CloseBtn").Page!.BackgroundColor!.ToArgbHex());
        Assert.Equal("#E8F8F5", ((Microsoft.Maui.Controls.ContentPage)s.Page).Content!.BackgroundColor!.ToArgbHex());   // ozadje prejšnje teme ne ostane
    }

    [Fact]
    public async Task J27_Language_ChangesTheTextsAtOnce_AndIsSaved()
    {
        await using var app = await TestApp.StartAsync();
        var s = OpenSettings(app).Pick("JezikCombo", "mk");

        // The language is held on LocalizationService itself and is saved under both the Language
        // and Jezik keys.
        Assert.Equal("mk", LocalizationService.CurrentLanguage);
        Assert.Contains("Поставки", s.Show());
        var n = await app.Get<ILocalDbService>().GetAllNastavitveAsync();
        Assert.Equal(("mk", "mk"), (n["Language"], n["Jezik"]));
        Assert.Contains("[ПОСТАВКИ]", s.Tap("CloseBtn").Show());
    }

    [Theory]
    [InlineData("TCP/IP", "127.0.0.1")]
    [InlineData("Bluetooth", "00:11:22:33:44:55")]
    public async Task J28_J29_ReceiptPrinter_IsSavedAndLoadedAgain_TestPrintReachesIt(string tip, string target)
    {
        // TestPrinter exposes a port and the jobs it received. The variable maps the bonded name
        // "Blagajna BT" to that same port, so both connection types reach the one printer.
        using var printer = new TestPrinter();
        Environment.SetEnvironmentVariable("EPOSTERMINAL_BT_PRINTERS", $"Blagajna BT|{target}|{printer.Port}");
        try
        {
            await using var app = await TestApp.StartAsync();
            var s = OpenSettings(app).Tap("TabTiskalnikiMestaBtn").Pick("RacunPrinterTip", tip);
            // For TCP/IP, the address goes into RacunUsbPort. That same key holds the Bluetooth
            // target, as the assertion on RacunUsbPort shows for both cases.
            if (tip == "TCP/IP") s.Type("RacunUsbPort", target).Type("RacunPrinterPort", printer.Port.ToString());
            else s.Pick("BluetoothPrinterPicker", "Blagajna BT");
            // The settings are saved, the page is closed and reopened, and then À is tapped. The
            // test print therefore uses the settings as loaded.
            s.Tap("SaveAllBtn").Tap("CloseBtn").Tap("Nastavitve").Tap("TabTiskalnikiMestaBtn").Tap("À");

            var n = await app.Get<ILocalDbService>().GetAllNastavitveAsync();
            Assert.Equal((tip, target), (n["RacunPrinterTip"], n["RacunUsbPort"]));
            Assert.Contains("Testni tisk je poslan na tiskalnik.", s.Show());
            var job = WaitForJob(printer);
            Assert.Contains("Povezava: " + tip, job);
            Assert.Contains("Tiskalnik: " + target, job);
        }
        finally { Environment.SetEnvironmentVariable("EPOSTERMINAL_BT_PRINTERS", null); }
    }

    [Fact]
    public async Task J30_KitchenPrinterLink_WithoutAddressIsRefused_IsAddedForThePlace_AndDeleted()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        var s = OpenSettings(app).Tap("TabTiskalnikiMestaBtn")
            .Pick("MestaCombo", "Šank").Pick("PovezavaCombo", "Bluetooth").Type("TcpIP", "").Tap("Dodaj povezavo");
        Assert.Contains("Vnesi Bluetooth ime ali MAC naslov.", s.Show());
        s.Answer("OK");
        Assert.Equal(2, (await db.GetProizvodnaMestaTiskalnikiAsync()).Count);

        s.Type("TcpIP", "00:11:22:33:44:55").Tap("Dodaj povezavo");
        // Place 2 is Šank, as the listed line shows. The new link gets ID 3.
        var tiskalnik = (await db.GetTiskalnikiZaProizvodnoMestoAsync(2)).First();
        Assert.Equal(("Bluetooth", "00:11:22:33:44:55"), (tiskalnik.TipTiskalnika, tiskalnik.UsbPort));
        Assert.Contains("Šank  00:11:22:33:44:55  ID: 3  Bluetooth", s.Show());

        s.Tap("Izbriši");
        Assert.Equal(new[] { 2, 3 }, (await db.GetProizvodnaMestaTiskalnikiAsync()).Select(p => p.ID));
        Assert.DoesNotContain("Kuhinja  127.0.0.1:9100", s.Show());
    }

    [Fact]
    public async Task J31_ProductionPlaces_AreListed_ArticleLinksFilterByPlaceAndArticle()
    {
        await using var app = await TestApp.StartAsync();
        var s = OpenSettings(app).Tap("TabMestaBtn");
        Assert.Contains("SAN  Šank  Bar", s.Show());
        // The place is written straight to the database, so it appears only after Osveži mesta
        // reloads the list.
        await app.Get<ILocalDbService>().SaveProizvodnaMestaAsync(new() { new() { ProizvodnoMestoID = 3, Sifra = "PIZ", Naziv = "Pizza", TipMesta = "Kuhinja" } });
        Assert.Contains("PIZ  Pizza  Kuhinja", s.Tap("Osveži mesta").Show());

        // Filtering by place Kuhinja hides the Šank articles.
        var screen = s.Tap("TabArtikliMestaBtn").Pick("FilterProizvodnoMesto", "Kuhinja").Show();
        Assert.Contains("Goveja juha  Kuhinja", screen);
        Assert.DoesNotContain("Espresso  Šank", screen);
        // Resetting the place filter to Vse and filtering by article keeps only that article's
        // line.
        screen = s.Pick("FilterProizvodnoMesto", "Vse").Pick("FilterArtikel", "Espresso").Show();
        Assert.Contains("Espresso  Šank", screen);
        Assert.DoesNotContain("Kapučino  Šank", screen);
    }

    [Fact]
    public async Task J32_Rooms_EmptyNameIsRefused_RoomIsAddedAndDeleted()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        // PoslovalnicaID can be null, and 0 is used then for the room lookups.
        var poslovalnica = (await db.GetPrijavaAsync())!.PoslovalnicaID ?? 0;
        var s = OpenSettings(app).Tap("TabProstoriBtn").Tap("Dodaj prostor");
        Assert.Contains("Vnesi naziv prostora.", s.Show());
        s.Answer("OK");
        Assert.Empty(await db.GetProstoriAsync(poslovalnica));

        // "Nov prostor" and "Tip" are field labels on the Prostori tab.
        s.Type("Nov prostor", "Vrt").Pick("Tip", "Vrt").Tap("Dodaj prostor");
        var prostor = Assert.Single(await db.GetProstoriAsync(poslovalnica));
        Assert.Equal(("Vrt", "Vrt"), (prostor.Naziv, prostor.TipProstora));
        Assert.Contains("Vrt  Vrt  [Izbriši]", s.Show());

        s.Tap("Izbriši");
        Assert.Empty(await db.GetProstoriAsync(poslovalnica));
        Assert.DoesNotContain("Vrt  Vrt", s.Show());
    }

    [Fact]
    public async Task J33_Tables_WithoutARoomAreRefused_TableIsAddedToTheRoomAndDeleted()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        var poslovalnica = (await db.GetPrijavaAsync())!.PoslovalnicaID ?? 0;
        // No room exists yet, so adding a table is refused with a dialog.
        var s = OpenSettings(app).Tap("TabMizeBtn").Type("Nova oznaka", "5").Tap("Dodaj mizo");
        Assert.Contains("Izberi prostor in vnesi oznako mize.", s.Show());
        s.Answer("OK");
        Assert.Empty(await db.GetAllMizeAsync(poslovalnica));

        // No room is picked on the Mize tab. The ProstorID check below shows the new table still
        // lands in the only room.
        s.Tap("TabProstoriBtn").Type("Nov prostor", "Terasa").Tap("Dodaj prostor")
            .Tap("TabMizeBtn").Type("Nova oznaka", "5").Type("Kapaciteta", "6").Tap("Dodaj mizo");
        var miza = Assert.Single(await db.GetAllMizeAsync(poslovalnica));
        Assert.Equal(("5", 6, Assert.Single(await db.GetProstoriAsync(poslovalnica)).ProstorID), (miza.Oznaka, miza.Kapaciteta, miza.ProstorID));
        Assert.Contains("Terasa  5  Kapaciteta 6  [Izbriši]", s.Show());

        s.Tap("Izbriši");
        Assert.Empty(await db.GetAllMizeAsync(poslovalnica));
    }

    [Fact]
    public async Task J34_NoteTemplates_AreListedByCategory_AddedAndDeleted()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        await db.AddOpomboAsync(new OpombaPredloga { Naziv = "Brez ledu", Kategorija = "Pijača" });
        var s = OpenSettings(app).Tap("TabOpombeBtn");
        Assert.Contains("Brez ledu  Pijača", s.Show());

        s.Type("Naziv opombe", "Brez čebule").Pick("Kategorija", "Hrana").Tap("Dodaj");
        Assert.Contains(await db.GetOpombeAsync(), o => o is { Naziv: "Brez čebule", Kategorija: "Hrana" });
        var screen = s.Pick("Filter kategorije", "Hrana").Show();
        Assert.Contains("Brez čebule  Hrana  [Izbriši]", screen);
        Assert.DoesNotContain("Brez ledu", screen);

        s.Tap("Izbriši");
        Assert.Equal("Brez ledu", Assert.Single(await db.GetOpombeAsync()).Naziv);
    }

    [Fact]
    public async Task J35_FursSettings_AreDownloadedForTheRegister()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        // Deleting the four FURS keys makes the tab start empty, so the values shown later can
        // only come from the download.
        foreach (var kljuc in new[] { "FursSlovenijaAktivno", "FursSlovenijaDavcna", "FursSlovenijaPoslovniProstor", "FursSlovenijaNaprava" })
            await db.DeleteNastavitevAsync(kljuc);
        var s = OpenSettings(app).Tap("TabFursBtn");
        Assert.Contains("Davčna številka: \"\"", s.Show());

        var screen = s.Tap("Prenesi FURS nastavitve").Show();
        Assert.Contains("Aktivno: \"True\"", screen);
        Assert.Contains("Davčna številka: \"12345679\"", screen);
        Assert.Contains("Poslovni prostor: \"PP1\"", screen);
        Assert.Contains("Elektronska naprava: \"BL1\"", screen);
        Assert.Equal("12345679", await db.GetNastavitevAsync("FursSlovenijaDavcna"));
    }

    [Fact]
    public async Task J36_Sync_SendsPendingOrders_AndDownloadsMasterData()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        var prijava = (await db.GetPrijavaAsync())!;
        // This order exists only locally. The sync must send it and store the server NarociloID on
        // it.
        var localId = await db.SaveNarociloAsync(new NarociloLokalno { StevilkaNarocila = "N-7", PoslovalnicaID = prijava.PoslovalnicaID ?? 0, BlagajnaID = prijava.BlagajnaID ?? 0, MizaOznaka = "5" });
        // Saving an empty link list means the eight links counted later must come from the sync
        // download.
        await db.SaveArtikelProizvodnaMestaAsync(new());
        var s = OpenSettings(app).Tap("TabSyncBtn").Tap("Sinhroniziraj naročila");

        Assert.Contains("Poslanih naročil: 1", s.Show());
        var narocilo = (await db.GetNarociloAsync(localId))!;
        Assert.True(narocilo.JeSinhronizirano);
        Assert.Equal("5", (await app.Get<IApiService>().GetNarociloAsync(narocilo.NarociloID!.Value)).Data!.OznakaMize);

        s.Tap("Sinhroniziraj zdaj");
        Assert.Equal(8, (await db.GetArtikelProizvodnaMestaAsync()).Count);
    }

    [Fact]
    public async Task J37_ApiConnection_WorksOnlyAtAServingUrl_TokenIsValid()
    {
        await using var app = await TestApp.StartAsync();
        var s = OpenSettings(app).Tap("TabApiBtn").Tap("Test token");
        Assert.Contains("Token je veljaven.", s.Show());
        Assert.Contains("API povezava deluje.", s.Tap("Test API").Show());
        // A URL on a free port with nothing listening must make the API test fail.
        Assert.Contains("API povezava ni uspela.", s.Type("API URL", $"http://127.0.0.1:{TestApp.FreePort()}").Tap("Test API").Show());
    }

    [Fact]
    public async Task J38_LocalData_IsClearedOnlyAfterConfirming_LoginAndDeviceSettingsStay()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        // Answering Ne cancels the clear, so the articles remain.
        var s = OpenSettings(app).Tap("TabDataBtn").Tap("Počisti podatke").Answer("Ne");
        Assert.NotEmpty(await db.GetArtikliAsync());

        s.Tap("Počisti podatke").Answer("Da");
        Assert.Empty(await db.GetArtikliAsync());
        Assert.Contains("Lokalni podatki so počiščeni.", s.Show());
        // A receipt can still be issued after the clear because login and device settings survive.
        // Its number keeps the 1-1-year prefix and it gets a ZOI.
        var racun = await app.IssueReceiptAsync("Ana Novak", 1, (1, "Goveja juha", 4.50m, 9.5m));
        Assert.StartsWith($"1-1-{DateTime.Now:yy}-", racun.StevilkaRacuna);
        Assert.False(string.IsNullOrEmpty(racun.ZOI));
    }

    private static string WaitForJob(TestPrinter printer)
    {
        // Polls up to 100 times at 50 ms, about five seconds, and then requires exactly one job.
        for (var i = 0; i < 100 && printer.Jobs.Count == 0; i++) Thread.Sleep(50);
        return Assert.Single(printer.Jobs);
    }
}
