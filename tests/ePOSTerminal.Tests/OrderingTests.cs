/*
 * Drives ordering and payment end to end through the simulated screen: pick a table, add articles,
 * edit the cart, send to production printers, choose a customer and pay. Two test printers stand
 * in for kitchen and bar, and a third for receipts in the payment test; Jobs reads what each one
 * received. StartAsync seeds rooms and tables and points the seeded printers at the test printers
 * before any screen opens.
 */
using BrileNix.Pages;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;
using Microsoft.Maui.StandIn;

namespace ePOSTerminal.Tests;

/// <summary>
/// Ordering and payment from the main menu: J9 table, J10 articles, J11 cart and notes, J12 kitchen printers,
/// J13 customer, J14 payment and receipt. The waiter logs in with PIN 1234 (Ana Novak).
/// </summary>
public class OrderingTests : IDisposable
{
    private readonly TestPrinter _kuhinja = new();
    private readonly TestPrinter _sank = new();

    public void Dispose()
    {
        _kuhinja.Dispose();
        _sank.Dispose();
    }

    /// <summary>Logged in; room Terasa with tables T1 and T2 and the printers pointed at loopback, as the settings page saves them.</summary>
    private async Task<TestApp> StartAsync()
    {
        var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        var poslovalnicaId = (await db.GetPrijavaAsync())!.PoslovalnicaID!.Value;
        // A room for another unit, which the table screen must not show.
        await db.SaveProstorAsync(new Prostor { PoslovalnicaID = poslovalnicaId, Naziv = "Terasa", TipProstora = "Zunanji", VrstniRed = 1 });
        await db.SaveProstorAsync(new Prostor { PoslovalnicaID = poslovalnicaId + 1, Naziv = "Vrt", VrstniRed = 1 });
        // Single holds because only the first room belongs to the logged-in unit.
        var prostorId = (await db.GetProstoriAsync(poslovalnicaId)).Single().ProstorID;
        foreach (var oznaka in new[] { "T1", "T2" })
            await db.SaveMizaAsync(new Miza { PoslovalnicaID = poslovalnicaId, ProstorID = prostorId, Oznaka = oznaka, Status = "Prosto" });
        var tiskalniki = await db.GetTiskalnikiAsync();
        // The seeded printers are found by name and repointed to the test printers' ports. Saving
        // them back is what the app reads when printing.
        tiskalniki.Single(t => t.Naziv == "Tiskalnik kuhinja").Port = _kuhinja.Port;
        tiskalniki.Single(t => t.Naziv == "Tiskalnik šank").Port = _sank.Port;
        await db.SaveTiskalnikiAsync(tiskalniki);
        return app;
    }

    /// <summary>
    /// Taps the menu entry, the PIN digits and then the table.
    /// </summary>
    private static Screen OpenTable(TestApp app, string miza) =>
        app.Screen.Tap("POS TERMINAL").Tap("1").Tap("2").Tap("3").Tap("4").Tap(miza);

    /// <summary>Opens a category's article form, taps the articles and closes it.</summary>
    private static Screen Add(Screen s, string skupina, params string[] artikli)
    {
        s.Tap(skupina);
        foreach (var artikel in artikli) s.Tap(artikel);
        // X closes the category form and returns to the terminal.
        return s.Tap("X");
    }

    private static List<string> Jobs(TestPrinter printer, int count)
    {
        // Waits up to five seconds for at least count jobs, then returns whatever arrived. Asking
        // for more than expected lets a caller prove that no extra slip came.
        SpinWait.SpinUntil(() => printer.Jobs.Count >= count, TimeSpan.FromSeconds(5));
        return printer.Jobs.ToList();
    }

    [Fact]
    public async Task J9_ChooseTable_ShowsTheUnitsTablesAndOpensTheTerminalForIt()
    {
        await using var app = await StartAsync();
        var db = app.Get<ILocalDbService>();
        var s = app.Screen.Tap("POS TERMINAL").Tap("1").Tap("2").Tap("3").Tap("4");

        Assert.IsType<IzberiMizoPage>(s.Page);
        Assert.Contains("Terasa", s.Show());
        Assert.DoesNotContain("Vrt", s.Show());
        Assert.Contains("[T1 · Prosta]", s.Show());
        s.Tap("T2");

        Assert.IsType<PosTerminalPage>(s.Page);
        Assert.Contains("Miza: T2", s.Show());
        Assert.Contains("Delavec: Ana Novak", s.Show());
        // The chosen table is stored as a setting, and a free table has no current order.
        Assert.Equal("T2", await db.GetNastavitevAsync("CurrentMizaOznaka"));
        Assert.Null(await db.GetNastavitevAsync("CurrentNarociloID"));
        Assert.IsType<IzberiMizoPage>(s.Back().Page);
    }

    [Fact]
    public async Task J10_AddArticlesFromCategory_HappyHourApplied()
    {
        await using var app = await StartAsync();
        var s = OpenTable(app, "T1").Tap("Pijača");

        Assert.Contains("5 artiklov", s.Show());
        s.Tap("Pivo in vino");
        Assert.Contains("2 artiklov v podskupini", s.Show());
        Assert.DoesNotContain("Espresso", s.Show());
        // Tapping the same article twice raises one cart line to 2.
        s.Tap("Pivo 0,5 l").Tap("Pivo 0,5 l");
        Assert.Contains("Dodano: Pivo 0,5 l (2 v cartu)", s.Show());
        s.Tap("Vse").Tap("Espresso").Tap("X");

        Assert.IsType<PosTerminalPage>(s.Page);
        var screen = s.Show();
        Assert.Contains("Miza: T1", screen);
        // The line shows the list price 3.50 and the discounted total: 2 x 3.50 = 7.00, less 20 %
        // = 5.60. With Espresso's 1.60 the order total is 7.20.
        Assert.Contains("2 x 3.50 = 5.60 EUR", screen);   // happy hour pivo in vino: -20 %
        Assert.Contains("1 x 1.60 = 1.60 EUR", screen);
        Assert.Contains("7.20", screen);
    }

    [Fact]
    public async Task J11_EditCartAndNotes_NoteTemplatesAndNotedLinesKeptApart()
    {
        await using var app = await StartAsync();
        var db = app.Get<ILocalDbService>();
        await db.AddOpomboAsync(new OpombaPredloga { Naziv = "brez čebule", Kategorija = "Kuhinja", Aktivno = true });
        await db.AddOpomboAsync(new OpombaPredloga { Naziv = "dobro pečeno", Kategorija = "Kuhinja", Aktivno = true });
        var s = Add(OpenTable(app, "T1"), "Hrana", "Dunajski zrezek", "Goveja juha");

        // The newest article is first in the cart, so "-" takes the soup from 1 to 0 and drops its
        // line.
        s.Tap("-");                                         // juha (zadnja dodana, prva v košarici) 1 → 0: odstranjena
        Assert.DoesNotContain("Goveja juha", s.Show());
        // "+" raises the remaining line to 2, and "..." offers the active note templates for it.
        s.Tap("+").Tap("...");
        Assert.Contains("brez čebule", s.Dialogs.Single().Buttons);
        s.Answer("dobro pečeno");
        // The same article added again gets a new line of 1 rather than joining the noted line.
        Add(s, "Hrana", "Dunajski zrezek");                 // zrezek z opombo ostane svoja vrstica
        // The pencil sets the order's own note, typed in after choosing manual entry.
        s.Tap("✎").Answer("Ročni vnos").Answer("Gost čaka");

        var screen = s.Show();
        Assert.Contains("1 x 14.90 = 14.90 EUR", screen);
        Assert.Contains("dobro pečeno", screen);
        Assert.Contains("2 x 14.90 = 29.80 EUR", screen);
        s.Tap("NAROČILO").Answer("OK");
        var narocilo = Assert.Single(await db.GetAktivnaNarocilaAsync());
        var postavke = await db.GetNarociloPostavkeAsync(narocilo.LocalID);
        Assert.Equal("Gost čaka", narocilo.Opomba);
        // The saved lines keep the split: 1 without a note and 2 with it.
        Assert.Equal(new[] { (1m, ""), (2m, "dobro pečeno") }, postavke.Select(p => (p.Kolicina, p.Opomba ?? "")));
        // Notes print on the kitchen slip prefixed with "* ".
        Assert.Contains("* dobro pečeno", Jobs(_kuhinja, 1).Single());

        // Reopening the table and raising one line prints a change slip. Asking for 3 jobs while
        // expecting 2 shows that only one slip was added.
        s.Tap("T1").Tap("+").Tap("NAROČILO").Answer("OK");          // ena od dveh vrstic zrezka +1
        var kuhinja = Jobs(_kuhinja, 3);
        Assert.Equal(2, kuhinja.Count);
        Assert.Contains("Povečano: +1 x Dunajski zrezek", kuhinja[1]);
    }

    [Fact]
    public async Task J12_SendOrder_EmptyRefused_SlipsPerPlace_SavedAndUploaded_LaterSendPrintsChanges()
    {
        await using var app = await StartAsync();
        var db = app.Get<ILocalDbService>();
        // Sending an empty cart is refused and nothing is saved.
        var s = OpenTable(app, "T1").Tap("NAROČILO");
        Assert.Contains("Košarica je prazna.", s.Dialogs.Single().Message);
        s.Answer("OK");
        Assert.Empty(await db.GetAllNarocilaAsync());

        Add(s, "Hrana", "Goveja juha");
        // The second tap comes while the first send is running and must not send again; one order
        // and one slip per printer follow.
        Add(s, "Pijača", "Pivo 0,5 l").Tap("NAROČILO").Tap("NAROČILO");   // drugi dotik med pošiljanjem
        Assert.Contains("natisnjeno in poslano na strežnik", s.Dialogs.Single().Message);
        s.Answer("OK");

        Assert.IsType<IzberiMizoPage>(s.Page);
        Assert.Contains("[T1 · Zasedena]", s.Show());
        // Lines are split by production place: the soup goes only to the kitchen and the beer only
        // to the bar.
        var kuhinja = Jobs(_kuhinja, 1).Single();
        Assert.Contains("NOVO NAROČILO", kuhinja);
        Assert.Contains("Miza: T1", kuhinja);
        Assert.Contains("1 x Goveja juha", kuhinja);
        Assert.DoesNotContain("Pivo", kuhinja);
        Assert.Contains("1 x Pivo 0,5 l", Jobs(_sank, 1).Single());
        var narocilo = Assert.Single(await db.GetAktivnaNarocilaAsync());
        // A sent order is marked printed and uploaded and keeps status Poslano.
        Assert.Equal(("Poslano", true, true), (narocilo.Status, narocilo.JeNatisnjeno, narocilo.JeSinhronizirano));
        Assert.True((await app.Get<IApiService>().GetNarociloAsync(narocilo.NarociloID!.Value)).Success);

        // Tapping an occupied table loads its open order and stores its local ID as the current
        // order.
        s.Tap("T1");                                        // odprto naročilo mize se naloži
        Assert.Equal(narocilo.LocalID.ToString(), await db.GetNastavitevAsync("CurrentNarociloID"));
        Assert.Contains("Goveja juha", s.Show());
        s.Tap("+").Tap("NAROČILO").Answer("OK");            // pivo 1 → 2

        // Only the changed line's place gets a slip, and the kitchen still has its one job.
        var sprememba = Jobs(_sank, 2)[1];
        Assert.Contains("Povečano: +1 x Pivo 0,5 l", sprememba);
        Assert.DoesNotContain("Goveja juha", sprememba);
        Assert.Single(_kuhinja.Jobs);

        var postavke = await db.GetNarociloPostavkeAsync(narocilo.LocalID);  // predjed, kot jo prenese strežnik
        // The soup is marked as a starter the way the server would send it.
        postavke.ForEach(p => p.JePredjed = p.ArtikelNaziv == "Goveja juha");
        await db.SaveNarociloPostavkeAsync(narocilo.LocalID, postavke);
        // Going to payment with no cart change leaves the order marked printed.
        s.Tap("T1").Tap("PLAČILO");                                    // nespremenjeno naročilo ostane natisnjeno
        Assert.True((await db.GetNarociloAsync(narocilo.LocalID))!.JeNatisnjeno);
    }

    /// <summary>
    /// Expected prices per customer: Espresso at the customer group's 1.40 instead of 1.60. Beer is
    /// at the customer's list 3.00, shown as 2.40 after the happy hour's 20 %, against 3.50 giving
    /// 2.80 without the customer.
    /// </summary>
    [Theory]
    [InlineData("Horvat", "Janez Horvat", "Espresso", "1 x 1.40 = 1.40 EUR", "1 x 1.60 = 1.60 EUR")]      // cenovna skupina stranke
    [InlineData("mlin", "Mlin d.o.o.", "Pivo 0,5 l", "1 x 3.00 = 2.40 EUR", "1 x 3.50 = 2.80 EUR")]      // cenik stranke, happy hour
    public async Task J13_ChooseCustomer_ItsPricesApply_ShownAndKeptOnlyAtItsTable(string iskanje, string stranka, string artikel, string vrstica, string brezStranke)
    {
        await using var app = await StartAsync();
        var db = app.Get<ILocalDbService>();
        var s = OpenTable(app, "T1").Tap("Stranka");

        Assert.IsType<IzberiStrankoPage>(s.Page);
        s.Type("Išči stranko", iskanje);
        // The search must narrow the list to exactly one customer row, marked by " • ".
        Assert.Single(s.Show().Split('\n'), vrstica => vrstica.Contains(" • "));
        s.Tap(stranka);

        Assert.IsType<PosTerminalPage>(s.Page);
        Assert.Equal(stranka, await db.GetNastavitevAsync("CurrentStrankaNaziv"));
        Assert.Contains(vrstica, Add(s, "Pijača", artikel).Show());
        Assert.Contains($"Stranka: {stranka}", s.Show());

        // After sending, the same table keeps its customer.
        s.Tap("NAROČILO").Answer("OK").Tap("T1");                 // ista miza obdrži stranko
        Assert.Contains($"Stranka: {stranka}", s.Show());
        // Another table starts without one, with base prices and no stored customer ID.
        s.Back().Tap("T2");                                       // druga miza je brez nje
        Assert.Contains("Stranka: -", s.Show());
        Assert.Contains(brezStranke, Add(s, "Pijača", artikel).Show());
        Assert.Null(await db.GetNastavitevAsync("CurrentStrankaID"));
    }

    [Fact]
    public async Task J14_PayWithTwoMethods_WrongPaymentsRefused_ReceiptIssuedPrintedAndUploaded()
    {
        using var blagajna = new TestPrinter();
        await using var app = await StartAsync();
        var db = app.Get<ILocalDbService>();
        // The receipt printer settings point to the third test printer over TCP.
        await db.SaveNastavitevAsync("RacunPrinterTip", "TCP/IP");
        await db.SaveNastavitevAsync("RacunUsbPort", "127.0.0.1");
        await db.SaveNastavitevAsync("RacunPrinterPort", blagajna.Port.ToString());
        var s = OpenTable(app, "T1").Tap("Stranka").Tap("Janez Horvat");
        Add(s, "Hrana", "Goveja juha");
        // Soup 4.50 plus beer 3.50 less 20 % (2.80) gives 7.30.
        Add(s, "Pijača", "Pivo 0,5 l").Tap("PLAČILO");     // 4.50 + 3.50 - 20 % = 7.30

        Assert.IsType<PlaciloPage>(s.Page);
        Assert.Contains("Plačilo - miza T1 | Janez Horvat", s.Show());
        Assert.Contains("Dodaj vsaj en način plačila.", s.Tap("✓").Dialogs.Single().Message);
        s.Answer("OK").Tap("Gotovina").Tap("Dodaj plačilo");
        // The amount prompt is prefilled with what remains, 7.30.
        Assert.Equal("7.30", s.Dialogs.Single().InitialValue);
        s.Answer("5");
        // After 5 in cash, 7.30 - 5 = 2.30 is missing and confirming is refused.
        Assert.Contains("Plačano je premalo. Manjka: 2.30 EUR", s.Tap("✓").Dialogs.Single().Message);
        // A method already used cannot be added twice.
        Assert.Contains("je že dodan", s.Answer("OK").Tap("Dodaj plačilo").Dialogs.Single().Message);
        s.Answer("OK").Tap("Kartica").Tap("Dodaj plačilo").Answer("9");
        // A card payment of 9 exceeds the 2.30 left and is refused.
        Assert.Contains("ne sme biti večji od preostanka", s.Dialogs.Single().Message);
        // A comma decimal is accepted, and the second tick during closing must not issue a second
        // receipt.
        s.Answer("OK").Tap("Dodaj plačilo").Answer("2,30").Tap("✓").Tap("✓");   // drugi dotik med zaključevanjem

        var racun = Assert.Single(await db.GetPosRacuniAsync());
        Assert.Equal($"Račun {racun.StevilkaRacuna} je zaključen in natisnjen.", s.Dialogs.Single().Message);
        s.Answer("OK");
        Assert.IsType<IzberiMizoPage>(s.Page);
        Assert.Contains("[T1 · Prosta]", s.Show());
        // The receipt keeps the total, the chosen customer's ID and its upload flag.
        Assert.Equal((7.30m, (int?)1, true), (racun.ZnesekSkupaj, racun.StrankaID, racun.JeSinhronizirano));
        Assert.Equal(new[] { 5m, 2.30m }, (await db.GetPosRacunPlacilaAsync(racun.LocalID)).Select(p => p.Znesek));
        // The ZOI must be filled, and both it and QRVsebina appear on the printed receipt.
        Assert.False(string.IsNullOrEmpty(racun.ZOI));
        Assert.True((await app.Get<IApiService>().GetPosRacunAsync(racun.PosRacunID!.Value)).Success);
        var besedilo = Jobs(blagajna, 1).Single();
        Assert.Contains(racun.StevilkaRacuna, besedilo);
        Assert.Contains("Goveja juha", besedilo);
        Assert.Contains("ZOI: " + racun.ZOI, besedilo);
        Assert.Contains(racun.QRVsebina, besedilo);
        // The order that was never sent is printed to the kitchen before the receipt.
        Assert.Contains("1 x Goveja juha", Jobs(_kuhinja, 1).Single());   // neposlano naročilo se natisne pred računom
        Assert.Empty(await db.GetAktivnaNarocilaAsync());
        // Payment leaves no active order and clears the stored price group.
        Assert.Null(await db.GetNastavitevAsync("CurrentCenovnaSkupinaID"));
    }
}
