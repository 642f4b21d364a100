/*
 * Runs a point-of-sale order screen: it loads the signed-in context, active articles and sales
 * categories from the local database, then builds an editable cart for one order, which may be a
 * new order or an existing unpaid one. Category buttons open a modal article picker with prices
 * already resolved, and the picker's callbacks add lines to the shared cart. On sending, the cart
 * is saved as an order, compared against the snapshot taken at load, and only the differences are
 * printed before a sync runs. RenderCart rebuilds the whole cart panel and the totals after every
 * change, so each mutation of the cart is followed by a call to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace BrileNix.Pages;

public partial class PosTerminalPage : PosContentPage
{
    /// <summary>
    /// Injected services; every read and write of orders, settings, prices and happy hours goes
    /// through _localDb.
    /// </summary>
    private readonly ILocalDbService _localDb;
    private readonly IPrintService _printService;
    private readonly ISyncService _syncService;

    /// <summary>
    /// The cart lines shown on screen. Buttons change these objects in place, and the list order is
    /// also the order of ZaporednaSt when saved, with the most recently touched line first.
    /// </summary>
    private readonly List<NarociloPostavkaLokalno> _cart = new();
    private readonly HorizontalStackLayout _podKategorijePanel;
    /// <summary>
    /// Copy of the lines as they were when an existing order was loaded. It stays empty for a new
    /// order, and HasOrderChanges and PrintOrderChangesAsync both use that emptiness to tell a new
    /// order from an edited one.
    /// </summary>
    private List<NarociloPostavkaLokalno> _originalCart = new();
    private List<ArtikelCache> _allItems = new();
    private List<SkupinaArtiklovProdajnaCache> _allCategories = new();
    private int? _selectedCategoryId;
    private int _racunId;
    private int _poslovalnicaId;
    private int _blagajnaId;
    private int? _delavecId;
    private int? _mizaId;
    /// <summary>
    /// Local ID of the order being edited, read from the CurrentNarociloID setting and set again
    /// after each save.
    /// </summary>
    private int? _narociloLocalId;
    private string _delavecIme = "Android POS";
    private string _mizaOznaka = "-";
    private string _narociloOpomba = "";
    /// <summary>
    /// Set on the first appearance so that later appearances only refresh labels and do not reload
    /// everything.
    /// </summary>
    private bool _dataLoaded;
    /// <summary>
    /// Reentry guard for Order_Click, so a double tap cannot save and print the same order twice
    /// while the first send is still awaiting.
    /// </summary>
    private bool _posiljam;

    public PosTerminalPage(ILocalDbService localDb, IPrintService printService, ISyncService syncService)
    {
        _localDb = localDb;
        _printService = printService;
        _syncService = syncService;
        InitializeComponent();
        // Must run after InitializeComponent, because the named PodKategorijePanel element only
        // exists once the XAML has been loaded.
        _podKategorijePanel = PodKategorijePanel;
        SizeChanged += (_, _) => { };
    }

    /// <summary>
    /// async void, because this is a lifecycle override that cannot return a Task. Any exception
    /// from the awaits will not surface to a caller.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Returning to the page, for example from the customer picker, only refreshes the header
        // labels and the cart. The customer name is read again because another page may have
        // changed the CurrentStrankaNaziv setting.
        if (_dataLoaded)
        {
            DelavecText.Text = $"{L("Delavec")}: {_delavecIme}";
            MizaText.Text = $"{L("Miza")}: {_mizaOznaka}";
            StrankaText.Text = $"{L("Stranka")}: {await _localDb.GetNastavitevAsync("CurrentStrankaNaziv", "-")}";
            RenderCart();
            return;
        }

        // Set before the await so that a second appearance during a slow first load takes the
        // refresh path and does not start a second load.
        _dataLoaded = true;
        await LoadDataAsync();
        // Runs after LoadDataAsync because ApplyStaticTranslations resets this label to a "-"
        // placeholder.
        StrankaText.Text = $"{L("Stranka")}: {await _localDb.GetNastavitevAsync("CurrentStrankaNaziv", "-")}";
    }

    /// <summary>
    /// Order matters: the database is initialized first, then the context (IDs, names, stored order
    /// ID) is loaded, then static texts. LoadExistingOrderAsync runs after the categories are drawn
    /// and may replace the worker and table labels with the order's own values.
    /// </summary>
    private async Task LoadDataAsync()
    {
        await _localDb.InitializeAsync();
        await LoadContextAsync();
        ApplyStaticTranslations();

        DelavecText.Text = $"{L("Delavec")}: {_delavecIme}";
        MizaText.Text = $"{L("Miza")}: {_mizaOznaka}";

        var artikli = await _localDb.GetArtikliAsync();
        // Only active articles are kept and sorted by Naziv. The search box and the article picker
        // both filter this list, so inactive articles never appear anywhere on the screen.
        _allItems = artikli.Where(a => a.Aktivno).OrderBy(a => a.Naziv).ToList();

        var kategorije = await _localDb.GetKategorijeAsync();
        // Active categories, ordered by VrstniRed and then by Naziv. This order decides the button
        // order in the category bar.
        _allCategories = kategorije.Where(x => x.Aktivno)
            .OrderBy(x => x.VrstniRed)
            .ThenBy(x => x.Naziv)
            .ToList();

        RenderMainCategories();
        await LoadExistingOrderAsync();
        RenderArticleHint(L("Izberi skupino na vrhu, da odpreš artikle v novi formi."));
    }

    private void ApplyStaticTranslations()
    {
        SearchBox.Placeholder = L("Išči artikel...");
        BaseLabel.Text = L("Osnova");
        VatLabel.Text = L("DDV");
        TotalLabel.Text = L("SKUPAJ");
        OrderBtn.Text = $"🧾 {L("NAROČILO")}";
        PaymentBtn.Text = $"💳 {L("PLAČILO")}";
        StrankaText.Text = $"{L("Stranka")}: -";
        SelectCustomerBtn.Text = $"👤 {L("Stranka")}";
    }

    /// <summary>
    /// With no login record, the three IDs fall back to 0. TryParseNullable turns missing,
    /// non-numeric or non-positive settings into null.
    /// </summary>
    private async Task LoadContextAsync()
    {
        var prijava = await _localDb.GetPrijavaAsync();
        _racunId = prijava?.RacunID ?? 0;
        _poslovalnicaId = prijava?.PoslovalnicaID ?? 0;
        _blagajnaId = prijava?.BlagajnaID ?? 0;

        _delavecIme = await _localDb.GetNastavitevAsync("CurrentDelavecIme", "Android POS") ?? "Android POS";
        _mizaOznaka = await _localDb.GetNastavitevAsync("CurrentMizaOznaka", "-") ?? "-";
        _delavecId = TryParseNullable(await _localDb.GetNastavitevAsync("CurrentDelavecID"));
        _mizaId = TryParseNullable(await _localDb.GetNastavitevAsync("CurrentMizaID"));
        _narociloLocalId = TryParseNullable(await _localDb.GetNastavitevAsync("CurrentNarociloID"));
    }

    /// <summary>
    /// Loads the order named by _narociloLocalId into the cart, or starts an empty cart when no
    /// usable order is stored.
    /// </summary>
    private async Task LoadExistingOrderAsync()
    {
        if (!_narociloLocalId.HasValue)
        {
            _cart.Clear();
            _originalCart.Clear();
            _narociloOpomba = "";
            RenderCart();
            return;
        }

        var narocilo = await _localDb.GetNarociloAsync(_narociloLocalId.Value);
        // A stored ID pointing to a missing, paid, or Placano/Stornirano order is dropped, and its
        // setting is deleted, so the next save creates a fresh order instead of reopening a closed
        // one.
        if (narocilo == null || narocilo.JePlacano || narocilo.Status is "Placano" or "Stornirano")
        {
            _narociloLocalId = null;
            await _localDb.DeleteNastavitevAsync("CurrentNarociloID");
            _cart.Clear();
            _originalCart.Clear();
            _narociloOpomba = "";
            RenderCart();
            return;
        }

        _cart.Clear();
        _cart.AddRange(await _localDb.GetNarociloPostavkeAsync(narocilo.LocalID));
        // The snapshot is made of cloned objects because the +/- buttons mutate cart lines in
        // place. Sharing the same instances would make every edit appear in the snapshot as well,
        // and the diff would find nothing.
        _originalCart = _cart.Select(ClonePostavka).ToList();
        _mizaId = narocilo.MizaID;
        // Values stored on the order win over the context values, but a blank table label or
        // worker name keeps the one loaded from settings.
        _mizaOznaka = string.IsNullOrWhiteSpace(narocilo.MizaOznaka) ? _mizaOznaka : narocilo.MizaOznaka;
        _delavecId = narocilo.DelavecID ?? _delavecId;
        _delavecIme = string.IsNullOrWhiteSpace(narocilo.DelavecIme) ? _delavecIme : narocilo.DelavecIme;
        _narociloOpomba = narocilo.Opomba ?? "";
        DelavecText.Text = $"{L("Delavec")}: {_delavecIme}";
        MizaText.Text = $"{L("Miza")}: {_mizaOznaka}";
        RenderCart();
    }

    /// <summary>
    /// Records the chosen category and shows the hint panel in place of an article grid.
    /// </summary>
    private void RenderItems(int? categoryId)
    {
        _selectedCategoryId = categoryId;
        RenderArticleHint(L("Artikli se zdaj odprejo v novi formi po kliku na skupino."));
    }

    /// <summary>
    /// Replaces the contents of the article area with a single informational card that shows the
    /// given text.
    /// </summary>
    private void RenderArticleHint(string text)
    {
        ArtikliPanel.Clear();
        ArtikliPanel.Add(new Border
        {
            WidthRequest = 520,
            HeightRequest = 160,
            Margin = 12,
            BackgroundColor = Color.FromArgb("#E0F2FE"),
            Stroke = Color.FromArgb("#38BDF8"),
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 14 },
            Padding = 18,
            Content = new VerticalStackLayout
            {
                Spacing = 8,
                Children =
                {
                    new Label
                    {
                        Text = L("Izbira artiklov"),
                        FontSize = 24,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.FromArgb("#075985")
                    },
                    new Label
                    {
                        Text = text,
                        FontSize = 16,
                        TextColor = Color.FromArgb("#0F172A"),
                        LineBreakMode = LineBreakMode.WordWrap
                    }
                }
            }
        });
    }

    /// <summary>
    /// Filters articles to a category and its direct children. A null categoryId skips the filter
    /// and returns every active article.
    /// </summary>
    private List<ArtikelCache> ArticlesForCategory(int? categoryId)
    {
        var categoryIds = CategoryFilterIds(categoryId);
        return _allItems
            .Where(a => !categoryId.HasValue || (a.SkupinaProdajnaID.HasValue && categoryIds.Contains(a.SkupinaProdajnaID.Value)))
            .OrderBy(a => a.Naziv)
            .ToList();
    }

    /// <summary>
    /// Direct children of parentid sorted only by Naziv, unlike SubgroupsForCategory, which sorts
    /// by VrstniRed first.
    /// </summary>
    private List<SkupinaArtiklovProdajnaCache> SkupineForCategory(int? parentid)
    {
        return _allCategories
            .Where(a => a.ParentID == parentid)
            .OrderBy(a => a.Naziv)
            .ToList();
    }

    /// <summary>
    /// Builds the item list for one category plus its direct subgroups, one level deep only, and
    /// opens the picker modally. Prices are resolved up front, one awaited lookup per article, so
    /// the picker can read them synchronously through the lookup delegate.
    /// </summary>
    private async Task OpenArticlesForCategoryAsync(int categoryId, string title)
    {
        _selectedCategoryId = categoryId;
        var subgroups = SubgroupsForCategory(categoryId);
        var visibleCategoryIds = new HashSet<int> { categoryId };
        foreach (var subgroup in subgroups)
        {
            visibleCategoryIds.Add(subgroup.SkupinaProdajnaID);
        }

        var items = _allItems
            .Where(a => a.SkupinaProdajnaID.HasValue && visibleCategoryIds.Contains(a.SkupinaProdajnaID.Value))
            .OrderBy(a => a.Naziv)
            .ToList();

        var prices = new Dictionary<int, decimal>();
        foreach (var item in items)
        {
            // Each call reads the current price group and customer settings again. A long category
            // therefore makes several database round trips per article before the modal appears.
            prices[item.ArtikelID] = await GetCenaZaArtikelAsync(item);
        }

        // The picker gets AddToCartAsync and CartQuantityForArticle as callbacks, so picks go
        // straight into this page's _cart. An article with no resolved price shows as 0.
        var page = new ArticleSelectionPage(
            title,
            categoryId,
            subgroups,
            items,
            AddToCartAsync,
            CartQuantityForArticle,
            artikelId => prices.TryGetValue(artikelId, out var cena) ? cena : 0m);
        await Navigation.PushModalAsync(page);
    }

    private void RenderMainCategories()
    {
        RenderSubCategories(null);
    }

    /// <summary>
    /// Rebuilds the category bar with the children of parentId. Null gives the top-level
    /// categories.
    /// </summary>
    private void RenderSubCategories(int? parentId)
    {
        _podKategorijePanel.Clear();
        foreach (var skupina in _allCategories.Where(x => x.ParentID == parentId).OrderBy(x => x.VrstniRed).ThenBy(x => x.Naziv))
        {
            var button = CategoryButton(skupina.Naziv, 112);
            // The lambda captures the loop variable skupina. Each iteration of a C# foreach has
            // its own variable, so each button opens its own category.
            button.Clicked += async (_, _) => await OpenArticlesForCategoryAsync(skupina.SkupinaProdajnaID, skupina.Naziv);
            _podKategorijePanel.Add(button);
        }
    }

    private List<SkupinaArtiklovProdajnaCache> SubgroupsForCategory(int parentId)
    {
        return _allCategories
            .Where(x => x.ParentID == parentId)
            .OrderBy(x => x.VrstniRed)
            .ThenBy(x => x.Naziv)
            .ToList();
    }

    /// <summary>
    /// Returns the category plus the IDs of its direct children. For a null category it returns an
    /// empty set, which ArticlesForCategory never consults in that case.
    /// </summary>
    private HashSet<int> CategoryFilterIds(int? categoryId)
    {
        if (!categoryId.HasValue)
        {
            return new HashSet<int>();
        }

        var ids = new HashSet<int> { categoryId.Value };
        foreach (var sub in _allCategories.Where(x => x.ParentID == categoryId.Value))
        {
            ids.Add(sub.SkupinaProdajnaID);
        }

        return ids;
    }

    private Button CategoryButton(string text, double width)
    {
        return new Button
        {
            Text = text,
            WidthRequest = width,
            HeightRequest = 46,
            BackgroundColor = Color.FromArgb("#F59E0B"),
            TextColor = Colors.White,
            FontSize = 13,
            FontAttributes = FontAttributes.Bold,
            LineBreakMode = LineBreakMode.WordWrap,
            Padding = new Thickness(10, 6)
        };
    }

    /// <summary>
    /// Adds one unit of an article. It merges into the first line with the same ArtikelID and a
    /// blank Opomba; lines that carry a note are never merged, so an annotated line stays a
    /// separate line.
    /// </summary>
    private async Task AddToCartAsync(ArtikelCache artikel)
    {
        var item = _cart.FirstOrDefault(x => x.ArtikelID == artikel.ArtikelID && string.IsNullOrWhiteSpace(x.Opomba));
        // The price and happy-hour discount are resolved on every add, so an existing line picks
        // up the current price.
        var cena = await GetCenaZaArtikelAsync(artikel);
        var popust = await GetHappyHourPopustAsync(artikel);

        if (item == null)
        {
            item = new NarociloPostavkaLokalno
            {
                ArtikelID = artikel.ArtikelID,
                ArtikelNaziv = artikel.Naziv,
                Kolicina = 0,
                Cena = cena,
                Popust = popust ?? 0,
                StopnjaDDV = artikel.StopnjaDDV,
                ProizvodnoMestoID = artikel.ProizvodnoMestoID
            };
            _cart.Add(item);
        }
        else
        {
            item.Cena = cena;
            // An existing line's discount is only ever raised. For example, a line at 10 with a
            // current happy hour of 5 keeps 10, and a line at 0 with 15 becomes 15.
            if (popust.HasValue && item.Popust < popust.Value)
            {
                item.Popust = popust.Value;
            }
        }

        // New lines start at Kolicina 0, so after this line a fresh line holds 1. The line is then
        // moved to the top of the cart.
        item.Kolicina += 1;
        _cart.Remove(item);
        _cart.Insert(0, item);
        RenderCart();
    }

    /// <summary>
    /// Asks the local database for a price under the current price group and customer. A result of
    /// 0 or less falls back to the article's ProdajnaCena.
    /// </summary>
    private async Task<decimal> GetCenaZaArtikelAsync(ArtikelCache artikel)
    {
        var cenovnaSkupinaId = TryParseNullable(await _localDb.GetNastavitevAsync("CurrentCenovnaSkupinaID"));
        var strankaId = TryParseNullable(await _localDb.GetNastavitevAsync("CurrentStrankaID"));
        var cena = await _localDb.GetCenaAsync(artikel.ArtikelID, cenovnaSkupinaId, strankaId);
        return cena > 0 ? cena : artikel.ProdajnaCena;
    }

    /// <summary>
    /// Returns a discount percent in the range 0 to 100, or null when no happy hour is active, this
    /// register or article is not included, the price is not positive, or any exception occurs.
    /// </summary>
    private async Task<decimal?> GetHappyHourPopustAsync(ArtikelCache artikel)
    {
        try
        {
            var happyHour = await _localDb.GetTrenutniHappyHourAsync();
            if (happyHour == null)
            {
                return null;
            }

            // A happy hour not set for all registers applies only if this page's _blagajnaId
            // appears in its register list.
            if (!happyHour.ZaVseBlagajne)
            {
                var blagajne = await _localDb.GetHappyHourBlagajneAsync(happyHour.HappyHourID);
                if (!blagajne.Any(x => x.BlagajnaID == _blagajnaId))
                {
                    return null;
                }
            }

            if (!happyHour.ZaVseArtikle)
            {
                var artikli = await _localDb.GetHappyHourArtikliAsync(happyHour.HappyHourID);
                if (!artikli.Any(x => x.ArtikelID == artikel.ArtikelID))
                {
                    return null;
                }
            }

            // A null TipPopusta counts as "Procent". Any other type treats VrednostPopusta as a
            // fixed amount and turns it into a percent of the current price.
            if ((happyHour.TipPopusta ?? "Procent").Equals("Procent", StringComparison.OrdinalIgnoreCase))
            {
                return Math.Clamp(happyHour.VrednostPopusta, 0, 100);
            }

            var cena = await GetCenaZaArtikelAsync(artikel);
            if (cena <= 0)
            {
                return null;
            }

            // Example: an amount of 2 on a price of 8 gives 2 / 8 * 100 = 25. An amount above the
            // price is clamped to 100.
            var procent = happyHour.VrednostPopusta / cena * 100m;
            return Math.Clamp(procent, 0, 100);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Clears and rebuilds one row per cart line, then the totals. Each row's button handlers
    /// capture their own line object and call RenderCart again after changing it.
    /// </summary>
    private void RenderCart()
    {
        CartItemsPanel.Clear();

        // Iterates a copy so that handlers removing lines never modify the list while it is being
        // enumerated.
        foreach (var item in _cart.ToList())
        {
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(150)),
                    new ColumnDefinition(new GridLength(30)),
                    new ColumnDefinition(new GridLength(30)),
                    new ColumnDefinition(new GridLength(30)),
                    new ColumnDefinition(new GridLength(30))
                },
                ColumnSpacing = 3,
                RowSpacing = 3,
                MinimumHeightRequest = 58,
                HorizontalOptions = LayoutOptions.Fill
            };

            var texts = new VerticalStackLayout
            {
                Spacing = 2,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Fill
            };
            texts.Add(new Label
            {
                Text = item.ArtikelNaziv,
                TextColor = Color.FromArgb("#0F172A"),
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                LineBreakMode = LineBreakMode.WordWrap,
                MaxLines = 2,
                HorizontalOptions = LayoutOptions.Fill
            });
            // The note label is added only when the line has a note.
            if (!string.IsNullOrWhiteSpace(item.Opomba))
            {
                texts.Add(new Label
                {
                    Text = item.Opomba,
                    TextColor = Color.FromArgb("#B45309"),
                    FontSize = 11,
                    LineBreakMode = LineBreakMode.WordWrap,
                    MaxLines = 2,
                    HorizontalOptions = LayoutOptions.Fill
                });
            }
            texts.Add(new Label
            {
                Text = $"{item.Kolicina:0.##} x {item.Cena:F2} = {item.Skupaj:F2} EUR",
                TextColor = Color.FromArgb("#475569"),
                FontSize = 11,
                LineBreakMode = LineBreakMode.NoWrap,
                HorizontalOptions = LayoutOptions.Fill
            });
            grid.Add(texts, 0, 0);

            var minus = CartSmallButton("-");
            minus.Clicked += (_, _) =>
            {
                // Reaching zero or less removes the line, so the cart never keeps empty lines.
                item.Kolicina -= 1;
                if (item.Kolicina <= 0)
                {
                    _cart.Remove(item);
                }
                RenderCart();
            };
            grid.Add(minus, 1, 0);

            var plus = CartSmallButton("+");
            plus.Clicked += (_, _) =>
            {
                // Plus also moves the line to the top, the same way AddToCartAsync does.
                item.Kolicina += 1;
                _cart.Remove(item);
                _cart.Insert(0, item);
                RenderCart();
            };
            grid.Add(plus, 2, 0);

            var note = CartSmallButton("...");
            note.Clicked += async (_, _) =>
            {
                // A null result (cancel) leaves the note unchanged, and an empty string clears it.
                // Once a line has a note, AddToCartAsync stops merging new units into that line.
                var unosenaOpomba = await IzberiOpomboAsync(item.ArtikelNaziv, item.Opomba);
                if (unosenaOpomba == null)
                {
                    return;
                }

                item.Opomba = unosenaOpomba;
                RenderCart();
            };
            grid.Add(note, 3, 0);

            var remove = CartSmallButton("X");
            remove.Clicked += (_, _) =>
            {
                _cart.Remove(item);
                RenderCart();
            };
            grid.Add(remove, 4, 0);

            CartItemsPanel.Add(new Border
            {
                BackgroundColor = Color.FromArgb("#F8FAFC"),
                Stroke = Color.FromArgb("#CBD5E1"),
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 6 },
                Padding = new Thickness(6, 6),
                Margin = new Thickness(0, 0, 0, 2),
                HorizontalOptions = LayoutOptions.Fill,
                Content = grid
            });
        }

        // The base amount is the total minus VAT. Skupaj and DDV are read per line and summed.
        var total = _cart.Sum(x => x.Skupaj);
        var vat = _cart.Sum(x => x.DDV);
        OsnovaText.Text = $"{total - vat:F2} ";
        DdvText.Text = $"{vat:F2} ";
        TotalText.Text = $"{total:F2} ";
    }

    /// <summary>
    /// Sums quantities over every line of the article, including lines that carry notes, so the
    /// picker shows the article's total in the cart.
    /// </summary>
    private decimal CartQuantityForArticle(int artikelId)
    {
        return _cart
            .Where(x => x.ArtikelID == artikelId)
            .Sum(x => x.Kolicina);
    }

    private static Button CartSmallButton(string text)
    {
        return new Button
        {
            Text = text,
            WidthRequest = 30,
            HeightRequest = 30,
            MinimumWidthRequest = 30,
            MinimumHeightRequest = 30,
            Padding = 0,
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            BackgroundColor = Color.FromArgb("#E2E8F0"),
            TextColor = Color.FromArgb("#0F172A"),
            BorderColor = Color.FromArgb("#CBD5E1"),
            BorderWidth = 1,
            CornerRadius = 8
        };
    }

    /// <summary>
    /// Shows at most 80 articles whose Naziv contains the trimmed text, ignoring case. An empty box
    /// matches every article, so the first 80 by name appear.
    /// </summary>
    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        ArtikliPanel.Clear();
        var text = e.NewTextValue?.Trim() ?? "";
        var items = _allItems
            .Where(a => a.Naziv.Contains(text, StringComparison.OrdinalIgnoreCase))
            .Take(80);

        foreach (var artikel in items)
        {
            // The button shows ProdajnaCena, but a tap goes through AddToCartAsync, which may use
            // a group or customer price.
            var btn = new Button
            {
                Text = $"{artikel.Naziv}\n{artikel.ProdajnaCena:F2} €",
                WidthRequest = ArticleButtonWidth(),
                HeightRequest = ArticleButtonHeight(),
                Margin = 5,
                BackgroundColor = Color.FromArgb("#FFFFFF"),
                TextColor = Color.FromArgb("#0F172A"),
                FontSize = ArticleFontSize(),
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.WordWrap,
                Padding = new Thickness(8)
            };
            btn.Clicked += async (_, _) => await AddToCartAsync(artikel);
            ArtikliPanel.Add(btn);
        }
    }

    private void KategorijeLevo_Click(object sender, EventArgs e) { }
    private void KategorijeDesno_Click(object sender, EventArgs e) { }
    private void ArtikliGor_Click(object sender, EventArgs e) { }
    private void ArtikliDol_Click(object sender, EventArgs e) { }
    private void PrenesiMizo_Click(object sender, EventArgs e) { }

    /// <summary>
    /// Empties only the in-memory cart. Nothing is saved until an order or payment button is
    /// pressed.
    /// </summary>
    private void ClearCart_Click(object sender, EventArgs e)
    {
        _cart.Clear();
        RenderCart();
    }

    /// <summary>
    /// Cancel keeps the current order note. The new note is stored on the order only at the next
    /// save.
    /// </summary>
    private async void DodajOpombo_Click(object sender, EventArgs e)
    {
        var unosenaOpomba = await IzberiOpomboAsync(L("Opomba za naročilo"), _narociloOpomba);
        if (unosenaOpomba == null)
        {
            return;
        }

        _narociloOpomba = unosenaOpomba;
    }

    private async void IzberiStranko_Click(object sender, EventArgs e)
    {
        await Navigation.PushAsync(Handler!.MauiContext!.Services.GetRequiredService<IzberiStrankoPage>());
    }

    /// <summary>
    /// Offers up to 20 distinct saved notes, compared without case, with a manual-entry choice
    /// first. It returns null for cancel, "" for clear, or the chosen or typed text.
    /// </summary>
    private async Task<string?> IzberiOpomboAsync(string naslov, string? trenutna)
    {
        var saved = (await _localDb.GetOpombeAsync(null))
            .Where(o => !string.IsNullOrWhiteSpace(o.Naziv))
            .Select(o => o.Naziv.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Take(20)
            .ToArray();

        if (saved.Length > 0)
        {
            var preklici = L("Prekliči");
            var pocisti = L("Počisti");
            var rocniVnos = L("Ročni vnos");
            // The cancel and clear texts are passed as the sheet's cancel and destructive buttons,
            // and the sheet's result is compared against them as strings.
            var izbrana = await DisplayActionSheet(naslov, preklici, pocisti, saved.Prepend(rocniVnos).ToArray());
            if (izbrana == preklici) return null;
            if (izbrana == pocisti) return "";
            if (izbrana == rocniVnos) return await DisplayPromptAsync(L("Opomba"), naslov, "OK", "Cancel", initialValue: trenutna ?? "");
            // A blank or null result from the sheet falls through to the free-text prompt below.
            if (!string.IsNullOrWhiteSpace(izbrana)) return izbrana;
        }

        // Also reached when no saved notes exist. A cancelled prompt returns null, so callers keep
        // the old value.
        return await DisplayPromptAsync(L("Opomba"), naslov, "OK", "Cancel", initialValue: trenutna ?? "");
    }

    /// <summary>
    /// Saves the cart as "Poslano", prints the differences, saves again with the print flag, syncs,
    /// reports, and returns to table selection.
    /// </summary>
    private async void Order_Click(object sender, EventArgs e)
    {
        if (_posiljam) return;
        _posiljam = true;
        try
        {
            if (_cart.Count == 0)
            {
                await DisplayAlert("POS", L("Košarica je prazna."), "OK");
                return;
            }

            var (narocilo, localId) = await SaveCurrentOrderAsync("Poslano");
            var printResult = await PrintOrderChangesAsync(narocilo, localId);
            narocilo.Status = "Poslano";
            if (printResult.Success)
            {
                narocilo.JeNatisnjeno = true;
            }
            // This second save only updates the order header. The lines were already written by
            // SaveCurrentOrderAsync.
            await _localDb.SaveNarociloAsync(narocilo);
            var syncResult = await _syncService.SyncNarocilaAsync();
            var message = syncResult.Success
                ? L("Naročilo je shranjeno, natisnjeno in poslano na strežnik.")
                : $"{L("Naročilo je shranjeno, sync napaka")}: {(syncResult.ErrorMessage ?? syncResult.Message)}";
            // A print failure replaces the sync message, so the user sees only the print error
            // even if the sync also failed.
            if (!printResult.Success)
            {
                message = $"{L("Naročilo je shranjeno, tisk ni uspel")}: {printResult.Message}";
            }
            await DisplayAlert("POS", message, "OK");
            await ReturnToTableSelectionAsync();
        }
        finally
        {
            _posiljam = false;
        }
    }

    /// <summary>
    /// Loads the current order, or creates one, and copies the context into it. It then saves the
    /// header and lines, marks the table, and stores the new ID as CurrentNarociloID.
    /// </summary>
    private async Task<(NarociloLokalno narocilo, int localId)> SaveCurrentOrderAsync(string status)
    {
        var narocilo = _narociloLocalId.HasValue
            ? await _localDb.GetNarociloAsync(_narociloLocalId.Value)
            : null;

        // A new order is "Lokal" when a table is set and "Prevzem" otherwise. Its number is "A-"
        // followed by the local time stamp to the second.
        narocilo ??= new NarociloLokalno
        {
            Status = "Novo",
            TipNarocila = _mizaId.HasValue ? "Lokal" : "Prevzem",
            StevilkaNarocila = $"A-{DateTime.Now:yyyyMMdd-HHmmss}"
        };

        narocilo.RacunID = _racunId;
        narocilo.PoslovalnicaID = _poslovalnicaId;
        narocilo.BlagajnaID = _blagajnaId;
        narocilo.DelavecID = _delavecId;
        narocilo.DelavecIme = _delavecIme;
        narocilo.MizaID = _mizaId;
        narocilo.MizaOznaka = _mizaOznaka;
        // The printed flag is set before the status changes, so JeNarociloOddano checks the
        // order's previous status. Any change to the cart forces a reprint; an unchanged, already
        // submitted order counts as printed.
        if (HasOrderChanges())
        {
            narocilo.JeNatisnjeno = false;
        }
        else if (!narocilo.JeNatisnjeno && JeNarociloOddano(narocilo.Status))
        {
            narocilo.JeNatisnjeno = true;
        }
        // Only a "Novo" request can be overridden. Example: Payment_Click saves an unchanged order
        // that is already "Poslano" and printed, and the status stays "Poslano" and does not drop
        // back to "Novo".
        narocilo.Status = status == "Novo" && narocilo.JeNatisnjeno && JeNarociloOddano(narocilo.Status)
            ? narocilo.Status
            : status;
        narocilo.Opomba = _narociloOpomba ?? "";
        narocilo.ZnesekSkupaj = _cart.Sum(x => x.Skupaj);
        narocilo.JePlacano = false;
        narocilo.JeSinhronizirano = false;
        narocilo.DatumSpremembe = DateTime.Now;
        // The creation time is set only on first save. A default DateTime means the order has
        // never been saved.
        if (narocilo.DatumKreiranja == default)
        {
            narocilo.DatumKreiranja = DateTime.Now;
        }

        var localId = await _localDb.SaveNarociloAsync(narocilo);

        // ZaporednaSt is 1-based in cart order. Lines without a status get "Novo", and existing
        // statuses are kept.
        for (var i = 0; i < _cart.Count; i++)
        {
            _cart[i].ZaporednaSt = i + 1;
            _cart[i].Status = string.IsNullOrWhiteSpace(_cart[i].Status) ? "Novo" : _cart[i].Status;
        }

        await _localDb.SaveNarociloPostavkeAsync(localId, _cart);

        if (_mizaId.HasValue)
        {
            await _localDb.UpdateMizaStatusAsync(_mizaId.Value, "Zasedeno");
        }

        await _localDb.SaveNastavitevAsync("CurrentNarociloID", localId.ToString(), "Trenutno naročilo");
        _narociloLocalId = localId;
        return (narocilo, localId);
    }

    /// <summary>
    /// For an edited order, pairs current lines with snapshot lines and prints only the
    /// differences. For a new order, with an empty snapshot, it prints the whole cart.
    /// </summary>
    private async Task<PrintResult> PrintOrderChangesAsync(NarociloLokalno narocilo, int localId)
    {
        var result = new PrintResult();
        if (_originalCart.Any())
        {
            var nove = new List<NarociloPostavkaLokalno>();
            var spremenjene = new List<(NarociloPostavkaLokalno Nova, decimal Prejsnja)>();
            var odstranjene = new List<NarociloPostavkaLokalno>();

            var nepovezane = _originalCart.ToList();
            foreach (var nova in _cart)
            {
                // Lines are matched on ArtikelID and trimmed Opomba. Each snapshot line is taken
                // from nepovezane when matched, so two identical lines pair one-to-one and not
                // both with the same original.
                var original = nepovezane.FirstOrDefault(o => o.ArtikelID == nova.ArtikelID && (o.Opomba?.Trim() ?? "") == (nova.Opomba?.Trim() ?? ""));
                nepovezane.Remove(original!);
                if (original == null)
                {
                    nove.Add(nova);
                }
                else if (original.Kolicina != nova.Kolicina)
                {
                    // Only quantity differences count here. A line whose price or discount changed
                    // but not its quantity is treated as unchanged.
                    spremenjene.Add((nova, original.Kolicina));
                }
            }

            // Snapshot lines still unmatched after the pass were removed from the cart, and they
            // get a cancellation print.
            foreach (var original in _originalCart)
            {
                if (nepovezane.Contains(original))
                {
                    odstranjene.Add(original);
                }
            }

            if (nove.Any())
            {
                // The new lines are printed under a minimal order header that carries only the
                // local ID, table, worker and note.
                var narociloTisk = new NarociloLokalno
                {
                    LocalID = localId,
                    MizaOznaka = _mizaOznaka,
                    DelavecIme = _delavecIme,
                    Opomba = _narociloOpomba
                };
                result.Merge(await _printService.PrintNarociloAsync(narociloTisk, nove));
            }

            foreach (var x in spremenjene)
            {
                var spremenjena = x.Nova;
                // Example: a previous quantity of 2 and a current one of 3 give a difference of 1
                // with the increase flag true. Going from 3 to 1 gives 2 with the flag false.
                var razlika = Math.Abs(spremenjena.Kolicina - x.Prejsnja);
                result.Merge(await _printService.PrintSpremembaKolicineAsync(
                    _mizaOznaka ?? "-",
                    _delavecIme,
                    spremenjena.ArtikelNaziv,
                    razlika,
                    spremenjena.Kolicina > x.Prejsnja,
                    spremenjena.ArtikelID,
                    spremenjena.ProizvodnoMestoID ?? 0));
            }

            foreach (var odstranjena in odstranjene)
            {
                result.Merge(await _printService.PrintStornoArtikelAsync(
                    _mizaOznaka ?? "-",
                    _delavecIme,
                    odstranjena.ArtikelNaziv,
                    odstranjena.Kolicina,
                    odstranjena.ArtikelID,
                    odstranjena.ProizvodnoMestoID ?? 0));
            }

            // If nothing differs in articles, notes or quantities, the whole order is printed
            // again.
            if (!nove.Any() && !spremenjene.Any() && !odstranjene.Any())
            {
                result.Merge(await _printService.PrintNarociloAsync(narocilo, _cart));
            }

            return result;
        }

        result.Merge(await _printService.PrintNarociloAsync(narocilo, _cart));
        return result;
    }

    /// <summary>
    /// Compares sorted signatures of the current and snapshot lines, so order does not matter. With
    /// an empty snapshot (a new order) it returns false.
    /// </summary>
    private bool HasOrderChanges()
    {
        if (!_originalCart.Any())
        {
            return false;
        }

        var trenutnaPodpisi = _cart.Select(OrderItemSignature).OrderBy(x => x).ToList();
        var originalnaPodpisi = _originalCart.Select(OrderItemSignature).OrderBy(x => x).ToList();
        return trenutnaPodpisi.Count != originalnaPodpisi.Count ||
               !trenutnaPodpisi.SequenceEqual(originalnaPodpisi);
    }

    /// <summary>
    /// Joins the fields that define a line. Invariant culture and "0.####" keep the text stable, so
    /// 2 and 2.00 both give "2", for example "15|3||False|2|4.5|0".
    /// </summary>
    private static string OrderItemSignature(NarociloPostavkaLokalno p)
    {
        return string.Join("|",
            p.ArtikelID,
            p.ProizvodnoMestoID ?? 0,
            p.Opomba?.Trim() ?? "",
            p.JePredjed,
            p.Kolicina.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture),
            p.Cena.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture),
            p.Popust.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// True for the five statuses after submission, ignoring case. Null and "Novo" give false.
    /// </summary>
    private static bool JeNarociloOddano(string? status)
    {
        return string.Equals(status, "Poslano", StringComparison.OrdinalIgnoreCase)
               || string.Equals(status, "V Pripravi", StringComparison.OrdinalIgnoreCase)
               || string.Equals(status, "Pripravljeno", StringComparison.OrdinalIgnoreCase)
               || string.Equals(status, "Postrezeno", StringComparison.OrdinalIgnoreCase)
               || string.Equals(status, "Placano", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Copies each field listed below into a new object, so the snapshot keeps its values when the
    /// cart lines are edited.
    /// </summary>
    private static NarociloPostavkaLokalno ClonePostavka(NarociloPostavkaLokalno p)
    {
        return new NarociloPostavkaLokalno
        {
            LocalID = p.LocalID,
            NarociloLocalID = p.NarociloLocalID,
            ArtikelID = p.ArtikelID,
            ArtikelNaziv = p.ArtikelNaziv,
            Kolicina = p.Kolicina,
            Cena = p.Cena,
            Popust = p.Popust,
            StopnjaDDV = p.StopnjaDDV,
            Status = p.Status,
            Opomba = p.Opomba,
            JePredjed = p.JePredjed,
            ProizvodnoMestoID = p.ProizvodnoMestoID,
            ZaporednaSt = p.ZaporednaSt
        };
    }

    /// <summary>
    /// Saves the cart with "Novo", which SaveCurrentOrderAsync keeps as an existing submitted
    /// status, then opens the payment page. Nothing is printed here.
    /// </summary>
    private async void Payment_Click(object sender, EventArgs e)
    {
        if (_cart.Count == 0)
        {
            await DisplayAlert("POS", L("Košarica je prazna."), "OK");
            return;
        }

        await SaveCurrentOrderAsync("Novo");
        await Navigation.PushAsync(Handler!.MauiContext!.Services.GetRequiredService<PlaciloPage>());
    }

    /// <summary>
    /// Example: "12" gives 12, while "0", "-3", "x" and null all give null, so 0 or less is never
    /// treated as an ID.
    /// </summary>
    private static int? TryParseNullable(string? value)
    {
        return int.TryParse(value, out var result) && result > 0 ? result : null;
    }

    /// <summary>
    /// Picks 1 to 4 columns from the page width minus 24, or 360 before layout. Example: a width of
    /// 800 gives 776 and 4 columns, (776 - 28 - 40) / 4 = 177. The result is clamped to 120 to 190.
    /// </summary>
    private double ArticleButtonWidth()
    {
        var container = Width > 0 ? Width - 24 : 360;
        var cols = container >= 760 ? 4 : container >= 520 ? 3 : container >= 330 ? 2 : 1;
        return Math.Clamp(Math.Floor((container - 28 - (cols * 10)) / cols), 120, 190);
    }

    private double ArticleButtonHeight()
    {
        // Compact size below 760, larger size at 760 and above, and also before layout while Width
        // is still 0 or less.
        return Width > 0 && Width < 760 ? 82 : 96;
    }

    private double ArticleFontSize()
    {
        return Width > 0 && Width < 760 ? 12 : 14;
    }

    /// <summary>
    /// A lookup that returns the key itself counts as missing and is sent to FallbackText.
    /// </summary>
    private static string L(string key)
    {
        var value = LocalizationService.GetString(key);
        return value == key ? FallbackText(key) : value;
    }

    private static string FallbackText(string key)
    {
        // Uses only the language part of the code, so "mk-MK" and "mk_MK" both give "mk". With no
        // current language it assumes "sl".
        var lang = (LocalizationService.CurrentLanguage ?? "sl").Split('-', '_')[0].ToLowerInvariant();
        // Only four keys have built-in texts, for "mk" and "sq" only. Any other key or language
        // returns the key unchanged.
        return key switch
        {
            "Miza" => lang switch
            {
                "mk" => "Маса",
                "sq" => "Tavolina",
                _ => "Miza"
            },
            "Opomba za naročilo" => lang switch
            {
                "mk" => "Забелешка за нарачка",
                "sq" => "Shënim për porosi",
                _ => "Opomba za naročilo"
            },
            "Počisti" => lang switch
            {
                "mk" => "Исчисти",
                "sq" => "Pastro",
                _ => "Počisti"
            },
            "Naročilo je shranjeno, sync napaka" => lang switch
            {
                "mk" => "Нарачката е зачувана, sync грешка",
                "sq" => "Porosia u ruajt, gabim sync",
                _ => "Naročilo je shranjeno, sync napaka"
            },
            _ => key
        };
    }
}
