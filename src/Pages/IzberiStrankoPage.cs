/*
 * Lists local customers matching the search text, reloading on every keystroke and every
 * appearance. Selecting a row stores the customer's id, display name and price group in the local
 * settings store, then closes the page. The table picker clears these same three keys when a
 * different table is opened. The display name prefers the company name and otherwise uses first
 * and last name.
 */
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace BrileNix.Pages;

/// <summary>
/// Izbira stranke za naročilo: iskanje med lokalnimi strankami; izbrana stranka in njena cenovna skupina
/// veljata za POS terminal in plačilo.
/// </summary>
public sealed class IzberiStrankoPage : PosContentPage
{
    private readonly ILocalDbService _localDb;
    private readonly Entry _iskanje = new() { Placeholder = LocalizationService.GetString("Stranka.SearchPlaceholder") };
    private readonly CollectionView _strankeList = new() { SelectionMode = SelectionMode.Single };

    public IzberiStrankoPage(ILocalDbService localDb)
    {
        _localDb = localDb;
        Title = LocalizationService.GetString("Stranka.Title");
        // Each list item is a StrankaVrstica, so the two labels bind to its computed Naziv and
        // Podatki.
        _strankeList.ItemTemplate = new DataTemplate(() =>
        {
            var naziv = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#0F172A") };
            naziv.SetBinding(Label.TextProperty, new Binding(nameof(StrankaVrstica.Naziv)));
            var podatki = new Label { FontSize = 12, TextColor = Color.FromArgb("#475569") };
            podatki.SetBinding(Label.TextProperty, new Binding(nameof(StrankaVrstica.Podatki)));
            return new VerticalStackLayout { Padding = new Thickness(10, 6), Children = { naziv, podatki } };
        });
        // In single selection mode only the first selected item matters; a cleared selection
        // yields no StrankaVrstica and is ignored.
        _strankeList.SelectionChanged += async (_, e) =>
        {
            if (e.CurrentSelection.FirstOrDefault() is StrankaVrstica vrstica) await IzberiAsync(vrstica.Stranka);
        };
        // Each text change runs a new local search with the full current text.
        _iskanje.TextChanged += async (_, e) => await NaloziAsync(e.NewTextValue);
        var zapri = SmallButton(LocalizationService.GetString("Stranka.Close"));
        zapri.Clicked += async (_, _) => await Navigation.PopAsync();

        var glava = new Label { Text = LocalizationService.GetString("Stranka.Heading"), FontSize = 26, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#0F172A") };
        // Row assignments are attached to the views before they are added to the grid below.
        Grid.SetRow(_iskanje, 1);
        Grid.SetRow(_strankeList, 2);
        Grid.SetRow(zapri, 3);
        Content = new Grid
        {
            Padding = new Thickness(16),
            RowSpacing = 10,
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) },
            Children = { glava, _iskanje, _strankeList, zapri }
        };
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The entry's text can be null on first display; NaloziAsync turns null into an empty
        // search string.
        await NaloziAsync(_iskanje.Text);
    }

    private async Task NaloziAsync(string? iskanje)
    {
        var stranke = await _localDb.SearchStrankeAsync(iskanje ?? "");
        _strankeList.ItemsSource = stranke.Select(s => new StrankaVrstica(s)).ToList();
    }

    private async Task IzberiAsync(StrankaCache stranka)
    {
        await _localDb.SaveNastavitevAsync("CurrentStrankaID", stranka.StrankaID.ToString(), "Trenutna stranka");
        await _localDb.SaveNastavitevAsync("CurrentStrankaNaziv", Naziv(stranka), "Trenutna stranka naziv");
        // A customer without a price group deletes the key, so the previous customer's group does
        // not remain in force.
        if (stranka.CenovnaSkupinaID.HasValue)
            await _localDb.SaveNastavitevAsync("CurrentCenovnaSkupinaID", stranka.CenovnaSkupinaID.Value.ToString(), "Cenovna skupina stranke");
        else
            await _localDb.DeleteNastavitevAsync("CurrentCenovnaSkupinaID");

        // The page closes only after all settings are written.
        await Navigation.PopAsync();
    }

    /// <summary>
    /// A blank company name falls back to "Ime Priimek", trimmed, so a missing surname leaves no
    /// trailing space and two null names give an empty string.
    /// </summary>
    private static string Naziv(StrankaCache s) =>
        !string.IsNullOrWhiteSpace(s.NazivPodjetja) ? s.NazivPodjetja : $"{s.Ime} {s.Priimek}".Trim();

    /// <summary>
    /// Wraps a cached customer so the item template has bindable display properties and the
    /// selection handler gets the customer back.
    /// </summary>
    private sealed class StrankaVrstica
    {
        public StrankaVrstica(StrankaCache stranka) { Stranka = stranka; }
        public StrankaCache Stranka { get; }
        public string Naziv => IzberiStrankoPage.Naziv(Stranka);
        /// <summary>
        /// Blank parts are skipped, so a customer with a code and email but no phone shows just
        /// "code · email".
        /// </summary>
        public string Podatki => string.Join(" · ", new[] { Stranka.SifraStranke, Stranka.Telefon, Stranka.Email }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }
}
