/*
 * Builds the whole payment page in code: a root grid holds a header card, a scrollable body with
 * three side-by-side panels, and a footer card with cancel and confirm buttons. Each builder
 * creates its controls and stores the ones other code needs in the named fields, so
 * InitializeComponent must run before anything reads those fields. Buttons, the amount entry and
 * the row remove buttons are wired to Clicked and TextChanged handlers of this class. Every card
 * comes from CreateCard, so they all share a one-pixel stroke and 8-unit rounded corners.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using LorlaNex.Models.LocalCache;

namespace BrileNix.Pages;

public partial class PlaciloPage : PosContentPage
{
    // --- Barve ---
    private static readonly Color PageBackground = Color.FromArgb("#F1F5F9");
    /// <summary>
    /// Palette shared by all builders; static readonly, so each colour string is parsed once per
    /// type rather than once per control.
    /// </summary>
    private static readonly Color CardStroke = Color.FromArgb("#D7E3F1");
    private static readonly Color SoftBackground = Color.FromArgb("#F8FAFC");
    private static readonly Color SoftStroke = Color.FromArgb("#E2E8F0");
    private static readonly Color TitleColor = Color.FromArgb("#0F172A");
    private static readonly Color MutedColor = Color.FromArgb("#64748B");
    private static readonly Color PlaceholderColor = Color.FromArgb("#94A3B8");

    // --- Poimenovani elementi ---
    private Grid PlaciloRoot = null!;
    /// <summary>
    /// The null! initialisers only silence nullable warnings; each field holds a real control only
    /// after InitializeComponent has run, and reading one earlier throws a NullReferenceException.
    /// </summary>
    private Label HeadingText = null!;
    private Label StatusText = null!;
    private Grid PlaciloBodyGrid = null!;
    private Border ZnesekPanel = null!;
    private Entry ZnesekText = null!;
    private Label SkupajText = null!;
    private Label PlacanoText = null!;
    private Label PreostanekText = null!;
    private Border NaciniPanel = null!;
    private CollectionView NaciniPlacilList = null!;
    private Button DodajPlaciloBtn = null!;
    private Border DodanaPlacilaPanel = null!;
    private CollectionView PlacilaList = null!;

    /// <summary>
    /// Rows are Auto, Star, Auto: header and footer keep their natural height and the body takes
    /// the rest, scrolling inside its ScrollView, so the footer buttons stay on screen when the
    /// panels are taller than the window.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Plačilo";
        BackgroundColor = PageBackground;

        PlaciloRoot = new Grid
        {
            Padding = new Thickness(12),
            RowSpacing = 12,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };

        PlaciloRoot.Add(BuildHeader(), 0, 0);
        PlaciloRoot.Add(new ScrollView { Content = BuildBody() }, 0, 1);
        PlaciloRoot.Add(BuildFooter(), 0, 2);

        Content = PlaciloRoot;
    }

    #region Layout

    /// <summary>
    /// Header card: logo on the left, title and status in the middle, refresh button on the right.
    /// </summary>
    private View BuildHeader()
    {
        var logo = new Image { WidthRequest = 46, HeightRequest = 46 };
        // If the application has no resource with this key, or the value is not a Style, the `as`
        // cast yields null and the logo keeps its default look.
        if (Application.Current?.Resources.TryGetValue("PosHeaderLogo", out var logoStyle) == true)
            logo.Style = logoStyle as Style;

        // Kept in a field so other code can change the heading later; tail truncation stops a long
        // title from pushing the refresh button off the row.
        HeadingText = new Label
        {
            Text = "Plačilo",
            FontSize = 26,
            FontAttributes = FontAttributes.Bold,
            TextColor = TitleColor,
            LineBreakMode = LineBreakMode.TailTruncation
        };

        // Status line under the heading, kept in a field so other code can replace the initial
        // text.
        StatusText = new Label
        {
            Text = "Pripravljeno",
            FontSize = 13,
            TextColor = MutedColor,
            LineBreakMode = LineBreakMode.TailTruncation
        };

        var titles = new VerticalStackLayout
        {
            Spacing = 1,
            VerticalOptions = LayoutOptions.Center,
            Children = { HeadingText, StatusText }
        };

        var refreshBtn = new Button
        {
            Text = "⟲",
            WidthRequest = 48,
            HeightRequest = 48,
            CornerRadius = 8,
            FontSize = 22,
            BackgroundColor = Color.FromArgb("#E0F2FE"),
            TextColor = Color.FromArgb("#0369A1")
        };
        // Tapping refresh raises LoadPayments_Click.
        refreshBtn.Clicked += LoadPayments_Click;

        // Logo and button columns size to their content; the middle Star column takes the
        // remaining width, which is why the truncating labels sit there.
        var grid = new Grid
        {
            ColumnSpacing = 14,
            VerticalOptions = LayoutOptions.Center,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        grid.Add(logo, 0, 0);
        grid.Add(titles, 1, 0);
        grid.Add(refreshBtn, 2, 0);

        return CreateCard(Colors.White, CardStroke, 16, grid);
    }

    /// <summary>
    /// Body grid with one row and three weighted Star columns: 1.05, 1.15 and 1.2 out of 3.4, so
    /// after the two 14-unit gaps the panels get about 31%, 34% and 35% of the width.
    /// </summary>
    private View BuildBody()
    {
        PlaciloBodyGrid = new Grid
        {
            ColumnSpacing = 14,
            RowSpacing = 12,
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(1.05, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(1.15, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(1.2, GridUnitType.Star))
            }
        };

        // These builders also assign the inner controls (entry, value labels, both lists, add
        // button), so all three must run before any handler touches those fields.
        ZnesekPanel = BuildZnesekPanel();
        NaciniPanel = BuildNaciniPanel();
        DodanaPlacilaPanel = BuildDodanaPlacilaPanel();

        PlaciloBodyGrid.Add(ZnesekPanel, 0, 0);
        PlaciloBodyGrid.Add(NaciniPanel, 1, 0);
        PlaciloBodyGrid.Add(DodanaPlacilaPanel, 2, 0);

        return PlaciloBodyGrid;
    }

    private Border BuildZnesekPanel()
    {
        // Panel for entering the total and showing the totals summary.
        var heading = CreatePanelHeading("💶 Znesek računa", "Vnesi ali potrdi skupni znesek.");

        // Keyboard.Numeric only chooses the on-screen keyboard; nothing here limits what text can
        // be typed.
        ZnesekText = new Entry
        {
            Placeholder = "0.00",
            Keyboard = Keyboard.Numeric,
            FontSize = 30,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Center,
            TextColor = TitleColor,
            PlaceholderColor = PlaceholderColor,
            BackgroundColor = Colors.Transparent
        };
        // Raised on every keystroke, not only when editing ends.
        ZnesekText.TextChanged += ZnesekText_TextChanged;

        var entryStack = new VerticalStackLayout
        {
            Spacing = 8,
            Children =
            {
                new Label
                {
                    Text = "Skupaj",
                    TextColor = Color.FromArgb("#0E7490"),
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold
                },
                ZnesekText
            }
        };
        var entryCard = CreateCard(Color.FromArgb("#ECFEFF"), Color.FromArgb("#22D3EE"), 12, entryStack);

        // Created empty; their text is set by other code, and the font sizes give the remaining
        // value the most weight.
        SkupajText = CreateValueLabel(TitleColor, 17);
        PlacanoText = CreateValueLabel(Color.FromArgb("#15803D"), 17);
        PreostanekText = CreateValueLabel(Color.FromArgb("#EA580C"), 18);

        var summary = new Grid
        {
            RowSpacing = 8,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        summary.Add(CreateSummaryRow("Skupaj", MutedColor, SkupajText, SoftBackground, SoftStroke), 0, 0);
        summary.Add(CreateSummaryRow("Plačano", Color.FromArgb("#166534"), PlacanoText,
            Color.FromArgb("#F0FDF4"), Color.FromArgb("#86EFAC")), 0, 1);
        summary.Add(CreateSummaryRow("Preostanek", Color.FromArgb("#9A3412"), PreostanekText,
            Color.FromArgb("#FFF7ED"), Color.FromArgb("#FDBA74")), 0, 2);

        // Row 2 is Star but nothing is placed in it, so it acts as a spacer that pushes the
        // summary to the bottom of the panel.
        var grid = new Grid
        {
            RowSpacing = 14,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };
        grid.Add(heading, 0, 0);
        grid.Add(entryCard, 0, 1);
        grid.Add(summary, 0, 3);

        return CreateCard(Colors.White, CardStroke, 14, grid);
    }

    private Border BuildNaciniPanel()
    {
        // Panel listing available payment methods plus the button that adds a payment.
        var heading = CreatePanelHeading("💳 Način plačila", "Izberi način in dodaj znesek.");

        // Only one method can be selected at a time; the template factory runs once per shown item
        // and binds its label to the item's Naziv, so items must be NacinPlacilaCache-shaped
        // objects. The fixed 260 height keeps the list from growing with its item count.
        NaciniPlacilList = new CollectionView
        {
            SelectionMode = SelectionMode.Single,
            HeightRequest = 260,
            ItemTemplate = new DataTemplate(() => CreateBoundLabel(nameof(NacinPlacilaCache.Naziv), TitleColor, 18))
        };

        DodajPlaciloBtn = new Button
        {
            Text = "＋ Dodaj plačilo",
            HeightRequest = 56,
            CornerRadius = 8,
            FontSize = 18,
            FontAttributes = FontAttributes.Bold,
            BackgroundColor = Color.FromArgb("#2563EB"),
            TextColor = Colors.White
        };
        // Tapping the add button raises DodajPlacilo_Click.
        DodajPlaciloBtn.Clicked += DodajPlacilo_Click;

        var grid = new Grid
        {
            RowSpacing = 12,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };
        grid.Add(heading, 0, 0);
        grid.Add(NaciniPlacilList, 0, 1);
        grid.Add(DodajPlaciloBtn, 0, 2);

        return CreateCard(Colors.White, CardStroke, 14, grid);
    }

    private Border BuildDodanaPlacilaPanel()
    {
        // Panel listing the payments already added to this bill.
        var heading = CreatePanelHeading("🧾 Plačila", "Dodana plačila za ta račun.");

        var emptyStack = new VerticalStackLayout
        {
            Spacing = 8,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Children =
            {
                new Label
                {
                    Text = "＋",
                    TextColor = PlaceholderColor,
                    FontSize = 34,
                    HorizontalTextAlignment = TextAlignment.Center
                },
                new Label
                {
                    Text = "Ni dodanih plačil",
                    TextColor = MutedColor,
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.Center
                }
            }
        };

        // The EmptyView card is shown while the list has no items; each row comes from
        // BuildPlaciloRow, which subscribes its own remove button.
        PlacilaList = new CollectionView
        {
            HeightRequest = 260,
            EmptyView = CreateCard(SoftBackground, SoftStroke, 18, emptyStack),
            ItemTemplate = new DataTemplate(BuildPlaciloRow)
        };

        var grid = new Grid
        {
            RowSpacing = 12,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };
        grid.Add(heading, 0, 0);
        grid.Add(PlacilaList, 0, 1);

        return CreateCard(Colors.White, CardStroke, 14, grid);
    }

    /// <summary>
    /// Footer card: info text on the left, cancel and confirm buttons on the right.
    /// </summary>
    private View BuildFooter()
    {
        var info = new Label
        {
            Text = "Račun se po zaključku natisne in vrne na izbor mize.",
            TextColor = MutedColor,
            FontSize = 13,
            VerticalOptions = LayoutOptions.Center,
            LineBreakMode = LineBreakMode.TailTruncation
        };

        var cancelBtn = new Button
        {
            Text = "✕",
            WidthRequest = 56,
            HeightRequest = 54,
            CornerRadius = 8,
            Padding = new Thickness(0),
            BackgroundColor = PageBackground,
            TextColor = Color.FromArgb("#334155"),
            FontAttributes = FontAttributes.Bold
        };
        // Tapping ✕ raises Preklici_Click.
        cancelBtn.Clicked += Preklici_Click;

        var confirmBtn = new Button
        {
            Text = "✓",
            WidthRequest = 64,
            HeightRequest = 54,
            CornerRadius = 8,
            Padding = new Thickness(0),
            BackgroundColor = Color.FromArgb("#16A34A"),
            TextColor = Colors.White,
            FontSize = 17,
            FontAttributes = FontAttributes.Bold
        };
        // Tapping ✓ raises ZakljuciPlacilo_Click.
        confirmBtn.Clicked += ZakljuciPlacilo_Click;

        var grid = new Grid
        {
            ColumnSpacing = 10,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        grid.Add(info, 0, 0);
        grid.Add(cancelBtn, 1, 0);
        grid.Add(confirmBtn, 2, 0);

        return CreateCard(Colors.White, CardStroke, 12, grid);
    }

    #endregion

    #region Layout helpers

    /// <summary>
    /// Wraps content in a Border with a solid 1-pixel stroke, uniform padding and 8-unit rounded
    /// corners.
    /// </summary>
    private static Border CreateCard(Color background, Color stroke, double padding, View content) => new()
    {
        BackgroundColor = background,
        Stroke = new SolidColorBrush(stroke),
        StrokeThickness = 1,
        Padding = new Thickness(padding),
        StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) },
        Content = content
    };

    /// <summary>
    /// Two-line heading: bold 20-point title above a muted 12-point subtitle.
    /// </summary>
    private static VerticalStackLayout CreatePanelHeading(string title, string subtitle) => new()
    {
        Spacing = 3,
        Children =
        {
            new Label
            {
                Text = title,
                TextColor = TitleColor,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold
            },
            new Label
            {
                Text = subtitle,
                TextColor = MutedColor,
                FontSize = 12
            }
        }
    };

    private static Label CreateValueLabel(Color color, double fontSize) => new()
    {
        TextColor = color,
        FontSize = fontSize,
        FontAttributes = FontAttributes.Bold
    };

    /// <summary>
    /// The binding path resolves against each row's BindingContext, the list item; an optional
    /// format is applied to the bound value, so with "{0:F2} EUR" a value of 12.5 shows as "12.50
    /// EUR".
    /// </summary>
    private static Label CreateBoundLabel(string path, Color color, double fontSize, string? format = null)
    {
        var label = new Label { TextColor = color, FontSize = fontSize, FontAttributes = FontAttributes.Bold, Padding = new Thickness(10, 8) };
        label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
        return label;
    }

    /// <summary>
    /// Row template for added payments: name, amount and a remove button.
    /// </summary>
    private View BuildPlaciloRow()
    {
        var removeBtn = new Button { Text = "✕", WidthRequest = 44, HeightRequest = 40, Padding = new Thickness(0), BackgroundColor = SoftBackground, TextColor = Color.FromArgb("#DC2626") };
        // The button has no Command; CommandParameter is bound to the row's NacinPlacilaID so the
        // Clicked handler can read the payment method id from the sender.
        removeBtn.SetBinding(Button.CommandParameterProperty, new Binding(nameof(PlaciloRow.NacinPlacilaID)));
        removeBtn.Clicked += OdstraniPlacilo_Click;

        // Name column takes the spare width; amount and button columns size to their content.
        var grid = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto) } };
        grid.Add(CreateBoundLabel(nameof(PlaciloRow.Naziv), TitleColor, 16), 0, 0);
        grid.Add(CreateBoundLabel(nameof(PlaciloRow.Znesek), Color.FromArgb("#15803D"), 16, "{0:F2} EUR"), 1, 0);
        grid.Add(removeBtn, 2, 0);
        return grid;
    }

    /// <summary>
    /// Caption on the left in a Star column and the value label in an Auto column, so the value
    /// sits flush against the right edge of the card.
    /// </summary>
    private static Border CreateSummaryRow(string caption, Color captionColor, Label valueLabel, Color background, Color stroke)
    {
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        grid.Add(new Label { Text = caption, TextColor = captionColor, FontSize = 15 }, 0, 0);
        grid.Add(valueLabel, 1, 0);

        return CreateCard(background, stroke, 12, grid);
    }

    #endregion
}
