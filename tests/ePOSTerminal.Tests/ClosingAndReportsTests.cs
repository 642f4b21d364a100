using LorlaNex.Services;

namespace ePOSTerminal.Tests;

/// <summary>Closing from the menu (J19 create, J20 print, J21 silent daily closing) and reports (J22 tabs, J23 print, J24 cash float).</summary>
public class ClosingAndReportsTests
{
    /// <summary>
    /// Each tuple is (article id, name, price, VAT %) and is passed as a receipt item.
    /// </summary>
    private static readonly (int, string, decimal, decimal) Juha = (1, "Goveja juha", 4.50m, 9.5m), Pivo = (7, "Pivo 0,5 l", 3.50m, 22m);

    /// <summary>
    /// The second argument picks the payment method. Ana's receipt is soup plus beer, 8.00 in cash
    /// (1), and Marko's is one beer, 3.50 by card (2), for 11.50 in all.
    /// </summary>
    private static async Task IssueTwoReceiptsAsync(TestApp app)
    {
        await app.IssueReceiptAsync("Ana Novak", 1, Juha, Pivo);
        await app.IssueReceiptAsync("Marko Kranjc", 2, Pivo);
    }

    [Fact]
    public async Task J19_Closing_RefusedWithoutReceipts_MadeWithVatPaymentAndWaiterRows_Uploaded()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        // With no receipts yet, the first ＋ must be refused and must create no closing.
        var s = app.Screen.Tap("ZAKLJUČEK").Tap("＋");
        Assert.Contains("Ni računov za izbrano obdobje.", s.Show());
        Assert.Empty(await db.GetZakljuckiAsync());

        await IssueTwoReceiptsAsync(app);
        // A storno receipt written straight to the database is counted as one cancellation, while
        // the gross total stays at 11.50.
        await db.SavePosRacunAsync(new LorlaNex.Models.LocalCache.PosRacunLokalno { StevilkaRacuna = "1-1-26-000099", Status = "Storno", ZnesekSkupaj = -3.50m });
        s.Tap("＋");
        Assert.Contains("Zaključek št. 1 je ustvarjen: 11.50 EUR", s.Show());
        s.Answer("OK");

        var z = Assert.Single(await db.GetZakljuckiAsync());
        var ddv = await db.GetZakljucekDDVAsync(z.LocalID);
        // JeSinhronizirano true shows the new closing was also uploaded.
        Assert.Equal((1, 11.50m, 2, 1, true), (z.ZaporednaStevilka, z.SkupniPrometBruto, z.SteviloRacunov, z.SteviloStornacij, z.JeSinhronizirano));
        // Two beers give 7.00 at 22 % and the soup gives 4.50 at 9.5 %.
        Assert.Equal((7.00m, 4.50m, 11.50m), (ddv!.Skupaj22, ddv.Skupaj95, ddv.SkupajBruto));
        Assert.Equal(new[] { ("Gotovina", 8.00m), ("Kartica", 3.50m) },
            (await db.GetZakljucekNacinePlacilAsync(z.LocalID)).Select(n => (n.NazivNacinaPlacila!, n.PrometBruto)).OrderBy(n => n.Item1));
        Assert.Equal(new[] { ("Ana Novak", 1, 8.00m), ("Marko Kranjc", 2, 3.50m) },
            (await db.GetZakljucekNatakarjeAsync(z.LocalID)).Select(n => (n.ImeNatakarja, n.UporabnikID, n.PrometBruto)).OrderBy(n => n.Item1));
        Assert.Contains("Zaključek št. 1", s.Show());
    }

    [Fact]
    public async Task J20_Closing_PrintedOnTheReceiptPrinter_WithTheTickedParts()
    {
        await using var app = await TestApp.StartAsync();
        using var printer = new TestPrinter();
        await app.UseReceiptPrinterAsync(printer);
        await IssueTwoReceiptsAsync(app);
        // Waits for the two receipt jobs, so the closing printout is job 3.
        printer.WaitForJob(2);

        // Tapping PrintNatakarji toggles that check box; the job then lacks the per-waiter lines
        // but keeps the payment and VAT parts.
        var s = app.Screen.Tap("ZAKLJUČEK").Tap("＋").Answer("OK").Tap("PrintNatakarji").Tap("🖨");

        var job = printer.WaitForJob(3);
        Assert.Contains("ZAKLJUČEK BLAGAJNE", job);
        Assert.Contains("Kartica (1)", job);
        Assert.Contains("DDV specifikacija:", job);
        Assert.DoesNotContain("Ana Novak (1)", job);
        Assert.Contains("Promet bruto:", job);
        Assert.Contains("Zaključek je poslan na tiskalnik.", s.Show());

        // Toggling PrintOsnovni as well drops the gross-turnover lines, while the VAT
        // specification still prints.
        s.Tap("PrintOsnovni").Tap("🖨");
        job = printer.WaitForJob(4);
        Assert.DoesNotContain("Promet bruto:", job);
        Assert.Contains("DDV specifikacija:", job);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task J21_SilentDailyClosing_MadeAtTheSetTime_OnlyWhenEnabled(bool enabled)
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        await app.IssueReceiptAsync("Marko Kranjc", 1, Juha);
        await db.SaveNastavitevAsync("TihiZakljucekEnabled", enabled.ToString());
        // The time is set to the current minute, so the silent closing is due as soon as the app
        // checks after leaving the closing page.
        await db.SaveNastavitevAsync("TihiZakljucekTime", DateTime.Now.ToString("HH:mm"));

        var s = app.Screen.Tap("ZAKLJUČEK").Back();
        // Polls up to 40 times at 50 ms; when disabled, all 40 waits run and no closing may
        // appear.
        for (var i = 0; i < 40 && (await db.GetZakljuckiAsync()).Count == 0; i++) s.Wait(50);

        var zakljucki = await db.GetZakljuckiAsync();
        Assert.Equal(enabled ? 1 : 0, zakljucki.Count);
        if (enabled) Assert.Equal((true, 1, 4.50m), (zakljucki[0].JeAvtomatsko, zakljucki[0].ZaporednaStevilka, zakljucki[0].SkupniPrometBruto));
        // Marko Kranjc's waiter row carries user id 2, independent of the payment argument 1 used
        // when issuing.
        if (enabled) Assert.Equal(2, (await db.GetZakljucekNatakarjeAsync(zakljucki[0].LocalID)).Single().UporabnikID);
    }

    [Fact]
    public async Task J22_Reports_TabsShowThePeriodsReceipts_StockAndPeriodFilter()
    {
        await using var app = await TestApp.StartAsync();
        await IssueTwoReceiptsAsync(app);
        // Stock of 3 against a minimum of 10 is what makes the report show "Pod minimumom".
        await app.Get<ILocalDbService>().SaveZalogaAsync(new() { new() { SkladisceID = 1, ArtikelID = 7, ArtikelNaziv = "Pivo 0,5 l", KolicinaNaZalogi = 3, MinZaloga = 10 } });
        var s = app.Screen.Tap("Poročila");

        var blagajna = s.Show();
        Assert.Contains("11.50 EUR", blagajna);
        Assert.Contains("Gotovina  1 x  8.00 EUR", blagajna);
        // 7.00 gross at 22 % splits into a base of 7.00 / 1.22 = 5.74 and VAT of 1.26.
        Assert.Contains("DDV 22.0%  Osnova 5.74  DDV 1.26  7.00 EUR", blagajna);
        Assert.Contains("Marko Kranjc  Računi: 1  Povp: 3.50  3.50 EUR", s.Tap("Natakarji").Show());
        // The beer group's 7.00 out of 11.50 is 60.9 %.
        Assert.Contains("Pivo in vino  2 x  60.9 %  7.00 EUR", s.Tap("Skupine").Show());
        Assert.Contains("Goveja juha  1 x  à 4.50  4.50 EUR", s.Tap("Artikli").Show());
        Assert.Contains("Pivo 0,5 l  Zaloga: 3  Min: 10  Pod minimumom", s.Tap("Zaloga").Show());

        // No receipts fall on yesterday, so the cash row disappears and the period shows yesterday
        // at both ends.
        var vceraj = s.Tap("Blagajna").Tap("Včeraj").Show();
        Assert.DoesNotContain("Gotovina  1 x", vceraj);
        Assert.Contains($"{DateTime.Today.AddDays(-1):dd.MM.yyyy} - {DateTime.Today.AddDays(-1):dd.MM.yyyy}", vceraj);
    }

    [Fact]
    public async Task J23_Reports_PrintsTheOpenTab()
    {
        await using var app = await TestApp.StartAsync();
        using var printer = new TestPrinter();
        await app.UseReceiptPrinterAsync(printer);
        await IssueTwoReceiptsAsync(app);
        printer.WaitForJob(2);

        var s = app.Screen.Tap("Poročila").Tap("Artikli").Tap("🖨");

        var job = printer.WaitForJob(3);
        Assert.Contains("POROČILO - ARTIKLI", job);
        // Beer was sold on both receipts, hence x2.00.
        Assert.Contains("Pivo 0,5 l x2.00", job);
        Assert.Contains("Poročilo ARTIKLI poslano na tiskalnik.", s.Show());
    }

    [Fact]
    public async Task J24_CashFloat_RefusesABadAmount_AssignsEntersByHandAndConfirms()
    {
        await using var app = await TestApp.StartAsync();
        var db = app.Get<ILocalDbService>();
        var s = app.Screen.Tap("Poročila").Tap("Menjalnina");
        s.Type("Menjalnina", "abc").Tap("＋");
        Assert.Contains("Vnesi veljaven znesek menjalnine.", s.Show());
        s.Answer("OK");

        // ✎ asks twice: 120 for cash, then 30 for cards. The list holds both floats, the 50
        // assigned and the one entered by hand, and 50 + 120 = 170 appears as the total.
        s.Type("Menjalnina", "50").Tap("＋").Tap("✎").Answer("120").Answer("30");
        var show = s.Show();
        Assert.Contains("Za vrniti: 50.00  Dodeljeno", show);
        Assert.Contains("Gotovina: 120.00  Kartice: 30.00  Za vrniti: 120.00  Ročni vnos", show);
        Assert.Contains("170.00 EUR", show);

        // Confirming sets every float to "Potrjeno", so "Dodeljeno" no longer shows.
        s.Tap("✓");
        Assert.Equal(new[] { "Potrjeno", "Potrjeno" }, (await db.GetMenjalnineAsync()).Select(m => m.Status));
        Assert.DoesNotContain("Dodeljeno", s.Show());
    }
}
