/*
 * Drives the settings page's tab navigation, its phone and wide layouts, and the loading and
 * saving of stored settings. LoadNastavitveAsync reads every stored setting into a dictionary and
 * pushes each value into its control, falling back to a default when the key is absent.
 * SaveAllNastavitveAsync writes the controls back one awaited Save at a time. Each tab click hides
 * all panels, shows one and then reloads that panel's data. The fields _loaded and _polnimFiltre
 * keep selection handlers from reacting while the code fills pickers, and _mesta, _artikli and
 * _tiskalniki cache the rows from the last load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using LorlaNex.Services;
using LorlaNex.Models;
using LorlaNex.Models.LocalCache;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using Microsoft.Maui.Graphics;

namespace BrileNix.Pages;

public partial class NastavitvePage : PosContentPage
{
    private void ApplyResponsiveLayout()
    {
        // Width stays at or below zero until the first layout pass, so there is nothing to size
        // yet.
        if (Width <= 0) return;
        // The breakpoint is 720: a width of 700 gives the phone layout and 1024 gives the wide
        // one.
        bool phone = Width < 720;
        // The grid is rebuilt only when the mode flips or the grid has not been measured yet.
        // Otherwise only the button sizes are refreshed, because the width may have changed within
        // the same mode.
        if (_phoneLayout == phone && MainAreaGrid.Width > 0) { ResizeTabButtons(phone); return; }
        _phoneLayout = phone;

        // Both collections are cleared so that switching modes replaces the definitions instead of
        // adding to them.
        MainAreaGrid.ColumnDefinitions.Clear();
        MainAreaGrid.RowDefinitions.Clear();

        if (phone)
        {
            // Nastavitve: tabs as an always-visible selector ABOVE content — no hamburger menu.
            MainAreaGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            // On phone the tabs row sizes to its content and the content row below takes the
            // remaining height.
            MainAreaGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            MainAreaGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            MainAreaGrid.ColumnSpacing = 0;
            TabsPanel.Direction = FlexDirection.Row;
            // Wrapping lets the tab buttons flow into rows, and ResizeTabButtons sizes them two
            // per row on phone.
            TabsPanel.Wrap = FlexWrap.Wrap;
            TabsPanel.AlignItems = FlexAlignItems.Center;
            TabsScroll.Orientation = ScrollOrientation.Vertical;
            // Two rows of 48-high buttons with an 8 bottom margin take 112, which fits in 118. Any
            // further rows are reached by scrolling the tab strip.
            TabsScroll.HeightRequest = 118;
            Grid.SetColumn(TabsScroll, 0); Grid.SetRow(TabsScroll, 0);
            Grid.SetColumn(ContentScroll, 0); Grid.SetRow(ContentScroll, 1);
        }
        else
        {
            // The fixed 220 column holds the 200-wide tab buttons that ResizeTabButtons sets for
            // the wide layout.
            MainAreaGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(220)));
            MainAreaGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            MainAreaGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            MainAreaGrid.ColumnSpacing = 14;
            TabsPanel.Direction = FlexDirection.Column;
            TabsPanel.Wrap = FlexWrap.NoWrap;
            TabsPanel.AlignItems = FlexAlignItems.Center;
            TabsScroll.Orientation = ScrollOrientation.Vertical;
            // A value of -1 removes the fixed phone height, so the tab column can use the full
            // row.
            TabsScroll.HeightRequest = -1;
            Grid.SetColumn(TabsScroll, 0); Grid.SetRow(TabsScroll, 0);
            Grid.SetColumn(ContentScroll, 1); Grid.SetRow(ContentScroll, 0);
        }

        // This indexes columns 2 and 3, so HeaderGrid must define at least four columns. On phone
        // they get fixed widths so the heading keeps its room.
        HeaderGrid.ColumnDefinitions[2].Width = phone ? new GridLength(92) : GridLength.Auto;
        HeaderGrid.ColumnDefinitions[3].Width = phone ? new GridLength(70) : GridLength.Auto;
        HeadingText.FontSize = phone ? 22 : 28;

        ResizeTabButtons(phone);
    }

    private void ResizeTabButtons(bool phone)
    {
        // Available width is the page width minus the root padding, never below 280. For example,
        // a width of 400 with 12 padding on each side gives 376, and (376 - 8) / 2 = 184 per phone
        // button.
        double available = Math.Max(280, Width - LayoutRoot.Padding.HorizontalThickness);
        int columns = phone ? 2 : 1;
        double width = phone ? Math.Floor((available - 8) / columns) : 200;
        foreach (var button in TabsPanel.Children.OfType<Button>())
        {
            button.WidthRequest = width;
            button.HeightRequest = phone ? 48 : 46;
            // On phone each button gets a right margin to separate the two columns, while the wide
            // layout only spaces buttons vertically.
            button.Margin = phone ? new Thickness(0, 0, 8, 8) : new Thickness(0, 0, 0, 8);
            button.FontSize = phone ? 12 : 13;
        }
    }

    /// <summary>
    /// Walks the visual tree recursively and tightens buttons and labels for small screens. It
    /// descends only into Layout children, ScrollView content and ContentView content; views of
    /// other container types are not visited.
    /// </summary>
    private static void PrepareAndroidControls(IView view)
    {
        if (view is Button button)
        {
            // An unset or zero font becomes 13, 16 is capped to 13, and 11 stays 11.
            button.FontSize = Math.Min(button.FontSize <= 0 ? 13 : button.FontSize, 13);
            button.Padding = new Thickness(10, 8);
            button.MinimumHeightRequest = 44;
            button.LineBreakMode = LineBreakMode.WordWrap;
        }

        if (view is Label label)
        {
            label.LineBreakMode = LineBreakMode.WordWrap;
        }

        // The type checks are separate ifs rather than else-ifs, so a view matching several of
        // them is handled by each.
        if (view is Layout layout)
        {
            foreach (var child in layout.Children)
            {
                PrepareAndroidControls(child);
            }
        }

        if (view is ScrollView scrollView && scrollView.Content is not null)
        {
            PrepareAndroidControls(scrollView.Content);
        }

        if (view is ContentView contentView && contentView.Content is not null)
        {
            PrepareAndroidControls(contentView.Content);
        }
    }

    private void NaloziPrevedeneStringe()
    {
        // The update is posted to the main thread, so it runs after this method returns. The title
        // and heading come from LocalizationService, while the buttons get fixed symbols that do
        // not depend on the language.
        MainThread.BeginInvokeOnMainThread(() =>
    {
        Title = LocalizationService.GetString("Settings.Title");
        HeadingText.Text = LocalizationService.GetString("Settings.Heading");
        SaveAllBtn.Text = "💾";
        CloseBtn.Text = "✕";

        TabIzgledBtn.Text = "🎨";
        TabArtikliMestaBtn.Text = "📦";
        TabTiskalnikiMestaBtn.Text = "🖨";
        TabMestaBtn.Text = "🍽";
        TabOpombeBtn.Text = "💬";
        TabProstoriBtn.Text = "🏠";
        TabMizeBtn.Text = "▦";
        TabFursBtn.Text = "F";
        TabSyncBtn.Text = "⟳";
        TabApiBtn.Text = "🌐";
        TabDataBtn.Text = "💾";
    });
    }

    private async Task LoadNastavitveAsync()
    {
        // All settings are fetched in one call and then read through Get with a per-key default.
        var n = await _localDb.GetAllNastavitveAsync();

        SetPicker(PosFontSize, Get(n, "PosFontSize", "16"));
        SetPicker(PosKategorijaFontSize, Get(n, "PosKategorijaFontSize", "14"));
        SetPicker(PosGumbVelikost, Get(n, "PosGumbVelikost", "Srednji"));
        SetPicker(TemaCombo, Get(n, "Tema", "Svetla"));
        // The theme is applied as soon as its picker is set, using the value now selected there.
        ThemeService.SetTheme(Selected(TemaCombo));
        // Prefers the Language key, then Jezik, then "sl". The same normalized value is set both
        // in the picker and on LocalizationService.
        var lang = Get(n, "Language", Get(n, "Jezik", "sl"));
        SetPicker(JezikCombo, NormalizeLanguage(lang));
        LocalizationService.SetLanguage(NormalizeLanguage(lang));
        PrikaziIskalnik.IsChecked = GetBool(n, "PrikaziIskalnik", true);
        ObveznaMiza.IsChecked = GetBool(n, "ObveznaMiza", true);

        RacunUsbPort.Text = Get(n, "RacunUsbPort", "");
        SetPicker(RacunPrinterTip, Get(n, "RacunPrinterTip", DefaultReceiptPrinterType()));
        SetPicker(RacunPaperWidth, Get(n, "RacunPaperWidth", "58mm"));
        SetPicker(PrintCodePage, Get(n, "PrintCodePage", "Auto"));
        RacunPrinterPort.Text = Get(n, "RacunPrinterPort", "9100");
        // Runs only after the printer type, paper, code page and port fields are filled.
        ApplyReceiptPrinterConnectionLayout();

        // Selects the saved Bluetooth printer by the RacunUsbPort value, or by RacunPrinterName
        // when RacunUsbPort is absent.
        SelectBluetoothPrinter(Get(n, "RacunUsbPort", Get(n, "RacunPrinterName", "")));
        RacunAvtomatskiTisk.IsChecked = GetBool(n, "RacunAvtomatskiTisk", true);
        PrintTestMode.IsChecked = GetBool(n, "PrintTestMode", false);

        SyncInterval.Text = Get(n, "SyncInterval", "5");
        SyncArtikli.IsChecked = GetBool(n, "SyncArtikli", true);
        SyncZaloga.IsChecked = GetBool(n, "SyncZaloga", true);
        SyncStranke.IsChecked = GetBool(n, "SyncStranke", true);
        SyncNaciniPlacil.IsChecked = GetBool(n, "SyncNaciniPlacil", true);
        SyncCeniki.IsChecked = GetBool(n, "SyncCeniki", true);
        SyncHappyHour.IsChecked = GetBool(n, "SyncHappyHour", true);
        SyncBlagajne.IsChecked = GetBool(n, "SyncBlagajne", true);
        TihiZakljucekEnabled.IsChecked = GetBool(n, "TihiZakljucekEnabled", false);
        TihiZakljucekTime.Text = Get(n, "TihiZakljucekTime", "22:00");

        // ApiBaseUrl takes precedence over ApiUrl, and the placeholder URL is used only when
        // neither key exists.
        ApiUrl.Text = Get(n, "ApiBaseUrl", Get(n, "ApiUrl", "https://api.posbackend.example"));
        ApiTimeout.Text = Get(n, "ApiTimeout", "30");
        ApiOfflineMode.IsChecked = GetBool(n, "ApiOfflineMode", false);
        SkladisceID.Text = Get(n, "SkladisceID", "1");
        LoadFursFields(n);

        StatusText.Text = "Nastavitve naložene.";
    }

    /// <summary>
    /// Several values are written under two keys each: language as Jezik and Language, the receipt
    /// target as RacunUsbPort and RacunPrinterName, and the URL as ApiUrl and ApiBaseUrl. This
    /// keeps both keys read by LoadNastavitveAsync's fallbacks in agreement. Saves run in sequence,
    /// so a failing Save stops the ones after it.
    /// </summary>
    private async Task SaveAllNastavitveAsync()
    {
        await Save("PosFontSize", Selected(PosFontSize), "Velikost pisave POS");
        await Save("PosKategorijaFontSize", Selected(PosKategorijaFontSize), "Velikost pisave kategorij");
        await Save("PosGumbVelikost", Selected(PosGumbVelikost), "Velikost POS gumba");
        await Save("Tema", Selected(TemaCombo), "Tema aplikacije");
        await Save("Jezik", Selected(JezikCombo), "Jezik aplikacije");
        await Save("Language", Selected(JezikCombo), "Izbrani jezik aplikacije");
        await Save("PrikaziIskalnik", PrikaziIskalnik.IsChecked.ToString(), "Prikaz iskalnika");
        await Save("ObveznaMiza", ObveznaMiza.IsChecked.ToString(), "Uporaba oziroma obvezna izbira mize");

        var receiptPrinterTarget = GetReceiptPrinterTarget();
        await Save("RacunUsbPort", receiptPrinterTarget, "Bluetooth ime/MAC ali IP za račun");
        await Save("RacunPrinterName", receiptPrinterTarget, "Tiskalnik računa");
        await Save("RacunPrinterTip", Selected(RacunPrinterTip), "Tip tiskalnika računa");
        await Save("RacunPaperWidth", Selected(RacunPaperWidth), "Širina papirja računa");
        await Save("PrintCodePage", Selected(PrintCodePage), "Kodna tabela za ESC/POS tisk");
        // A null text falls back to the same default that LoadNastavitveAsync uses for this key.
        await Save("RacunPrinterPort", RacunPrinterPort.Text ?? "9100", "Port tiskalnika računa");
        await Save("RacunAvtomatskiTisk", RacunAvtomatskiTisk.IsChecked.ToString(), "Avtomatski tisk računa");
        await Save("PrintTestMode", PrintTestMode.IsChecked.ToString(), "Testni način tiskanja");

        await Save("SyncInterval", SyncInterval.Text ?? "5", "Interval sinhronizacije");
        await Save("SyncArtikli", SyncArtikli.IsChecked.ToString(), "Sinhronizacija artiklov");
        await Save("SyncZaloga", SyncZaloga.IsChecked.ToString(), "Sinhronizacija zaloge");
        await Save("SyncStranke", SyncStranke.IsChecked.ToString(), "Sinhronizacija strank");
        await Save("SyncNaciniPlacil", SyncNaciniPlacil.IsChecked.ToString(), "Sinhronizacija plačil");
        await Save("SyncCeniki", SyncCeniki.IsChecked.ToString(), "Sinhronizacija cenikov");
        await Save("SyncHappyHour", SyncHappyHour.IsChecked.ToString(), "Sinhronizacija happy hour");
        await Save("SyncBlagajne", SyncBlagajne.IsChecked.ToString(), "Sinhronizacija blagajn");
        await Save("TihiZakljucekEnabled", TihiZakljucekEnabled.IsChecked.ToString(), "Tihi zaključek");
        await Save("TihiZakljucekTime", TihiZakljucekTime.Text ?? "22:00", "Ura tihega zaključka");

        await Save("ApiUrl", ApiUrl.Text ?? "https://api.posbackend.example", "API URL");
        await Save("ApiBaseUrl", ApiUrl.Text ?? "https://api.posbackend.example", "URL do backoffice API-ja");
        await Save("ApiTimeout", ApiTimeout.Text ?? "30", "API timeout");
        await Save("ApiOfflineMode", ApiOfflineMode.IsChecked.ToString(), "Offline način");

        await Save("SkladisceID", SkladisceID.Text ?? "1", "Privzeto skladišče");
        // When nothing is selected in FursOkoljePicker, "Test" is stored.
        await Save("FursSlovenijaOkolje", Selected(FursOkoljePicker, "Test"), "FURS okolje Slovenija");
    }


    private async void SaveAll_Click(object s, EventArgs e)
    {
        await SaveAllNastavitveAsync();
        // The status text changes only after every save has completed.
        StatusText.Text = "Vse nastavitve so shranjene.";
    }

    private async void Close_Click(object s, EventArgs e) => await Navigation.PopAsync();

    private async void TemaCombo_SelectionChanged(object s, EventArgs e)
    {
        // Until _loaded is set, selection changes are ignored, so they neither apply the theme nor
        // save it.
        if (!_loaded) return;
        var tema = Selected(TemaCombo);
        ThemeService.SetTheme(tema);
        ThemeService.ApplyToPage(this, true);
        await Save("Tema", tema, "Tema aplikacije");
    }

    private async void JezikCombo_SelectionChanged(object s, EventArgs e)
    {
        if (!_loaded) return;
        var lang = NormalizeLanguage(Selected(JezikCombo));
        LocalizationService.SetLanguage(lang);
        // Strings are reloaded before the theme is reapplied to the page. The language is then
        // stored under both keys, as SaveAllNastavitveAsync does.
        NaloziPrevedeneStringe();
        ThemeService.ApplyToPage(this, true);
        await Save("Jezik", lang, "Jezik aplikacije");
        await Save("Language", lang, "Izbrani jezik aplikacije");
    }

    // ================== ZAVIHKI ==================

    private void HideAllPanels()
    {
        PanelIzgled.IsVisible = false;
        PanelArtikliMesta.IsVisible = false;
        PanelTiskalnikiMesta.IsVisible = false;
        PanelMesta.IsVisible = false;
        PanelOpombe.IsVisible = false;
        PanelProstori.IsVisible = false;
        PanelMize.IsVisible = false;
        PanelFurs.IsVisible = false;
        PanelSync.IsVisible = false;
        PanelApi.IsVisible = false;
        PanelData.IsVisible = false;
    }

    /// <summary>
    /// Hiding all panels first ensures that only the requested panel stays visible.
    /// </summary>
    private void ShowPanel(View panel) { HideAllPanels(); panel.IsVisible = true; }

    private void TabIzgled_Click(object s, EventArgs e)
    {
        ShowPanel(PanelIzgled);
    }

    private async void TabArtikliMesta_Click(object s, EventArgs e)
    {
        // The panel becomes visible before its data is awaited, so it appears at once and fills in
        // when loading finishes.
        ShowPanel(PanelArtikliMesta);
        await NaloziArtikliMestaAsync();
    }

    private async void TabTiskalnikiMesta_Click(object s, EventArgs e)
    {
        ShowPanel(PanelTiskalnikiMesta);
        await NaloziTiskalnikeInMestaAsync();
    }

    private async void TabMesta_Click(object s, EventArgs e)
    {
        ShowPanel(PanelMesta);
        await LoadMestaAsync();
    }

    private async void TabProstori_Click(object s, EventArgs e)
    {
        ShowPanel(PanelProstori);
        await LoadProstoriAsync();
    }

    private async void TabMize_Click(object s, EventArgs e)
    {
        ShowPanel(PanelMize);
        await LoadMizeAsync();
    }

    private async void TabOpombe_Click(object s, EventArgs e)
    {
        ShowPanel(PanelOpombe);
        await NaloziOpombeAsync();
    }

    private async void TabFurs_Click(object s, EventArgs e)
    {
        ShowPanel(PanelFurs);
        await LoadFursAsync();
    }

    private void TabSync_Click(object s, EventArgs e) => ShowPanel(PanelSync);

    private void TabApi_Click(object s, EventArgs e) => ShowPanel(PanelApi);

    private void TabData_Click(object s, EventArgs e)
    {
        // The Data tab shows the app data directory as the database location.
        DbPathText.Text = FileSystem.AppDataDirectory;
        ShowPanel(PanelData);
    }

    // "Splošno" odpre Izgled, "Tiskalniki" odpre Tiskalniki + mesta.
    private void TabSplosno_Click(object s, EventArgs e) => TabIzgled_Click(s, e);
    private void TabTiskalniki_Click(object s, EventArgs e) => TabTiskalnikiMesta_Click(s, e);

    // ================== PROIZVODNA MESTA ==================

    private async Task LoadMestaAsync()
    {
        // The cached list is kept in _mesta, which the other sections also read.
        _mesta = await _localDb.GetProizvodnaMestaAsync();
        MestaList.ItemsSource = _mesta;
        StatusText.Text = $"Proizvodna mesta: {_mesta.Count}";
    }

    // ================== ARTIKLI + PROIZVODNA MESTA ==================

    private async Task NaloziArtikliMestaAsync()
    {
        _mesta = await _localDb.GetProizvodnaMestaAsync();
        _artikli = await _localDb.GetArtikliAsync();

        // The current filter choices are captured before the pickers get new ItemsSource lists,
        // then restored by name below.
        var filterMesto = Selected(FilterProizvodnoMesto, "Vse");
        var filterArtikel = Selected(FilterArtikel, "Vse");
        // While this flag is true, the filter handlers skip reloading. Without it, refilling the
        // pickers would call this method again from inside itself.
        _polnimFiltre = true;
        FilterProizvodnoMesto.ItemsSource = WithAll(_mesta.Select(x => x.Naziv));
        FilterArtikel.ItemsSource = WithAll(_artikli.Select(x => x.Naziv));
        SetPicker(FilterProizvodnoMesto, filterMesto);
        SetPicker(FilterArtikel, filterArtikel);
        _polnimFiltre = false;

        var poveze = await _localDb.GetArtikelProizvodnaMestaAsync();
        // Article and place names are looked up by ID. A link whose article or place is missing
        // shows a label instead, such as "Artikel 7" or "Mesto 2". The filters compare these
        // names, and "Vse" means no filtering.
        ArtikliMestaList.ItemsSource = poveze.Select(x => new ArtikelMestoRow(
            _artikli.FirstOrDefault(a => a.ArtikelID == x.ArtikelID)?.Naziv ?? $"Artikel {x.ArtikelID}",
            _mesta.FirstOrDefault(m => m.ProizvodnoMestoID == x.ProizvodnoMestoID)?.Naziv ?? $"Mesto {x.ProizvodnoMestoID}",
            x.ArtikelID,
            x.ProizvodnoMestoID))
            .Where(x => (filterMesto == "Vse" || x.MestoNaziv == filterMesto) && (filterArtikel == "Vse" || x.ArtikelNaziv == filterArtikel))
            .ToList();
        // The count shown is the number of all links, not the number of filtered rows.
        StatusText.Text = $"Povezave artiklov in mest: {poveze.Count}";
    }

    private async void FilterMesto_SelectionChanged(object s, EventArgs e) { if (!_polnimFiltre) await NaloziArtikliMestaAsync(); }
    private async void FilterArtikel_SelectionChanged(object s, EventArgs e) { if (!_polnimFiltre) await NaloziArtikliMestaAsync(); }

    // ================== TISKALNIKI + MESTA ==================

    private async Task NaloziTiskalnikeInMestaAsync()
    {
        _mesta = await _localDb.GetProizvodnaMestaAsync();
        // When no production places are stored locally, three default places with IDs 1 to 3 are
        // created and saved.
        if (!_mesta.Any())
        {
            // Ni lokalnih proizvodnih mest — vpišemo privzeta.
            _mesta = new List<ProizvodnoMestoCache>
            {
                new() { ProizvodnoMestoID = 1, Sifra = "KUH", Naziv = "Kuhinja", TipMesta = "Kuhinja", JeAktivno = true, DatumSinhronizacije = DateTime.Now },
                new() { ProizvodnoMestoID = 2, Sifra = "SAN", Naziv = "Šank", TipMesta = "Šank", JeAktivno = true, DatumSinhronizacije = DateTime.Now },
                new() { ProizvodnoMestoID = 3, Sifra = "PIZ", Naziv = "Pizza", TipMesta = "Pizza", JeAktivno = true, DatumSinhronizacije = DateTime.Now }
            };
            await _localDb.SaveProizvodnaMestaAsync(_mesta);
        }
        _tiskalniki = await _localDb.GetTiskalnikiAsync();
        MestaCombo.ItemsSource = _mesta;
        // Preselecting the first place fires MestaCombo_SelectionChanged, which loads that place's
        // printer link.
        if (MestaCombo.SelectedItem == null && _mesta.Any()) MestaCombo.SelectedItem = _mesta[0];

        var n = await _localDb.GetAllNastavitveAsync();
        RacunUsbPort.Text = Get(n, "RacunUsbPort", Get(n, "RacunPrinterName", ""));
        SetPicker(RacunPrinterTip, Get(n, "RacunPrinterTip", DefaultReceiptPrinterType()));
        SetPicker(RacunPaperWidth, Get(n, "RacunPaperWidth", "58mm"));
        SetPicker(PrintCodePage, Get(n, "PrintCodePage", "Auto"));
        RacunPrinterPort.Text = Get(n, "RacunPrinterPort", "9100");
        ApplyReceiptPrinterConnectionLayout();
        // Receipt printer fields are reloaded from storage here as well, in the same way as in
        // LoadNastavitveAsync.
        SelectBluetoothPrinter(Get(n, "RacunUsbPort", Get(n, "RacunPrinterName", "")));
        var target = GetReceiptPrinterTarget();
        // The status either asks for a printer of the default type or shows the current target.
        StatusText.Text = string.IsNullOrWhiteSpace(target) ? "Nastavi " + DefaultReceiptPrinterType() + " tiskalnik za račun." : "Tiskalnik računa: " + target;
        await OsveziPovezaveGridAsync();
    }

    private void PovezavaCombo_SelectionChanged(object s, EventArgs e)
    {
        // The comparison ignores case, and only the TCP/IP connection shows the port field.
        bool tcp = Selected(PovezavaCombo).Equals("TCP/IP", StringComparison.OrdinalIgnoreCase);
        TcpPort.IsVisible = tcp;
    }

    private async void MestaCombo_SelectionChanged(object s, EventArgs e)
    {
        await NaloziPovezavoZaMestoAsync();
    }

    private async Task NaloziPovezavoZaMestoAsync()
    {
        // Nothing happens unless the selected item is a production place.
        if (MestaCombo.SelectedItem is not ProizvodnoMestoCache m) return;
        // Only the first printer assigned to the place is used.
        var t = (await _localDb.GetTiskalnikiZaProizvodnoMestoAsync(m.ProizvodnoMestoID)).FirstOrDefault();
        // When no printer is assigned, the connection fields keep their previous values.
        if (t == null) return;
        if (string.Equals(t.TipTiskalnika, "TCP/IP", StringComparison.OrdinalIgnoreCase))
        {
            SetPicker(PovezavaCombo, "TCP/IP");
            TcpIP.Text = t.IpNaslov ?? "";
            TcpPort.Text = t.Port?.ToString() ?? "9100";
        }
        else
        {
            SetPicker(PovezavaCombo, "Bluetooth");
            // For Bluetooth the address field holds the printer's UsbPort, or its name when
            // UsbPort is null, and the port is cleared.
            TcpIP.Text = t.UsbPort ?? t.Naziv ?? "";
            TcpPort.Text = "";
        }
        // The handler is called directly so that the port field's visibility matches the
        // connection chosen here.
        PovezavaCombo_SelectionChanged(PovezavaCombo, EventArgs.Empty);
    }
}
