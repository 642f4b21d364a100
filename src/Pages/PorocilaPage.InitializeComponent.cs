/*
 * Builds the reports page in code: a header with a period label and back button, rows of
 * period-filter and tab buttons, a scrolling area with four KPI cards and six report panels, and a
 * footer with a status label and refresh button. Only the Blagajna panel starts visible, so any
 * switching between panels is done by the tab handlers wired here.
 */
using Microsoft.Maui.Layouts;

namespace BrileNix.Pages;

public partial class PorocilaPage : PosContentPage
{
    /// <summary>
    /// Every field below stays null until InitializeComponent assigns it.
    /// </summary>
    private Label ObdobjeText = null!;
    private Button TabBlagajna = null!;
    private Button TabNatakarji = null!;
    private Button TabSkupine = null!;
    private Button TabArtikli = null!;
    private Button TabZaloga = null!;
    private Button TabMenjalnina = null!;
    private Label BlagajnaPromet = null!;
    private Label SteviloRacunovText = null!;
    private Label PovprecniRacunText = null!;
    private Label StornoText = null!;
    private VerticalStackLayout PanelBlagajna = null!;
    private CollectionView PlacilaGrid = null!;
    private CollectionView DdvGrid = null!;
    private Button PrintBlagajnaBtn = null!;
    private VerticalStackLayout PanelNatakarji = null!;
    private CollectionView NatakarjiGrid = null!;
    private Button PrintNatakarjiBtn = null!;
    private VerticalStackLayout PanelSkupine = null!;
    private CollectionView SkupineGrid = null!;
    private Button PrintSkupineBtn = null!;
    private VerticalStackLayout PanelArtikli = null!;
    private CollectionView ArtikliGrid = null!;
    private Button PrintArtikliBtn = null!;
    private VerticalStackLayout PanelZaloga = null!;
    private CollectionView ZalogaGrid = null!;
    private Button PrintZalogaBtn = null!;
    private VerticalStackLayout PanelMenjalnina = null!;
    private Label SkupajGotovina = null!;
    private Label SkupajKartice = null!;
    /// <summary>
    /// Holds a count, so it is reset to "0" after SummaryValue gives it the "0.00 EUR" default.
    /// </summary>
    private Label MenjalninaStRacunov = null!;
    private Label ZaVrniti = null!;
    private CollectionView MenjalninaGrid = null!;
    private Entry MenjalninaZnesekBox = null!;
    private Button DodeliBtn = null!;
    private Button RocniVnosBtn = null!;
    private Button PotrdiBtn = null!;
    private Button PrintMenjalninaBtn = null!;
    private Label StatusText = null!;

    /// <summary>
    /// ReportList wraps each Load...Template method in a DataTemplate, so that method builds every
    /// row of its list.
    /// </summary>
    private void InitializeComponent()
    {
        var dark = Color.FromArgb("#0F172A");
        var muted = Color.FromArgb("#475569");
        var grey = Color.FromArgb("#64748B");
        var light = Color.FromArgb("#E2E8F0");

        Title = "Poročila";
        BackgroundColor = Color.FromArgb("#F8FAFC");

        var root = new Grid
        {
            Padding = new Thickness(12),
            RowSpacing = 10,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };

        // Header
        var header = new Grid
        {
            ColumnSpacing = 10,
            VerticalOptions = LayoutOptions.Center,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        var logo = new Image { Style = (Style)Application.Current!.Resources["PosHeaderLogo"] };
        header.Add(logo);

        var titleStack = new VerticalStackLayout { Spacing = 0 };
        titleStack.Add(new Label
        {
            Text = "Poročila",
            FontSize = 24,
            FontAttributes = FontAttributes.Bold,
            TextColor = dark
        });
        ObdobjeText = new Label { Text = "Danes", FontSize = 13, TextColor = muted };
        titleStack.Add(ObdobjeText);
        header.Add(titleStack, 1);

        var backButton = new Button
        {
            Text = "←",
            WidthRequest = 50,
            HeightRequest = 44,
            Padding = new Thickness(0),
            BackgroundColor = grey,
            TextColor = Colors.White
        };
        backButton.Clicked += Nazaj_Click;
        header.Add(backButton, 2);
        root.Add(header);

        // Period filters and tabs
        var filterArea = new VerticalStackLayout { Spacing = 8 };
        Grid.SetRow(filterArea, 1);

        var filterRow = new HorizontalStackLayout { Spacing = 8 };
        filterRow.Add(ColoredButton("Danes", Color.FromArgb("#2563EB"), Colors.White, FilterDanes_Click));
        filterRow.Add(ColoredButton("Včeraj", Color.FromArgb("#0EA5E9"), Colors.White, FilterVceraj_Click));
        filterRow.Add(ColoredButton("Teden", Color.FromArgb("#16A34A"), Colors.White, FilterTeden_Click));
        filterRow.Add(ColoredButton("Mesec", Color.FromArgb("#CA8A04"), Colors.White, FilterMesec_Click));
        filterRow.Add(ColoredButton("Od -", light, dark, OdMinus_Click));
        filterRow.Add(ColoredButton("Od +", light, dark, OdPlus_Click));
        filterRow.Add(ColoredButton("Do -", light, dark, DoMinus_Click));
        filterRow.Add(ColoredButton("Do +", light, dark, DoPlus_Click));
        filterArea.Add(new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = filterRow });

        var tabRow = new HorizontalStackLayout { Spacing = 8 };
        TabBlagajna = new Button { Text = "Blagajna" };
        TabBlagajna.Clicked += TabBlagajna_Click;
        tabRow.Add(TabBlagajna);
        TabNatakarji = new Button { Text = "Natakarji" };
        TabNatakarji.Clicked += TabNatakarji_Click;
        tabRow.Add(TabNatakarji);
        TabSkupine = new Button { Text = "Skupine" };
        TabSkupine.Clicked += TabSkupine_Click;
        tabRow.Add(TabSkupine);
        TabArtikli = new Button { Text = "Artikli" };
        TabArtikli.Clicked += TabArtikli_Click;
        tabRow.Add(TabArtikli);
        TabZaloga = new Button { Text = "Zaloga" };
        TabZaloga.Clicked += TabZaloga_Click;
        tabRow.Add(TabZaloga);
        TabMenjalnina = new Button { Text = "Menjalnina" };
        TabMenjalnina.Clicked += TabMenjalnina_Click;
        tabRow.Add(TabMenjalnina);
        filterArea.Add(new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = tabRow });
        root.Add(filterArea);

        // Content
        var content = new VerticalStackLayout { Spacing = 14 };

        var kpiGrid = new Grid
        {
            ColumnSpacing = 10,
            RowSpacing = 10,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
        };

        BlagajnaPromet = KpiValue("0.00 EUR", 24);
        kpiGrid.Add(KpiCard("Promet", Color.FromArgb("#BFDBFE"), Color.FromArgb("#EFF6FF"),
            Color.FromArgb("#2563EB"), BlagajnaPromet));
        SteviloRacunovText = KpiValue("0", 24);
        kpiGrid.Add(KpiCard("Računi", Color.FromArgb("#BBF7D0"), Color.FromArgb("#F0FDF4"),
            Color.FromArgb("#16A34A"), SteviloRacunovText), 1);
        PovprecniRacunText = KpiValue("0.00 EUR", 20);
        kpiGrid.Add(KpiCard("Povprečje", Color.FromArgb("#FDE68A"), Color.FromArgb("#FFFBEB"),
            Color.FromArgb("#CA8A04"), PovprecniRacunText), 0, 1);
        StornoText = KpiValue("0.00 EUR", 20);
        kpiGrid.Add(KpiCard("Storno", Color.FromArgb("#FCA5A5"), Color.FromArgb("#FEF2F2"),
            Color.FromArgb("#DC2626"), StornoText), 1, 1);
        content.Add(kpiGrid);

        PanelBlagajna = new VerticalStackLayout { Spacing = 12 };
        PanelBlagajna.Add(PanelHeading("Blagajna"));
        PlacilaGrid = ReportList(210, LoadPlacilaTemplate);
        PanelBlagajna.Add(PlacilaGrid);
        DdvGrid = ReportList(170, LoadDdvTemplate);
        PanelBlagajna.Add(DdvGrid);
        PrintBlagajnaBtn = PrintButton(Color.FromArgb("#2563EB"), TiskajBlagajno_Click);
        PanelBlagajna.Add(PrintBlagajnaBtn);
        content.Add(PanelBlagajna);

        PanelNatakarji = new VerticalStackLayout { Spacing = 12, IsVisible = false };
        PanelNatakarji.Add(PanelHeading("Natakarji"));
        NatakarjiGrid = ReportList(430, LoadNatakarjiTemplate);
        PanelNatakarji.Add(NatakarjiGrid);
        PrintNatakarjiBtn = PrintButton(Color.FromArgb("#16A34A"), TiskajNatakarje_Click);
        PanelNatakarji.Add(PrintNatakarjiBtn);
        content.Add(PanelNatakarji);

        PanelSkupine = new VerticalStackLayout { Spacing = 12, IsVisible = false };
        PanelSkupine.Add(PanelHeading("Skupine"));
        SkupineGrid = ReportList(430, LoadSkupineTemplate);
        PanelSkupine.Add(SkupineGrid);
        PrintSkupineBtn = PrintButton(Color.FromArgb("#0EA5E9"), TiskajSkupine_Click);
        PanelSkupine.Add(PrintSkupineBtn);
        content.Add(PanelSkupine);

        PanelArtikli = new VerticalStackLayout { Spacing = 12, IsVisible = false };
        PanelArtikli.Add(PanelHeading("Artikli"));
        ArtikliGrid = ReportList(430, LoadArtikliTemplate);
        PanelArtikli.Add(ArtikliGrid);
        PrintArtikliBtn = PrintButton(Color.FromArgb("#7C3AED"), TiskajArtikle_Click);
        PanelArtikli.Add(PrintArtikliBtn);
        content.Add(PanelArtikli);

        PanelZaloga = new VerticalStackLayout { Spacing = 12, IsVisible = false };
        PanelZaloga.Add(PanelHeading("Zaloga"));
        ZalogaGrid = ReportList(430, LoadZalogaTemplate);
        PanelZaloga.Add(ZalogaGrid);
        PrintZalogaBtn = PrintButton(Color.FromArgb("#CA8A04"), TiskajZalogo_Click);
        PanelZaloga.Add(PrintZalogaBtn);
        content.Add(PanelZaloga);

        PanelMenjalnina = new VerticalStackLayout { Spacing = 12, IsVisible = false };
        PanelMenjalnina.Add(PanelHeading("Menjalnina"));

        var summaryGrid = new Grid
        {
            ColumnSpacing = 10,
            RowSpacing = 10,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
        };
        SkupajGotovina = SummaryValue(Color.FromArgb("#22C55E"));
        summaryGrid.Add(SummaryCell("Gotovina", SkupajGotovina));
        SkupajKartice = SummaryValue(Color.FromArgb("#38BDF8"));
        summaryGrid.Add(SummaryCell("Kartice", SkupajKartice), 1);
        MenjalninaStRacunov = SummaryValue(dark);
        MenjalninaStRacunov.Text = "0";
        summaryGrid.Add(SummaryCell("Računi", MenjalninaStRacunov), 0, 1);
        ZaVrniti = SummaryValue(Color.FromArgb("#FBBF24"));
        summaryGrid.Add(SummaryCell("Za vrniti", ZaVrniti), 1, 1);
        PanelMenjalnina.Add(summaryGrid);

        MenjalninaGrid = ReportList(300, LoadMenjalninaTemplate);
        PanelMenjalnina.Add(MenjalninaGrid);

        var entryArea = new VerticalStackLayout { Spacing = 8 };
        MenjalninaZnesekBox = new Entry
        {
            Placeholder = "Menjalnina",
            Keyboard = Keyboard.Numeric,
            TextColor = dark,
            PlaceholderColor = Color.FromArgb("#94A3B8")
        };
        entryArea.Add(MenjalninaZnesekBox);

        var actions = new FlexLayout { Wrap = FlexWrap.Wrap };
        DodeliBtn = ActionButton("＋", DodeliMenjalnino_Click);
        actions.Add(DodeliBtn);
        RocniVnosBtn = ActionButton("✎", RocniVnos_Click);
        actions.Add(RocniVnosBtn);
        PotrdiBtn = ActionButton("✓", PotrdiMenjalnino_Click);
        actions.Add(PotrdiBtn);
        PrintMenjalninaBtn = ActionButton("🖨", TiskajMenjalnino_Click);
        actions.Add(PrintMenjalninaBtn);
        entryArea.Add(actions);
        PanelMenjalnina.Add(entryArea);
        content.Add(PanelMenjalnina);

        var contentScroll = new ScrollView { Content = content };
        Grid.SetRow(contentScroll, 2);
        root.Add(contentScroll);

        // Footer
        var footer = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
        };
        Grid.SetRow(footer, 3);
        StatusText = new Label { TextColor = muted, VerticalOptions = LayoutOptions.Center };
        footer.Add(StatusText);
        var refreshButton = new Button
        {
            Text = "⟳",
            WidthRequest = 50,
            HeightRequest = 42,
            Padding = new Thickness(0),
            BackgroundColor = dark,
            TextColor = Colors.White
        };
        refreshButton.Clicked += LoadDashboard_Click;
        footer.Add(refreshButton, 1);
        root.Add(footer);

        Content = root;

        Button ColoredButton(string text, Color background, Color textColor, EventHandler clicked)
        {
            var button = new Button { Text = text, BackgroundColor = background, TextColor = textColor };
            button.Clicked += clicked;
            return button;
        }

        Label KpiValue(string text, double fontSize) => new Label
        {
            Text = text,
            FontSize = fontSize,
            FontAttributes = FontAttributes.Bold,
            TextColor = dark
        };

        Border KpiCard(string caption, Color stroke, Color background, Color captionColor, Label value)
        {
            var stack = new VerticalStackLayout { Spacing = 2 };
            stack.Add(new Label
            {
                Text = caption,
                TextColor = captionColor,
                FontSize = 12,
                FontAttributes = FontAttributes.Bold
            });
            stack.Add(value);
            return new Border
            {
                Stroke = new SolidColorBrush(stroke),
                StrokeThickness = 1,
                BackgroundColor = background,
                Padding = new Thickness(12),
                Content = stack
            };
        }

        Label PanelHeading(string text) => new Label
        {
            Text = text,
            FontSize = 22,
            FontAttributes = FontAttributes.Bold,
            TextColor = dark
        };

        CollectionView ReportList(double height, Func<object> loadTemplate) => new CollectionView
        {
            HeightRequest = height,
            ItemTemplate = new DataTemplate(loadTemplate)
        };

        Button PrintButton(Color background, EventHandler clicked)
        {
            var button = new Button
            {
                Text = "🖨",
                WidthRequest = 54,
                HeightRequest = 44,
                Padding = new Thickness(0),
                BackgroundColor = background,
                TextColor = Colors.White
            };
            button.Clicked += clicked;
            return button;
        }

        Label SummaryValue(Color color) => new Label
        {
            Text = "0.00 EUR",
            TextColor = color,
            FontSize = 20,
            FontAttributes = FontAttributes.Bold
        };

        VerticalStackLayout SummaryCell(string caption, Label value)
        {
            var cell = new VerticalStackLayout();
            cell.Add(new Label { Text = caption, TextColor = grey });
            cell.Add(value);
            return cell;
        }

        Button ActionButton(string text, EventHandler clicked)
        {
            var button = new Button
            {
                Text = text,
                WidthRequest = 48,
                HeightRequest = 42,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 6, 6)
            };
            button.Clicked += clicked;
            return button;
        }
    }
}
