/*
 * Lists active orders from the local database, oldest first, each with its items summarised in one
 * line. Refresh and every appearance reload the list. A row's button marks the order served
 * through the API; only after the server accepts it is the local status changed and the list
 * reloaded. An order with no server id cannot be marked and only gets a status message.
 */
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace BrileNix.Pages;

/// <summary>
/// Naročila: aktivna (neplačana) naročila iz lokalne baze z mizo, natakarjem, statusom in postavkami;
/// naročilo, ki je že na strežniku, se označi kot postreženo.
/// </summary>
public sealed class NarocilaPage : PosContentPage
{
    private readonly ILocalDbService _localDb;
    private readonly IApiService _apiService;
    private readonly CollectionView _narocilaList = new();
    private readonly Label _statusText = new() { FontSize = 13, TextColor = Color.FromArgb("#475569"), VerticalOptions = LayoutOptions.Center };

    public NarocilaPage(ILocalDbService localDb, IApiService apiService)
    {
        _localDb = localDb;
        _apiService = apiService;
        Title = "Naročila";
        // The method group builds a fresh row view for every item the list displays.
        _narocilaList.ItemTemplate = new DataTemplate(NarociloTemplate);
        var osvezi = SmallButton("Osveži");
        osvezi.Clicked += async (_, _) => await NaloziAsync();
        var nazaj = SmallButton("Nazaj");
        nazaj.Clicked += async (_, _) => await Navigation.PopAsync();

        var glava = new Label { Text = "Aktivna naročila", FontSize = 26, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#0F172A") };
        var noga = new HorizontalStackLayout { Spacing = 12, Children = { osvezi, nazaj, _statusText } };
        Grid.SetRow(_narocilaList, 1);
        Grid.SetRow(noga, 2);
        Content = new Grid
        {
            Padding = new Thickness(16),
            RowSpacing = 10,
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) },
            Children = { glava, _narocilaList, noga }
        };
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await NaloziAsync();
    }

    private async Task NaloziAsync()
    {
        await _localDb.InitializeAsync();
        var vrstice = new List<NarociloVrstica>();
        // Items are fetched one order at a time and passed to each row, whose constructor fixes
        // the summary text.
        foreach (var narocilo in (await _localDb.GetAktivnaNarocilaAsync()).OrderBy(n => n.DatumKreiranja))
            vrstice.Add(new NarociloVrstica(narocilo, await _localDb.GetNarociloPostavkeAsync(narocilo.LocalID)));
        _narocilaList.ItemsSource = vrstice;
        // Each load overwrites the status text, so callers that want their own message must set it
        // afterwards.
        _statusText.Text = vrstice.Count == 0 ? "Ni aktivnih naročil." : $"Aktivna naročila: {vrstice.Count}";
    }

    private View NarociloTemplate()
    {
        var glava = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#0F172A") };
        glava.SetBinding(Label.TextProperty, new Binding(nameof(NarociloVrstica.Glava)));
        var podatki = new Label { FontSize = 13, TextColor = Color.FromArgb("#475569") };
        podatki.SetBinding(Label.TextProperty, new Binding(nameof(NarociloVrstica.Podatki)));
        var postavke = new Label { FontSize = 13, TextColor = Color.FromArgb("#0F172A") };
        postavke.SetBinding(Label.TextProperty, new Binding(nameof(NarociloVrstica.Postavke)));
        var postrezi = new Button { Text = "Postreženo", BackgroundColor = Color.FromArgb("#16A34A"), TextColor = Colors.White, HorizontalOptions = LayoutOptions.Start };
        // The button inherits the row's BindingContext, so the clicked row's order is read at
        // click time rather than captured when the template is built.
        postrezi.Clicked += async (s, _) => { if ((s as Button)?.BindingContext is NarociloVrstica v) await PostreziAsync(v.Narocilo); };
        return new Border
        {
            Margin = new Thickness(0, 0, 0, 8),
            Padding = new Thickness(12),
            BackgroundColor = Colors.White,
            Stroke = new SolidColorBrush(Color.FromArgb("#D7E3F1")),
            Content = new VerticalStackLayout { Spacing = 4, Children = { glava, podatki, postavke, postrezi } }
        };
    }

    private async Task PostreziAsync(NarociloLokalno narocilo)
    {
        // "is not > 0" covers both a null id and a zero or negative one.
        if (narocilo.NarociloID is not > 0)
        {
            _statusText.Text = $"Naročilo {narocilo.StevilkaNarocila} še ni na strežniku.";
            return;
        }

        // Value is safe here because the check above rejected null.
        var odgovor = await _apiService.PostreziNarociloAsync(narocilo.NarociloID.Value);
        // On failure nothing local is changed and the API's error text is shown.
        if (!odgovor.Success)
        {
            _statusText.Text = "Označitev ni uspela: " + odgovor.ErrorMessage;
            return;
        }

        await _localDb.UpdateNarociloStatusAsync(narocilo.LocalID, "Postrezeno");
        // Reloading first and setting the message afterwards keeps the success text from being
        // replaced by the count.
        await NaloziAsync();
        _statusText.Text = $"Naročilo {narocilo.StevilkaNarocila} je postreženo.";
    }

    private sealed class NarociloVrstica
    {
        public NarociloVrstica(NarociloLokalno narocilo, List<NarociloPostavkaLokalno> postavke)
        {
            Narocilo = narocilo;
            // Items follow ZaporednaSt; quantity uses "0.##", so 2.50 of an item shows as "2.5x"
            // and 1 shows as "1x".
            Postavke = string.Join(", ", postavke.OrderBy(p => p.ZaporednaSt).Select(p => $"{p.Kolicina:0.##}x {p.ArtikelNaziv}"));
        }

        public NarociloLokalno Narocilo { get; }
        /// <summary>
        /// An order with no table label shows "brez mize"; the total always has two decimals.
        /// </summary>
        public string Glava => $"{Narocilo.StevilkaNarocila} · {(string.IsNullOrWhiteSpace(Narocilo.MizaOznaka) ? "brez mize" : "Miza " + Narocilo.MizaOznaka)} · {Narocilo.ZnesekSkupaj:F2} EUR";
        /// <summary>
        /// A missing waiter name is shown as "-".
        /// </summary>
        public string Podatki => $"Natakar: {Narocilo.DelavecIme ?? "-"} · Status: {Narocilo.Status} · {Narocilo.DatumKreiranja:HH:mm}";
        public string Postavke { get; }
    }
}
