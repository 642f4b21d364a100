/*
 * Shows a modal picker for adding articles to a cart from one parent category and its sales
 * subgroups, with a subgroup list on the left and a two-column article grid on the right. The
 * constructor sorts the supplied data once, builds a four-row layout and draws both panels.
 * Clicking a subgroup or typing in the search box redraws the article grid; both paths read the
 * shared `_selectedSubgroupId` and the current search text. Tapping an article awaits the supplied
 * callback and then redraws, so cart quantity badges refresh while the page stays open until the
 * close button pops it.
 */
using LorlaNex.Models.LocalCache;
using Shapes = Microsoft.Maui.Controls.Shapes;

namespace BrileNix.Pages;

public sealed class ArticleSelectionPage : PosContentPage
{
    private readonly int _parentCategoryId;
    private readonly List<ArtikelCache> _items;
    private readonly List<SkupinaArtiklovProdajnaCache> _subgroups;
    private readonly Func<ArtikelCache, Task> _onArticleSelected;
    /// <summary>
    /// Keyed by `ArtikelID`; it is called for every shown article on each redraw and again after an
    /// article is added, to build the status message.
    /// </summary>
    private readonly Func<int, decimal> _cartQuantityProvider;
    /// <summary>
    /// A result of zero or less is replaced by the cached `ProdajnaCena` in `RenderArticles`.
    /// </summary>
    private readonly Func<int, decimal> _priceProvider;
    private readonly Grid _articlesPanel;
    private readonly VerticalStackLayout _subgroupsPanel;
    private readonly Entry _searchEntry;
    private readonly Label _statusText;
    /// <summary>
    /// Null selects the "Vse" entry, which shows the parent category plus all subgroups; any other
    /// value limits the grid to that one subgroup.
    /// </summary>
    private int? _selectedSubgroupId;

    public ArticleSelectionPage(
        string title,
        int parentCategoryId,
        IEnumerable<SkupinaArtiklovProdajnaCache> subgroups,
        IEnumerable<ArtikelCache> items,
        Func<ArtikelCache, Task> onArticleSelected,
        Func<int, decimal> cartQuantityProvider,
        Func<int, decimal> priceProvider)
    {
        // Only the two columns are fixed here; `RenderArticles` adds one Auto row per pair of
        // articles on every redraw.
        _articlesPanel = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 10,
            RowSpacing = 10
        };
        _subgroupsPanel = new VerticalStackLayout { Spacing = 8 };
        _searchEntry = new Entry { Placeholder = "Išči artikel...", Keyboard = Keyboard.Text };
        _statusText = new Label { TextColor = Color.FromArgb("#0F766E"), FontAttributes = FontAttributes.Bold };
        _parentCategoryId = parentCategoryId;
        // Sorted once by `VrstniRed`, then by name, so the subgroup buttons keep that order on
        // every redraw.
        _subgroups = subgroups.OrderBy(x => x.VrstniRed).ThenBy(x => x.Naziv).ToList();
        _items = items.OrderBy(x => x.Naziv).ToList();
        _onArticleSelected = onArticleSelected;
        _cartQuantityProvider = cartQuantityProvider;
        _priceProvider = priceProvider;
        Title = title;
        BackgroundColor = Color.FromArgb("#ECFEFF");
        NavigationPage.SetHasNavigationBar(this, false);
        // Every text change rebuilds the article grid with the new text, while the selected
        // subgroup stays as it is.
        _searchEntry.TextChanged += (_, e) => RenderArticles(e.NewTextValue);

        // The rows hold the header, the search box, the panels (which take the remaining height)
        // and the footer. Each child sets its own row, and the header stays in the default row 0.
        var content = new Grid
        {
            Padding = new Thickness(12),
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            },
            RowSpacing = 12
        };
        content.Children.Add(BuildHeader(title));
        content.Children.Add(BuildSearch());
        content.Children.Add(BuildContent());
        content.Children.Add(BuildFooter());
Content = content;

// The first render runs only after every field is assigned. At this point `_selectedSubgroupId` is
// null, so "Vse" starts highlighted and all of the category's articles are listed.
RenderSubgroups();
RenderArticles(null);
}

    private View BuildHeader(string title)
{
var grid = new Grid
{
ColumnDefinitions =
{
new ColumnDefinition(GridLength.Auto),
new ColumnDefinition(GridLength.Star),
new ColumnDefinition(GridLength.Auto)
},
ColumnSpacing = 2
};

grid.Add(new Image
{
    Source = "lorlanex_logo.png",
    WidthRequest = 48,
    HeightRequest = 38,
    Aspect = Aspect.AspectFit
}, 0, 0);
grid.Add(new VerticalStackLayout
{
    Spacing = 2,
    Children =
    {
        new Label
        {
            Text = title,
            FontSize = 22,
            FontAttributes = FontAttributes.Bold,
            TextColor = Color.FromArgb("#075985"),
            LineBreakMode = LineBreakMode.WordWrap
        },
        _statusText
    }
}, 1, 0);

var closeButton = new Button
{
    Text = "X",
    BackgroundColor = Color.FromArgb("#EF4444"),
    TextColor = Colors.White,
    WidthRequest = 72,
    HeightRequest = 44,
    FontAttributes = FontAttributes.Bold
};
// `PopModalAsync` assumes the page was pushed modally.
closeButton.Clicked += async (_, _) => await Navigation.PopModalAsync();
grid.Add(closeButton, 2, 0);

return grid;
}

private View BuildSearch()
{
var border = new Border
{
BackgroundColor = Colors.White,
Stroke = Color.FromArgb("#BAE6FD"),
StrokeShape = new Shapes.RoundRectangle { CornerRadius = 12 },
Padding = new Thickness(12, 2),
Content = _searchEntry
};
Grid.SetRow(border, 1);
return border;
}

private View BuildContent()
{
    // The 1:2 star ratio gives the subgroups one third of the width and the articles two thirds.
    var content = new Grid
    {
        ColumnDefinitions =
        {
            new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
            new ColumnDefinition(new GridLength(2, GridUnitType.Star))
        },
        ColumnSpacing = 2
    };
    Grid.SetRow(content, 2);
    content.Add(new Border
    {
        BackgroundColor = Colors.White,
        Stroke = Color.FromArgb("#BAE6FD"),
        StrokeShape = new Shapes.RoundRectangle { CornerRadius = 14 },
        Padding = 2,
        Content = new ScrollView { Content = _subgroupsPanel }
    }, 0, 0);
    content.Add(new Border
    {
        BackgroundColor = Colors.White,
        Stroke = Color.FromArgb("#BAE6FD"),
        StrokeShape = new Shapes.RoundRectangle { CornerRadius = 14 },
        Padding = 2,
        Content = new ScrollView { Content = _articlesPanel }
    }, 1, 0);
    return content;
}

private View BuildFooter()
{
var footer = new Label
{
Text = "Artikel se doda v cart. Forma ostane odprta, dokler ne klikneš Zapri.",
TextColor = Color.FromArgb("#475569"),
FontSize = 12,
LineBreakMode = LineBreakMode.WordWrap
};
Grid.SetRow(footer, 3);
return footer;
}

/// <summary>
/// The whole list is rebuilt so that the highlight follows `_selectedSubgroupId`. "Vse" always
/// comes first and carries a null id.
/// </summary>
private void RenderSubgroups()
{
_subgroupsPanel.Clear();
_subgroupsPanel.Add(SubgroupButton("Vse", null));
foreach (var group in _subgroups)
_subgroupsPanel.Add(SubgroupButton(group.Naziv, group.SkupinaProdajnaID));
}

private Button SubgroupButton(string text, int? subgroupId)
{
// Both values are `int?`, so null equals null, and the "Vse" button is the highlighted one when no
// subgroup is chosen.
var selected = _selectedSubgroupId == subgroupId;
var button = new Button
{
Text = text,
HeightRequest = 56,
HorizontalOptions = LayoutOptions.Fill,
BackgroundColor = selected ? Color.FromArgb("#F59E0B") : Color.FromArgb("#2C5EAD"),
TextColor = Colors.White,
FontAttributes = FontAttributes.Bold,
FontSize = 13,
LineBreakMode = LineBreakMode.WordWrap,
Padding = new Thickness(8, 4)
};
// A click stores the id, redraws the subgroups to move the highlight, and reapplies the current
// search text to the grid.
button.Clicked += (_, _) =>
{
_selectedSubgroupId = subgroupId;
RenderSubgroups();
RenderArticles(_searchEntry.Text);
};
return button;
}

private void RenderArticles(string? filter)
{
_articlesPanel.Clear();
// The row definitions are cleared along with the children, so a shorter result does not leave
// empty rows from the previous render.
_articlesPanel.RowDefinitions.Clear();
var categoryIds = CurrentCategoryIds();
var query = filter?.Trim() ?? string.Empty;
// An article with a null `SkupinaProdajnaID` is never shown. The search is a case-insensitive
// substring match on the trimmed text, and blank text matches everything. `Take(180)` runs after
// sorting, so only the alphabetically first 180 matches appear.
var filtered = _items
.Where(x => x.SkupinaProdajnaID is not null && categoryIds.Contains(x.SkupinaProdajnaID.Value))
.Where(x => string.IsNullOrWhiteSpace(query) || x.Naziv.Contains(query, StringComparison.OrdinalIgnoreCase))
.OrderBy(x => x.Naziv)
.Take(180)
.ToList();

    // The count is the number of shown articles, so it never exceeds 180 even when more articles
    // match.
    _statusText.Text = _selectedSubgroupId is null
        ? $"{filtered.Count} artiklov"
        : $"{filtered.Count} artiklov v podskupini";
    if (filtered.Count == 0)
    {
        var empty = new Label
        {
            Text = "Ni artiklov za izbrano skupino.",
            TextColor = Color.FromArgb("#64748B"),
            FontSize = 15,
            Padding = new Thickness(8, 1)
        };
        _articlesPanel.Add(empty, 0, 0);
        // The empty-state label spans both columns so it uses the full width of the grid.
        Grid.SetColumnSpan(empty, 2);
        return;
    }

    var index = 0;
    foreach (var article in filtered)
    {
        var cartQuantity = _cartQuantityProvider(article.ArtikelID);
        var price = _priceProvider(article.ArtikelID);
        // Example: a provider price of 0 shows the cached `ProdajnaCena`, while 2.50 from the
        // provider is shown as is.
        if (price <= 0) price = article.ProdajnaCena;
        var button = BuildArticleButton(article, price, cartQuantity);
// The card is a `Border`, so a tap recognizer supplies the click. Each loop iteration captures its
// own `article`.
button.GestureRecognizers.Add(new TapGestureRecognizer
{
    Command = new Command(async () =>
    {
        // The callback is awaited first so that the providers already reflect the addition. The
        // redraw overwrites the status with the article count, so the "Dodano" message has to be
        // set after it.
        await _onArticleSelected(article);
        // Refresh quantity badges but keep the form open.
        RenderArticles(_searchEntry.Text);
        _statusText.Text = $"Dodano: {article.Naziv} ({_cartQuantityProvider(article.ArtikelID):0.##} v cartu)";
    })
});

        // A new row is added on every even index. For example, index 5 goes to column 1 (5 % 2)
        // and row 2 (5 / 2).
        if (index % 2 == 0) _articlesPanel.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        _articlesPanel.Add(button, index % 2, index / 2);
        index++;
    }
}

private static Border BuildArticleButton(ArtikelCache article, decimal price, decimal cartQuantity)
{
    // The image is used only when `Slika` is non-null and has at least one byte; otherwise the
    // card shows the name's initials.
    var hasImage = article.Slika is { Length: > 0 };
    var imageContent = new Border
    {
        HeightRequest = 64,
        StrokeThickness = 0,
        StrokeShape = new Shapes.RoundRectangle { CornerRadius = 8 },
        BackgroundColor = Color.FromArgb("#DCFCE7"),
        Content = hasImage
            ? new Image
            {
                Source = ImageSource.FromStream(() => new MemoryStream(article.Slika!)),
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            }
            : new Label
            {
                Text = ArticleInitials(article.Naziv),
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromArgb("#166534"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            }
    };

    // The `0.##` format drops trailing zeros, so 1.5 shows as "1.5" and 2 as "2". Zero or a
    // negative quantity shows "Cart: 0".
    var cartText = cartQuantity > 0 ? $"{cartQuantity:0.##} v cartu" : "Cart: 0";
    var nameLabel = new Label
    {
        Text = article.Naziv,
        FontSize = 10,
        FontAttributes = FontAttributes.Bold,
        TextColor = Colors.White,
        LineBreakMode = LineBreakMode.WordWrap,
        MaxLines = 2,
        HorizontalTextAlignment = TextAlignment.Center,
        VerticalTextAlignment = TextAlignment.Center
    };
    // Inside the card grid the image stays in the default row 0, the name goes in row 1 and the
    // footer in row 2.
    Grid.SetRow(nameLabel, 1);

    var footer = new Grid
    {
        ColumnDefinitions =
        {
            new ColumnDefinition(GridLength.Star),
            new ColumnDefinition(GridLength.Auto)
        }
    };
    // The price sits in the default column 0 with two fixed decimals, so 3 shows as "3.00 EUR".
    footer.Children.Add(new Label
    {
        Text = $"{price:0.00} EUR",
        FontSize = 10,
        FontAttributes = FontAttributes.Bold,
        TextColor = Color.FromArgb("#FEF3C7"),
        LineBreakMode = LineBreakMode.NoWrap
    });
    var cartLabel = new Label
    {
        Text = cartText,
        FontSize = 9,
        FontAttributes = FontAttributes.Bold,
        TextColor = Colors.White,
        HorizontalTextAlignment = TextAlignment.End
    };
    Grid.SetColumn(cartLabel, 1);
    footer.Children.Add(cartLabel);
    Grid.SetRow(footer, 2);

    // The fixed height of 124 holds the 64-unit image row, with the name and the footer rows
    // sharing the rest.
    return new Border
    {
        HeightRequest = 124,
        Margin = 2,
        Padding = 6,
        BackgroundColor = Color.FromArgb("#467235"),
        Stroke = Color.FromArgb("#659287"),
        StrokeThickness = 3,
        StrokeShape = new Shapes.RoundRectangle { CornerRadius = 12 },
        HorizontalOptions = LayoutOptions.Fill,
        Content = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(new GridLength(64)),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            },
            RowSpacing = 4,
            Children = { imageContent, nameLabel, footer }
        }
    };
}

/// <summary>
/// Takes the upper-cased first letters of the first two words, using invariant culture. For
/// example, "sveži kruh beli" gives "SK", while a null or blank name gives "?".
/// </summary>
private static string ArticleInitials(string name)
{
    var parts = (name ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length == 0) return "?";
    return string.Concat(parts.Take(2).Select(x => char.ToUpperInvariant(x[0])));
}

/// <summary>
/// With no subgroup chosen, the set holds the parent id plus every subgroup id, so articles
/// assigned directly to the parent also appear. Otherwise it holds only the selected id.
/// </summary>
private HashSet<int> CurrentCategoryIds()
{
    if (_selectedSubgroupId is not null)
    {
        return new HashSet<int> { _selectedSubgroupId.Value };
    }

    var ids = new HashSet<int> { _parentCategoryId };
    foreach (var subgroup in _subgroups) ids.Add(subgroup.SkupinaProdajnaID);
    return ids;
}
}
