/*
 * Drives a tabbed report page. Switching tabs shows one panel, highlights its button and then
 * loads that tab's data. The Blagajna, Natakarji, Skupine and Artikli tabs rebuild the shared
 * report snapshot on every visit and bind different lists from it. Zaloga reads the local stock
 * table without any period filter. Menjalnina reads rows and receipts for the _od to _do period.
 * All list rows use templates built by Vrstica, where each column is a bound label with an
 * optional format string.
 */
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace BrileNix.Pages;

/// <summary>
/// Poročila za obdobje po zavihkih (blagajna, natakarji, skupine, artikli, zaloga, menjalnina):
/// zavihki računov berejo isti snapshot lokalnih računov, zaloga lokalno tabelo zaloge, menjalnina tabelo Menjalnina.
/// </summary>
public partial class PorocilaPage : PosContentPage
{
    private readonly ILocalDbService _localDb;
    /// <summary>
    /// The default period runs from today's midnight to tomorrow's midnight.
    /// </summary>
    private DateTime _od = DateTime.Today;
    private DateTime _do = DateTime.Today.AddDays(1);
    private string _activeTab = "Blagajna";
    /// <summary>
    /// Starts empty until the first receipt-based tab is loaded.
    /// </summary>
    private ReportSnapshot _snapshot = ReportSnapshot.Empty;
    private List<Menjalnina> _menjalnine = new();
    private List<ZalogaReportRow> _zalogaRows = new();

    public PorocilaPage(ILocalDbService localDb)
    {
        _localDb = localDb;
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Reopens whichever tab was last active, refreshing its data.
        await PrikaziZavihekAsync(_activeTab);
    }

    /// <summary>
    /// Event handlers must be async void to match the click signature; each one just switches tabs.
    /// </summary>
    private async void TabBlagajna_Click(object sender, EventArgs e) => await PrikaziZavihekAsync("Blagajna");
    private async void TabNatakarji_Click(object sender, EventArgs e) => await PrikaziZavihekAsync("Natakarji");
    private async void TabSkupine_Click(object sender, EventArgs e) => await PrikaziZavihekAsync("Skupine");
    private async void TabArtikli_Click(object sender, EventArgs e) => await PrikaziZavihekAsync("Artikli");
    private async void TabZaloga_Click(object sender, EventArgs e) => await PrikaziZavihekAsync("Zaloga");
    private async void TabMenjalnina_Click(object sender, EventArgs e) => await PrikaziZavihekAsync("Menjalnina");

    private async Task PrikaziZavihekAsync(string zavihek)
    {
        _activeTab = zavihek;
        // Each tuple pairs a tab button, its panel and its name. Only the matching panel stays
        // visible, and the active button turns blue with white text.
        foreach (var (gumb, panel, ime) in new[]
        {
            (TabBlagajna, PanelBlagajna, "Blagajna"), (TabNatakarji, PanelNatakarji, "Natakarji"), (TabSkupine, PanelSkupine, "Skupine"),
            (TabArtikli, PanelArtikli, "Artikli"), (TabZaloga, PanelZaloga, "Zaloga"), (TabMenjalnina, PanelMenjalnina, "Menjalnina")
        })
        {
            panel.IsVisible = ime == zavihek;
            gumb.BackgroundColor = Color.FromArgb(ime == zavihek ? "#2563EB" : "#E2E8F0");
            gumb.TextColor = ime == zavihek ? Colors.White : Color.FromArgb("#0F172A");
        }
        // _activeTab is set and the visuals updated before the load is awaited.
        await LoadCurrentTabAsync();
    }

    private async Task NaloziSnapshotAsync()
    {
        // The snapshot is rebuilt on every visit to these tabs, not reused between them.
        _snapshot = await BuildReportSnapshotAsync();
        UpdateSummary(_snapshot);
    }

    private async Task NaloziBlagajnoAsync()
    {
        await NaloziSnapshotAsync();
        PlacilaGrid.ItemsSource = _snapshot.Payments;
        DdvGrid.ItemsSource = _snapshot.Vat;
    }

    private async Task NaloziNatakarjeAsync()
    {
        await NaloziSnapshotAsync();
        NatakarjiGrid.ItemsSource = _snapshot.Waiters;
    }

    private async Task NaloziSkupineAsync()
    {
        await NaloziSnapshotAsync();
        SkupineGrid.ItemsSource = _snapshot.Groups;
    }

    private async Task NaloziArtikleAsync()
    {
        await NaloziSnapshotAsync();
        ArtikliGrid.ItemsSource = _snapshot.Articles;
    }

    private async Task NaloziZalogoAsync()
    {
        await _localDb.InitializeAsync();
        // The stock status checks "Ni zaloge" first: with a minimum of 5, a quantity of 0 gives
        // "Ni zaloge", 3 gives "Pod minimumom" and 5 gives "OK". A missing EAN becomes an empty
        // string.
        _zalogaRows = (await _localDb.GetZalogaAsync()).Select(z => new ZalogaReportRow(
            z.ArtikelID,
            z.ArtikelNaziv,
            z.EAN ?? "",
            z.KolicinaNaZalogi,
            z.MinZaloga,
            z.KolicinaNaZalogi <= 0 ? "Ni zaloge" : z.KolicinaNaZalogi < z.MinZaloga ? "Pod minimumom" : "OK")).ToList();
        ZalogaGrid.ItemsSource = _zalogaRows;
        OsveziObdobje();
    }

    private async Task NaloziMenjalninoAsync()
    {
        await _localDb.InitializeAsync();
        // Unlike stock, these rows are limited to the selected period.
        _menjalnine = await _localDb.GetMenjalnineAsync(_od, _do);
        MenjalninaGrid.ItemsSource = _menjalnine;
        // Each total is a plain sum over the loaded rows, shown with two decimals.
        SkupajGotovina.Text = $"{_menjalnine.Sum(x => x.Gotovina):F2} EUR";
        SkupajKartice.Text = $"{_menjalnine.Sum(x => x.Kartica):F2} EUR";
        ZaVrniti.Text = $"{_menjalnine.Sum(x => x.ZaVrniti):F2} EUR";
        // Counts receipts in the same period, excluding those for which IsStorno returns true.
        MenjalninaStRacunov.Text = (await _localDb.GetPosRacuniAsync(_od, _do)).Count(r => !IsStorno(r)).ToString();
        OsveziObdobje();
    }

    /// <summary>
    /// Each tuple is a property path and an optional format string; a null format shows the raw
    /// value, so Stevilo 3 renders as "3 x".
    /// </summary>
    private object LoadPlacilaTemplate() => Vrstica(
        (nameof(PaymentReportRow.Naziv), null), (nameof(PaymentReportRow.Stevilo), "{0} x"), (nameof(PaymentReportRow.Znesek), "{0:F2} EUR"));

    private object LoadDdvTemplate() => Vrstica(
        (nameof(VatReportRow.StopnjaText), "DDV {0}"), (nameof(VatReportRow.Osnova), "Osnova {0:F2}"),
        (nameof(VatReportRow.Ddv), "DDV {0:F2}"), (nameof(VatReportRow.Skupaj), "{0:F2} EUR"));

    private object LoadNatakarjiTemplate() => Vrstica(
        (nameof(WaiterReportRow.Ime), null), (nameof(WaiterReportRow.Stevilo), "Računi: {0}"),
        (nameof(WaiterReportRow.Povprecje), "Povp: {0:F2}"), (nameof(WaiterReportRow.Promet), "{0:F2} EUR"));

    private object LoadSkupineTemplate() => Vrstica(
        (nameof(GroupReportRow.Naziv), null), (nameof(GroupReportRow.Kolicina), "{0:0.##} x"),
        (nameof(GroupReportRow.Delez), "{0:F1} %"), (nameof(GroupReportRow.Promet), "{0:F2} EUR"));

    private object LoadArtikliTemplate() => Vrstica(
        (nameof(ArticleReportRow.Naziv), null), (nameof(ArticleReportRow.Kolicina), "{0:0.##} x"),
        (nameof(ArticleReportRow.Cena), "à {0:F2}"), (nameof(ArticleReportRow.Promet), "{0:F2} EUR"));

    private object LoadZalogaTemplate() => Vrstica(
        (nameof(ZalogaReportRow.ArtikelNaziv), null), (nameof(ZalogaReportRow.EAN), null),
        (nameof(ZalogaReportRow.KolicinaNaZalogi), "Zaloga: {0:0.##}"), (nameof(ZalogaReportRow.MinZaloga), "Min: {0:0.##}"),
        (nameof(ZalogaReportRow.Status), null));

    private object LoadMenjalninaTemplate() => Vrstica(
        (nameof(Menjalnina.Natakar), null), (nameof(Menjalnina.Datum), "{0:dd.MM. HH:mm}"),
        (nameof(Menjalnina.MenjalninaZnesek), "Menjalnina: {0:F2}"), (nameof(Menjalnina.Gotovina), "Gotovina: {0:F2}"),
        (nameof(Menjalnina.Kartica), "Kartice: {0:F2}"), (nameof(Menjalnina.ZaVrniti), "Za vrniti: {0:F2}"),
        (nameof(Menjalnina.Status), null));

    /// <summary>
    /// Labels wrap inside a flex row; the first column is bold and the last is green. With three
    /// columns, column 0 is bold, column 2 is green and column 1 is plain.
    /// </summary>
    private static View Vrstica(params (string Pot, string? Oblika)[] stolpci)
    {
        var vrstica = new FlexLayout { Wrap = Microsoft.Maui.Layouts.FlexWrap.Wrap, Padding = new Thickness(8, 6) };
        for (var i = 0; i < stolpci.Length; i++)
        {
            var label = new Label
            {
                FontSize = 13,
                Margin = new Thickness(0, 0, 12, 0),
                FontAttributes = i == 0 ? FontAttributes.Bold : FontAttributes.None,
                TextColor = Color.FromArgb(i == stolpci.Length - 1 ? "#16A34A" : "#0F172A")
            };
            // The format is applied through the binding's StringFormat, so the label updates with
            // the bound value.
            label.SetBinding(Label.TextProperty, new Binding(stolpci[i].Pot, stringFormat: stolpci[i].Oblika));
            vrstica.Add(label);
        }
        return vrstica;
    }
}
