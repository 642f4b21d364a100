/*
 * Builds the main menu screen in code. The header shows company and user info, a language picker,
 * a clock and a logout button; the middle is a wrapping grid of navigation tiles; the footer shows
 * version, connection status and the pending offline item count. The constructor builds the view
 * tree and subscribes to LocalizationService language changes. OnAppearing starts the clock and
 * sync timers and the background services, loads the saved language once, and refreshes the
 * footer. OnDisappearing stops both timers. Buttons are tracked by localization key so
 * NaloziPrevedeneStringe can relabel them whenever the language changes.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Layouts;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace BrileNix.Pages;

public sealed class MenuPage : ContentPage
{
    private readonly ILocalDbService _localDb;
    private readonly IApiService _apiService;
    private readonly ISyncService _syncService;
    private readonly KdsNotificationService _kdsNotificationService;
    private readonly IServiceProvider _services;
    private readonly PrijavaInfo _prijava;
    private readonly Label _firmaText = new() { FontSize = 20, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#0F172A"), LineBreakMode = LineBreakMode.TailTruncation };
    private readonly Label _infoText = new() { FontSize = 13, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#2563EB"), LineBreakMode = LineBreakMode.TailTruncation };
    private readonly Label _locationText = new() { FontSize = 12, TextColor = Color.FromArgb("#475569"), LineBreakMode = LineBreakMode.TailTruncation };
    private readonly Picker _languageCombo = new() { WidthRequest = 150, Title = "Jezik" };
    private readonly Label _uraText = new() { FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#0F172A"), VerticalOptions = LayoutOptions.Center };
    private readonly Label _versionText = new() { FontSize = 11, TextColor = Color.FromArgb("#475569") };
    private readonly Label _statusText = new() { FontSize = 11, TextColor = Color.FromArgb("#22C55E") };
    private readonly Label _offlineCount = new() { FontSize = 11, TextColor = Color.FromArgb("#F59E0B") };
    /// <summary>
    /// Holds only buttons taller than 60, which are the six centre tiles at the default height of
    /// 120. The 40-high logout button is left out, so responsive resizing never touches it.
    /// </summary>
    private readonly List<Button> _menuButtons = new();
    /// <summary>
    /// Keyed by localization key, so NaloziPrevedeneStringe can look up each button's text again.
    /// Registering the same key twice replaces the earlier button.
    /// </summary>
    private readonly Dictionary<string, Button> _localizedButtons = new();
    private readonly IDispatcherTimer _clockTimer;
    private readonly IDispatcherTimer _syncTimer;
    private FlexLayout? _menuPanel;
    private HorizontalStackLayout? _headerActions;
    /// <summary>
    /// True while LoadSavedLanguageAsync sets SelectedItem. The SelectedIndexChanged handler that
    /// this triggers then returns early instead of saving the settings again.
    /// </summary>
    private bool _loadingLanguage;
    /// <summary>
    /// Set after the first load, so later OnAppearing calls, such as returning from a pushed page,
    /// keep the language currently chosen in the picker.
    /// </summary>
    private bool _languageInitialized;

    public MenuPage(ILocalDbService localDb, IApiService apiService, ISyncService syncService, KdsNotificationService kdsNotificationService, IServiceProvider services, PrijavaInfo prijava)
    {
        _localDb = localDb; _apiService = apiService; _syncService = syncService; _kdsNotificationService = kdsNotificationService; _services = services; _prijava = prijava;
        Title = "ePOSTerminal - Glavni Meni";
        BackgroundColor = Color.FromArgb("#F8FAFC");
        NavigationPage.SetHasNavigationBar(this, false);
        _clockTimer = Dispatcher.CreateTimer(); _clockTimer.Interval = TimeSpan.FromSeconds(1); _clockTimer.Tick += (_, _) => _uraText.Text = DateTime.Now.ToString("HH:mm:ss");
        // The tick handler is an async lambda. AutoSyncNarocilaAsync catches all exceptions
        // itself, so a failing sync does not escape the tick.
        _syncTimer = Dispatcher.CreateTimer(); _syncTimer.Interval = TimeSpan.FromSeconds(10); _syncTimer.Tick += async (_, _) => await AutoSyncNarocilaAsync();
        // Content must be built before NaloziPrevedeneStringe runs, because that method iterates
        // _localizedButtons, which BuildContent fills.
        Content = BuildContent();
        SizeChanged += (_, _) => ApplyResponsiveMenuLayout();
        // This subscription is removed only in Logout_Click.
        LocalizationService.OnLanguageChanged += NaloziPrevedeneStringe;
        NaloziPrevedeneStringe();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        NavigationPage.SetHasNavigationBar(this, false);
        ThemeService.ApplyToPage(this, true);
        _uraText.Text = DateTime.Now.ToString("HH:mm:ss");
        _clockTimer.Start();
        _syncTimer.Start();
        await _kdsNotificationService.StartAsync(_prijava);
        // AutoZakljucekService is resolved from the container rather than injected, and its
        // StartAsync runs on every appearance.
        await _services.GetRequiredService<AutoZakljucekService>().StartAsync();
        // The saved language is applied only on the first appearance. After that, the picker's own
        // selection changes take over.
        if (!_languageInitialized) await LoadSavedLanguageAsync();
        await UpdateStatusAsync();
        await UpdateOfflineCountAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _clockTimer.Stop();
        _syncTimer.Stop();
    }

    private View BuildContent()
    {
        _languageCombo.ItemsSource = new List<LanguageItem> { new("Slovenščina", "sl"), new("Македонски", "mk"), new("Shqip", "sq") };
        _languageCombo.ItemDisplayBinding = new Binding(nameof(LanguageItem.Name));
        // The index is set before the handler is attached, so this initial selection does not save
        // settings or reload strings.
        _languageCombo.SelectedIndex = 0;
        _languageCombo.SelectedIndexChanged += LanguageCombo_SelectionChanged;
        var root = new Grid();
        // Rows are header (auto), menu (fills the remaining space) and footer (auto). CenterMenu
        // and Footer set rows 1 and 2 themselves, and Header stays in row 0 by default.
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.Children.Add(Header());
        root.Children.Add(CenterMenu());
        root.Children.Add(Footer());
        return root;
    }

    private View Header()
    {
        var grid = new Grid { Padding = new Thickness(18, 12), BackgroundColor = Color.FromArgb("#FFFFFF") };
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        // Columns are logo, stretching info text and actions. The second row stays empty until the
        // compact layout moves the actions into it.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.Add(new Image { Source = "lorlanex_logo.png", WidthRequest = 54, HeightRequest = 42, Aspect = Aspect.AspectFit, VerticalOptions = LayoutOptions.Center }, 0, 0);
        grid.Add(new VerticalStackLayout { Spacing = 2, Children = { _firmaText, new HorizontalStackLayout { Spacing = 10, Children = { _infoText, _locationText } } } }, 1, 0);
        _headerActions = new HorizontalStackLayout { Spacing = 10, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, Children = { _languageCombo, _uraText, LocalizedMenuButton("Menu.Logout", Logout_Click, "#DC2626", 110, 40, false) } };
        grid.Add(_headerActions, 2, 0);
        return grid;
    }

    private View CenterMenu()
    {
        _menuPanel = new FlexLayout { Direction = FlexDirection.Row, Wrap = FlexWrap.Wrap, AlignContent = FlexAlignContent.Center, AlignItems = FlexAlignItems.Stretch, JustifyContent = FlexJustify.Center };
        _menuPanel.Children.Add(LocalizedMenuButton("Menu.Button.POS", PosTerminal_Click, "#16A34A"));
        _menuPanel.Children.Add(LocalizedMenuButton("Menu.Button.Archive", ArhivRacunov_Click, "#2563EB"));
        _menuPanel.Children.Add(LocalizedMenuButton("Menu.Button.Reports", Porocila_Click, "#7C3AED"));
        _menuPanel.Children.Add(LocalizedMenuButton("Menu.Button.Orders", Narocila_Click, "#2563EB"));
        _menuPanel.Children.Add(LocalizedMenuButton("Menu.Button.Settings", Nastavitve_Click, "#64748B"));
        _menuPanel.Children.Add(LocalizedMenuButton("Menu.Button.Closing", Zakljucek_Click, "#CA8A04"));

        var scroll = new ScrollView { Padding = new Thickness(18), Content = _menuPanel };
        Grid.SetRow(scroll, 1);
        return scroll;
    }

    private View Footer()
    {
        var stack = new HorizontalStackLayout { Padding = new Thickness(15, 10), BackgroundColor = Color.FromArgb("#E2E8F0"), HorizontalOptions = LayoutOptions.Fill, Spacing = 8,
            Children = { _versionText, new Label { Text = "|", FontSize = 11, TextColor = Color.FromArgb("#475569") }, _statusText, new Label { Text = "|", FontSize = 11, TextColor = Color.FromArgb("#475569") }, _offlineCount }
        };
        Grid.SetRow(stack, 2);
        return stack;
    }

    private Button MenuButton(string text, Func<Task> action, string color, double width = 210, double height = 120)
    {
        // Tall tiles get an 18-point font and short buttons 13. ApplyResponsiveMenuLayout later
        // overrides this for the tiles only.
        var btn = new Button { Text = text, WidthRequest = width, HeightRequest = height, CornerRadius = 8, BackgroundColor = Color.FromArgb(color), TextColor = Colors.White, FontSize = height > 60 ? 18 : 13, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.WordWrap, Padding = new Thickness(8) };
        btn.Clicked += async (_, _) => await action();
        if (height > 60) _menuButtons.Add(btn);
        return btn;
    }

    private Button LocalizedMenuButton(string key, Func<Task> action, string color, double width = 210, double height = 120, bool addToMenuGrid = true)
    {
        // The initial text comes from the current language. Registering the key lets
        // NaloziPrevedeneStringe replace it later.
        var button = MenuButton(LocalizationService.GetString(key), action, color, width, height);
        _localizedButtons[key] = button;
        return button;
    }

    private void ApplyResponsiveMenuLayout()
    {
        if (_menuPanel == null || Width <= 0) return;
        // Example: Width 800 gives available 764, 3 columns, and (764-24)/3 = 246.67, floored to
        // 246. Width 600 gives 564, 2 columns, 276, clamped to 250. Width 200 gives available 280,
        // 1 column, clamped to 250, with height 86 and font 16.
        var available = Math.Max(280, Width - 36);
        var columns = available >= 760 ? 3 : available >= 500 ? 2 : 1;
        const double gap = 12;
        var buttonWidth = Math.Floor((available - gap * (columns - 1)) / columns);
        buttonWidth = Math.Clamp(buttonWidth, 170, 250);
        double buttonHeight = columns == 1 ? 86 : 106;
        double fontSize = columns == 1 ? 16 : 18;
        foreach (var button in _menuButtons)
        {
            button.WidthRequest = buttonWidth;
            button.HeightRequest = buttonHeight;
            button.FontSize = fontSize;
            // Half the gap on every side puts a full 12-unit gap between neighbouring tiles.
            button.Margin = new Thickness(gap / 2);
        }

        // Below 620 wide, the header shrinks its fonts and picker. The actions move to row 1,
        // spanning all three columns, left-aligned with a top margin.
        var compactHeader = Width < 620;
        _languageCombo.WidthRequest = compactHeader ? 118 : 150;
        _firmaText.FontSize = compactHeader ? 16 : 20;
        _infoText.FontSize = compactHeader ? 11 : 13;
        _locationText.FontSize = compactHeader ? 11 : 12;
        _uraText.FontSize = compactHeader ? 14 : 18;
        // The actions are only repositioned once they are actually inside the header grid.
        if (_headerActions?.Parent is Grid)
        {
            Grid.SetColumn(_headerActions, compactHeader ? 0 : 2);
            Grid.SetRow(_headerActions, compactHeader ? 1 : 0);
            Grid.SetColumnSpan(_headerActions, compactHeader ? 3 : 1);
            _headerActions.HorizontalOptions = compactHeader ? LayoutOptions.Start : LayoutOptions.End;
            _headerActions.Margin = compactHeader ? new Thickness(0, 8, 0, 0) : Thickness.Zero;
        }
    }

    private void NaloziPrevedeneStringe()
    {
        // Label updates are posted to the main thread. They run after the current call returns
        // rather than inline, which makes the method usable from the language-change event as well
        // as from UI handlers.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Title = LocalizationService.GetString("Menu.Title");
            // A null company name shows the localized placeholder, while an empty string is shown
            // as is.
            _firmaText.Text = _prijava.NazivPodjetja ?? LocalizationService.GetString("Menu.FirmaPlaceholder");
            // Trim removes the stray trailing space left when the surname or both names are empty.
            _infoText.Text = $"👤 {_prijava.Ime} {_prijava.Priimek}".Trim();
            _locationText.Text = $"🏢 {_prijava.PoslovalnicaNaziv} | {_prijava.BlagajnaNaziv}";
            _versionText.Text = LocalizationService.GetString("Menu.Footer.Version");
            foreach (var (key, button) in _localizedButtons)
            {
                button.Text = LocalizationService.GetString(key);
            }
        });
    }

    private sealed record LanguageItem(string Name, string Code);

    private async void LanguageCombo_SelectionChanged(object? sender, EventArgs e)
    {
        // This ignores the selection change caused programmatically by LoadSavedLanguageAsync.
        if (_loadingLanguage) return;
        if (_languageCombo.SelectedItem is LanguageItem item)
        {
            LocalizationService.SetLanguage(item.Code);
            NaloziPrevedeneStringe();
            ThemeService.ApplyToPage(this, true);
            // The code is stored under both "Language" and "Jezik". LoadSavedLanguageAsync reads
            // "Language" first and uses "Jezik" as its fallback.
            await _localDb.SaveNastavitevAsync("Language", item.Code, "Izbrani jezik");
            await _localDb.SaveNastavitevAsync("Jezik", item.Code, "Jezik aplikacije");
            await UpdateStatusAsync();
            await UpdateOfflineCountAsync();
        }
    }

    private async Task LoadSavedLanguageAsync()
    {
        _loadingLanguage = true;
        // Example: if "Language" is missing and "Jezik" is "mk", the result is saved = "mk". If
        // both are missing, the result is "sl".
        var fallback = await _localDb.GetNastavitevAsync("Jezik", "sl");
        var saved = await _localDb.GetNastavitevAsync("Language", fallback);
        saved = NormalizeLanguage(saved);
        var item = (_languageCombo.ItemsSource as IEnumerable<LanguageItem>)?.FirstOrDefault(x => x.Code == saved);
        // NormalizeLanguage only returns sl, mk or sq, all present in the picker list, so a
        // matching item is found.
        if (item != null) _languageCombo.SelectedItem = item;
        LocalizationService.SetLanguage(saved);
        NaloziPrevedeneStringe();
        _loadingLanguage = false;
        _languageInitialized = true;
    }

    private static string NormalizeLanguage(string? code)
    {
        // Examples: "mk-MK" becomes "mk", "SQ_al" becomes "sq", and "en-US" becomes "en", which
        // the next line turns into "sl". Null or blank input becomes "sl".
        code = string.IsNullOrWhiteSpace(code) ? "sl" : code.Split(['-', '_'])[0].ToLowerInvariant();
        return code is "sl" or "mk" or "sq" ? code : "sl";
    }

    private async Task AutoSyncNarocilaAsync()
    {
        try
        {
            // When the connection check fails, the tick does nothing. Otherwise it syncs orders,
            // then POS receipts, then closings in that order. An exception from any step ends the
            // tick without updating the count.
            if (!await _apiService.CheckConnectionAsync()) return;
            await _syncService.SyncNarocilaAsync();
            await _syncService.SyncPosRacuniAsync();
            await _syncService.SyncZakljuckiAsync();
            await UpdateOfflineCountAsync();
        }
        catch
        {
        }
    }

    private async Task UpdateStatusAsync()
    {
        try
        {
            // Any exception from the connection check is shown the same way as being offline.
            var online = await _apiService.CheckConnectionAsync();
            _statusText.Text = online ? LocalizationService.GetString("Menu.Footer.Online") : LocalizationService.GetString("Menu.Footer.Offline");
            _statusText.TextColor = online ? Color.FromArgb("#22C55E") : Color.FromArgb("#F59E0B");
        }
        catch
        {
            _statusText.Text = LocalizationService.GetString("Menu.Footer.Offline");
            _statusText.TextColor = Color.FromArgb("#F59E0B");
        }
    }

    private async Task UpdateOfflineCountAsync()
    {
        // While an order sync is running, the footer shows a blue sync label instead of the
        // pending counts.
        if (_syncService.IsNarocilaSyncRunning)
        {
            _offlineCount.Text = ThemeService.TranslateLiteral("Sinhroniziraj naročila");
            _offlineCount.TextColor = Color.FromArgb("#2563EB");
            return;
        }

        var transakcije = await _localDb.GetPendingTransakcijeCountAsync();
        // Only orders without a positive server ID are counted. A pending order with NarociloID
        // null or 0 counts, while one with 57 does not.
        var narocila = (await _localDb.GetPendingNarocilaAsync()).Count(n => !n.NarociloID.HasValue || n.NarociloID.Value <= 0);
        var racuni = (await _localDb.GetPendingPosRacuniAsync()).Count;
        var total = transakcije + narocila + racuni;
        _offlineCount.TextColor = total > 0 ? Color.FromArgb("#F59E0B") : Color.FromArgb("#22C55E");
        // Example: 2 transactions, 1 order and 0 receipts give total 3, which is passed to the
        // OfflineCount format string. A total of 0 clears the text and turns the colour green.
        _offlineCount.Text = total > 0 ? LocalizationService.GetString("Menu.Footer.OfflineCount", total) : "";
    }

    /// <summary>
    /// Each click builds a fresh page instance, with its constructor dependencies filled from the
    /// service provider.
    /// </summary>
    private async Task PosTerminal_Click() => await Navigation.PushAsync(ActivatorUtilities.CreateInstance<DelavecLoginPage>(_services));
    private async Task ArhivRacunov_Click() => await Navigation.PushAsync(ActivatorUtilities.CreateInstance<ArhivRacunovPage>(_services));
    private async Task Narocila_Click() => await Navigation.PushAsync(ActivatorUtilities.CreateInstance<NarocilaPage>(_services));
    private async Task Porocila_Click() => await Navigation.PushAsync(ActivatorUtilities.CreateInstance<PorocilaPage>(_services));
    private async Task Nastavitve_Click()
    {
        await Navigation.PushAsync(ActivatorUtilities.CreateInstance<NastavitvePage>(_services));
        // This runs once PushAsync has completed, meaning right after the settings page is shown,
        // not when it is closed.
        await UpdateStatusAsync();
        NaloziPrevedeneStringe();
    }
    private async Task Zakljucek_Click() => await Navigation.PushAsync(ActivatorUtilities.CreateInstance<ZakljucekPage>(_services));

    private async Task Logout_Click()
    {
        // Choosing "Ne" leaves the user logged in and the page unchanged.
        if (!await DisplayAlert("Odjava", "Ali se želiš odjaviti?", "Da", "Ne")) return;
        // If the server logout or the local clearing throws, the catch stops notifications again
        // and clears the stored login anyway.
        try { _kdsNotificationService.Stop(); await _apiService.LogoutAsync(); await _localDb.ClearPrijavaAsync(); }
        catch { _kdsNotificationService.Stop(); await _localDb.ClearPrijavaAsync(); }
        // Unsubscribing before the page is replaced stops the discarded menu from reacting to
        // later language changes.
        LocalizationService.OnLanguageChanged -= NaloziPrevedeneStringe;
        var loginPage = ActivatorUtilities.CreateInstance<LoginPage>(_services);
        // The window's root is replaced with a new navigation stack holding the login page, which
        // drops the menu and everything pushed above it. Nothing happens when the page is no
        // longer attached to a window.
        if (Window != null)
        {
            NavigationPage.SetHasNavigationBar(loginPage, false);
            Window.Page = new NavigationPage(loginPage) { BarBackgroundColor = Colors.Transparent, BarTextColor = Colors.Transparent };
        }
    }
}
