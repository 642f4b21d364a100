/*
 * Backs the settings page panels: linking a production place to a printer, maintaining rooms,
 * tables and note templates, running syncs, showing FURS fiscal settings and choosing the receipt
 * printer. Each handler reads its input controls, writes through _localDb or calls _syncService or
 * _apiService, then reloads the affected list and reports on StatusText. Table pickers index into
 * _prostori, so LoadProstoriComboAsync refreshes that list and both room combos together.
 * Bluetooth selection keeps BluetoothPrinterPicker and the RacunUsbPort text in step, and the text
 * stays the fallback target when nothing is picked.
 */
using LorlaNex.Models;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace BrileNix.Pages;

public partial class NastavitvePage
{
    /// <summary>
    /// Reuses an existing printer whose Naziv equals the composed name or whose IpNaslov equals the
    /// entered target; otherwise it creates a new one. It then links that printer to the selected
    /// production place and refreshes the link grid.
    /// </summary>
    private async void ShraniPovezavo_Click(object sender, EventArgs e)
    {
        if (MestaCombo.SelectedItem is not ProizvodnoMestoCache mesto)
        {
            await DisplayAlert("Tiskalnik", "Izberi proizvodno mesto.", "OK");
            return;
        }

        var tip = Selected(PovezavaCombo);
        var jeTcp = tip.Equals("TCP/IP", StringComparison.OrdinalIgnoreCase);
        var target = jeTcp ? TcpIP.Text?.Trim() : TcpIP.Text?.Trim();
        if (string.IsNullOrWhiteSpace(target))
        {
            await DisplayAlert("Tiskalnik", jeTcp ? "Vnesi IP naslov tiskalnika." : "Vnesi Bluetooth ime ali MAC naslov.", "OK");
            return;
        }

        // A port that does not parse falls back to 9100, e.g. "abc" gives 9100 and "9101" gives
        // 9101. The port is only stored for TCP.
        var port = int.TryParse(TcpPort.Text, out var p) ? p : 9100;
        var naziv = jeTcp ? $"TCP/{target}:{port}" : target;
        var tiskalniki = await _localDb.GetTiskalnikiAsync();
        var tiskalnik = tiskalniki.FirstOrDefault(t =>
            string.Equals(t.Naziv, naziv, StringComparison.OrdinalIgnoreCase) ||
            (!string.IsNullOrWhiteSpace(t.IpNaslov) && string.Equals(t.IpNaslov, target, StringComparison.OrdinalIgnoreCase)));

        if (tiskalnik == null)
        {
            // New IDs start at 100000 and continue above the highest existing ID, e.g. a max of
            // 100003 gives 100004 and a max of 57 gives 100000.
            tiskalnik = new TiskalnikCache
            {
                TiskalnikID = tiskalniki.Any() ? Math.Max(100000, tiskalniki.Max(t => t.TiskalnikID) + 1) : 100000
            };
            // The new record joins the loaded list because SaveTiskalnikiAsync is given the whole
            // list.
            tiskalniki.Add(tiskalnik);
        }

        tiskalnik.Naziv = naziv;
        tiskalnik.TipTiskalnika = jeTcp ? "TCP/IP" : "Bluetooth";
        // A Bluetooth target is kept in UsbPort with the IP cleared and the port null.
        // OsveziPovezaveGridAsync reads these same fields back.
        tiskalnik.IpNaslov = jeTcp ? target : "";
        tiskalnik.Port = jeTcp ? port : null;
        tiskalnik.UsbPort = jeTcp ? "" : target;
        tiskalnik.JeAktiven = true;
        tiskalnik.DatumSinhronizacije = DateTime.Now;
        // The printer list is written before the link row that refers to its TiskalnikID.
        await _localDb.SaveTiskalnikiAsync(tiskalniki);
        await _localDb.SaveProizvodnoMestoTiskalnikAsync(mesto.ProizvodnoMestoID, tiskalnik.TiskalnikID, true);
        await OsveziPovezaveGridAsync();
        StatusText.Text = "Povezava shranjena: " + mesto.Naziv + " → " + naziv;
    }

    /// <summary>
    /// Joins each link row in memory with the place and printer lists. A missing place shows as
    /// "Mesto {id}" and a missing printer as "-".
    /// </summary>
    private async Task OsveziPovezaveGridAsync()
    {
        var povezave = await _localDb.GetProizvodnaMestaTiskalnikiAsync();
        var mesta = await _localDb.GetProizvodnaMestaAsync();
        var tiskalniki = await _localDb.GetTiskalnikiAsync();
        PovezaveList.ItemsSource = povezave.Select(p =>
        {
            var mesto = mesta.FirstOrDefault(x => x.ProizvodnoMestoID == p.ProizvodnoMestoID);
            var tis = tiskalniki.FirstOrDefault(x => x.TiskalnikID == p.TiskalnikID);
            // TCP printers show IP:port, using 9100 when the port is null. Other printers show
            // UsbPort, then Naziv, then "-".
            var target = string.Equals(tis?.TipTiskalnika, "TCP/IP", StringComparison.OrdinalIgnoreCase)
                ? $"{tis!.IpNaslov}:{tis.Port ?? 9100}"
                : tis?.UsbPort ?? tis?.Naziv ?? "-";
            return new PovezavaRow(p.ID, mesto?.Naziv ?? $"Mesto {p.ProizvodnoMestoID}", target, tis?.TipTiskalnika ?? "-");
        }).ToList();
    }

    private async void OsveziMesta_Click(object sender, EventArgs e)
    {
        await LoadMestaAsync();
    }

    private async Task LoadProstoriAsync()
    {
        var prijava = await _localDb.GetPrijavaAsync();
        // Without a stored login, rooms are loaded for PoslovalnicaID 0.
        _prostori = await _localDb.GetProstoriAsync(prijava?.PoslovalnicaID ?? 0);
        ProstoriList.ItemsSource = _prostori;
        await LoadProstoriComboAsync();
        StatusText.Text = $"Prostori: {_prostori.Count}";
    }

    /// <summary>
    /// Reloads _prostori and fills both room combos. The filter combo gets "Vse" at index 0, so
    /// filter index i is read as _prostori[i-1].
    /// </summary>
    private async Task LoadProstoriComboAsync()
    {
        var prijava = await _localDb.GetPrijavaAsync();
        _prostori = await _localDb.GetProstoriAsync(prijava?.PoslovalnicaID ?? 0);
        var names = _prostori.Select(x => x.Naziv).ToList();
        NovaMizaProstor.ItemsSource = names;
        MizeFilterProstor.ItemsSource = WithAll(names);
        // Defaults are set only when nothing is selected yet, so an existing choice survives a
        // reload.
        if (NovaMizaProstor.SelectedIndex < 0 && _prostori.Count > 0) NovaMizaProstor.SelectedIndex = 0;
        if (MizeFilterProstor.SelectedIndex < 0) MizeFilterProstor.SelectedIndex = 0;
    }

    private async void DodajProstor_Click(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(NovProstorNaziv.Text))
        {
            await DisplayAlert("Prostori", "Vnesi naziv prostora.", "OK");
            return;
        }

        var prijava = await _localDb.GetPrijavaAsync();
        await _localDb.SaveProstorAsync(new Prostor
        {
            PoslovalnicaID = prijava?.PoslovalnicaID ?? 0,
            Naziv = NovProstorNaziv.Text.Trim(),
            TipProstora = Selected(NovProstorTip),
            VrstniRed = _prostori.Count + 1
        });
        NovProstorNaziv.Text = "";
        await LoadProstoriAsync();
    }

    private async Task LoadMizeAsync()
    {
        // The combos and _prostori are refreshed first so the filter index below maps onto the
        // current room list.
        await LoadProstoriComboAsync();
        var prijava = await _localDb.GetPrijavaAsync();
        _mize = await _localDb.GetAllMizeAsync(prijava?.PoslovalnicaID ?? 0);
        // Index 0 is "Vse" and keeps all tables. For example, index 2 filters by _prostori[1].
        if (MizeFilterProstor.SelectedIndex > 0)
        {
            var p = _prostori[MizeFilterProstor.SelectedIndex - 1];
            _mize = _mize.Where(x => x.ProstorID == p.ProstorID).ToList();
        }
        MizeList.ItemsSource = _mize.Select(x => new MizaRow(
            x.MizaID,
            x.Oznaka,
            _prostori.FirstOrDefault(p => p.ProstorID == x.ProstorID)?.Naziv ?? "",
            x.Kapaciteta)).ToList();
        StatusText.Text = $"Mize: {_mize.Count}";
    }

    private async void MizeFilterProstor_SelectionChanged(object sender, EventArgs e)
    {
        await LoadMizeAsync();
    }

    private async void DodajMizo_Click(object sender, EventArgs e)
    {
        if (NovaMizaProstor.SelectedIndex < 0 || string.IsNullOrWhiteSpace(NovaMizaOznaka.Text))
        {
            await DisplayAlert("Mize", "Izberi prostor in vnesi oznako mize.", "OK");
            return;
        }
        var prijava = await _localDb.GetPrijavaAsync();
        // NovaMizaProstor lists rooms in _prostori order, so its index is used directly.
        var prostor = _prostori[NovaMizaProstor.SelectedIndex];
        // A failed parse leaves kap at 0, and any capacity of 0 or below is stored as 4.
        _ = int.TryParse(NovaMizaKapaciteta.Text, out var kap);
        await _localDb.SaveMizaAsync(new Miza
        {
            PoslovalnicaID = prijava?.PoslovalnicaID ?? 0,
            ProstorID = prostor.ProstorID,
            Oznaka = NovaMizaOznaka.Text.Trim(),
            Kapaciteta = kap <= 0 ? 4 : kap,
            Status = "Prosto"
        });
        NovaMizaOznaka.Text = "";
        NovaMizaKapaciteta.Text = "";
        await LoadMizeAsync();
    }

    /// <summary>
    /// Saves eight tables labelled "1" to "8", each with capacity 4, into the first loaded room.
    /// </summary>
    private async void GenerirajTestneMize_Click(object sender, EventArgs e)
    {
        await LoadProstoriComboAsync();
        if (_prostori.Count == 0)
        {
            await DisplayAlert("Mize", "Najprej dodaj prostor.", "OK");
            return;
        }
        var prijava = await _localDb.GetPrijavaAsync();
        for (int i = 1; i <= 8; i++)
        {
            await _localDb.SaveMizaAsync(new Miza
            {
                PoslovalnicaID = prijava?.PoslovalnicaID ?? 0,
                ProstorID = _prostori[0].ProstorID,
                Oznaka = i.ToString(),
                Kapaciteta = 4,
                Status = "Prosto"
            });
        }
        await LoadMizeAsync();
    }

    private async Task NaloziOpombeAsync()
    {
        var filter = Selected(OpombeFilter, "Vse");
        // "Vse" is sent as null, meaning no category filter.
        var opombe = await _localDb.GetOpombeAsync(filter == "Vse" ? null : filter);
        OpombeList.ItemsSource = opombe;
        StatusText.Text = $"Opombe: {opombe.Count}";
    }

    private async void DodajOpombo_Click(object sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(NovaOpombaNaziv.Text))
        {
            await DisplayAlert("Opombe", "Vnesi naziv opombe.", "OK");
            return;
        }
        await _localDb.AddOpomboAsync(new OpombaPredloga
        {
            Naziv = NovaOpombaNaziv.Text.Trim(),
            Kategorija = Selected(NovaOpombaKategorija),
            Aktivno = true
        });
        NovaOpombaNaziv.Text = "";
        await NaloziOpombeAsync();
    }

    private async void OpombeFilter_SelectionChanged(object sender, EventArgs e)
    {
        await NaloziOpombeAsync();
    }

    private async void SyncNow_Click(object sender, EventArgs e)
    {
        var prijava = await _localDb.GetPrijavaAsync();
        // When no login is stored, 0 is passed for both IDs.
        var res = await _syncService.SyncAllAsync(prijava?.RacunID ?? 0, prijava?.PoslovalnicaID ?? 0);
        StatusText.Text = res.Success ? res.Message : res.ErrorMessage;
    }

    private async void SyncNarocila_Click(object sender, EventArgs e)
    {
        var result = await _syncService.SyncNarocilaAsync();
        StatusText.Text = result.Success ? result.Message : result.ErrorMessage;
    }

    private async Task LoadFursAsync()
    {
        LoadFursFields(await _localDb.GetAllNastavitveAsync());
        StatusText.Text = "FURS nastavitve naložene.";
    }

    /// <summary>
    /// Copies stored setting values into the fields, with a default for each key. The certificate
    /// content itself is not shown, only "Da" or "Ne" for whether its base64 value is present.
    /// </summary>
    private void LoadFursFields(Dictionary<string, string> n)
    {
        FursAktivno.Text = Get(n, "FursSlovenijaAktivno", "False");
        SetPicker(FursOkoljePicker, Get(n, "FursSlovenijaOkolje", "Test"));
        FursDavcna.Text = Get(n, "FursSlovenijaDavcna", "");
        FursNacinStevilcenja.Text = Get(n, "FursSlovenijaNacinStevilcenja", "");
        FursPoslovniProstor.Text = Get(n, "FursSlovenijaPoslovniProstor", "");
        FursNaprava.Text = Get(n, "FursSlovenijaNaprava", "");
        FursCertThumbprint.Text = Get(n, "FursSlovenijaCertifikatThumbprint", "");
        FursCertSubject.Text = Get(n, "FursSlovenijaCertifikatSubject", "");
        FursCertVeljaOd.Text = FormatDate(Get(n, "FursSlovenijaCertifikatVeljaOd", ""));
        FursCertVeljaDo.Text = FormatDate(Get(n, "FursSlovenijaCertifikatVeljaDo", ""));
        FursCertPrenesen.Text = string.IsNullOrWhiteSpace(Get(n, "FursSlovenijaCertifikatP12Base64", "")) ? "Ne" : "Da";
        FursNaknadno.Text = Get(n, "FursSlovenijaNaknadnoPotrjevanje", "False");
    }

    private async void SyncFurs_Click(object sender, EventArgs e)
    {
        var prijava = await _localDb.GetPrijavaAsync();
        // Both IDs are passed as nullable values, so no login gives nulls here rather than 0.
        var result = await _syncService.SyncFiskalizacijaSlovenijaAsync(prijava?.PoslovalnicaID, prijava?.BlagajnaID);
        if (!result.Success)
        {
            StatusText.Text = result.ErrorMessage ?? "FURS prenos ni uspel.";
            return;
        }

        // The fields are reloaded first, so the final status is the sync message instead of the
        // text set by LoadFursAsync.
        await LoadFursAsync();
        StatusText.Text = result.Message ?? "FURS nastavitve so prenesene iz API-ja.";
    }

    private async void ShowSyncLog_Click(object sender, EventArgs e)
    {
        await DisplayAlert("Sync log", "Sync log je shranjen v lokalni SQLite bazi.", "OK");
    }

    private async void TestApi_Click(object sender, EventArgs e)
    {
        // The base URL is taken from the field before the check, using an empty string when it is
        // null.
        _apiService.SetBaseUrl(ApiUrl.Text ?? "");
        var ok = await _apiService.CheckConnectionAsync();
        ApiStatusText.Text = ok ? "API povezava deluje." : "API povezava ni uspela.";
    }

    private async void TestToken_Click(object sender, EventArgs e)
    {
        var prijava = await _localDb.GetPrijavaAsync();
        // Checks only the JePrijavljen flag of the stored login; no server call is made.
        ApiStatusText.Text = prijava?.JePrijavljen == true ? "Token je veljaven." : "Token ni veljaven ali manjka.";
    }

    private async void ClearData_Click(object sender, EventArgs e)
    {
        // The dialog returns true only for "Da", so "Ne" leaves the data untouched.
        if (!await DisplayAlert("Počisti podatke", "Ali res želiš pobrisati lokalne podatke?", "Da", "Ne"))
            return;
        await _localDb.ClearAllDataAsync();
        StatusText.Text = "Lokalni podatki so počiščeni.";
    }

    private async void OpenDbFolder_Click(object sender, EventArgs e)
    {
        await DisplayAlert("Mapa baze", FileSystem.AppDataDirectory, "OK");
    }

    private async Task Save(string key, string value, string description)
    {
        await _localDb.SaveNastavitevAsync(key, value, description);
    }

    private static string Get(Dictionary<string, string> values, string key, string fallback)
        => values.TryGetValue(key, out var v) ? v : fallback;

    private static bool GetBool(Dictionary<string, string> values, string key, bool fallback)
        => bool.TryParse(Get(values, key, fallback.ToString()), out var b) ? b : fallback;

    private static string Selected(Picker picker)
        => picker.SelectedItem?.ToString() ?? "";

    /// <summary>
    /// A blank or missing selection returns the fallback.
    /// </summary>
    private static string Selected(Picker picker, string fallback)
    {
        var value = Selected(picker);
        return string.IsNullOrWhiteSpace(value) ? fallback : value;
    }

    private static void SetPicker(Picker picker, string value)
    {
        // Items are compared case-insensitively by their ToString text. When nothing matches, the
        // current selection is left unchanged.
        var items = picker.ItemsSource?.Cast<object>().Select(x => x.ToString()!).ToList() ?? new List<string>();
        var index = items.FindIndex(x => string.Equals(x, value, StringComparison.OrdinalIgnoreCase));
        if (index >= 0) picker.SelectedIndex = index;
    }

    private static string DefaultReceiptPrinterType()
        => "Bluetooth";

    private static List<string> ReceiptPrinterTypes()
        => new() { "Bluetooth", "TCP/IP" };

    private static List<string> PrinterConnectionTypes()
        => new() { "TCP/IP", "Bluetooth" };

    private static string NormalizeLanguage(string value)
    {
        // Keeps the part before '-' or '_' in lower case and allows only sl, mk and sq. For
        // example, "sl-SI" gives "sl", "MK_mk" gives "mk", and "en-US" or a blank value gives
        // "sl".
        var code = string.IsNullOrWhiteSpace(value) ? "sl" : value.Split('-', '_')[0].ToLowerInvariant();
        return code is "sl" or "mk" or "sq" ? code : "sl";
    }

    private static string FormatDate(string value)
    {
        // Text that does not parse as a date is returned unchanged, e.g. "" stays "". Parsing uses
        // the current culture.
        if (!DateTime.TryParse(value, out var date)) return value;
        return date.ToString("dd.MM.yyyy");
    }

    private static List<string> WithAll(IEnumerable<string> values)
        => new[] { "Vse" }.Concat(values.Where(x => !string.IsNullOrWhiteSpace(x))).ToList();

    /// <summary>
    /// Loads the bonded Bluetooth printers. It preselects the one matching selectedTarget, or else
    /// the only device when exactly one exists and nothing is selected. The status is updated only
    /// when the receipt printer type is Bluetooth.
    /// </summary>
    private async Task NaloziBluetoothTiskalnikeAsync(string? selectedTarget = null)
    {
        _bluetoothPrinters = await RawPrintTransport.GetBondedBluetoothPrintersAsync();
        BluetoothPrinterPicker.ItemsSource = _bluetoothPrinters;

        if (!string.IsNullOrWhiteSpace(selectedTarget))
        {
            SelectBluetoothPrinter(selectedTarget);
        }
        else if (BluetoothPrinterPicker.SelectedItem == null && _bluetoothPrinters.Count == 1)
        {
            BluetoothPrinterPicker.SelectedItem = _bluetoothPrinters[0];
            RacunUsbPort.Text = _bluetoothPrinters[0].Target;
        }

        if (Selected(RacunPrinterTip).Equals("Bluetooth", StringComparison.OrdinalIgnoreCase))
        {
            StatusText.Text = _bluetoothPrinters.Count == 0
                ? "Ni najdenih sparjenih Bluetooth tiskalnikov. Najprej spari tiskalnik v Android nastavitvah."
                : $"Najdenih Bluetooth naprav: {_bluetoothPrinters.Count}";
        }
    }

    private void SelectBluetoothPrinter(string target)
    {
        if (string.IsNullOrWhiteSpace(target) || _bluetoothPrinters.Count == 0) return;
        // A device matches on Address, Name or DisplayName, ignoring case. With no match, the
        // picker and the text field keep their values.
        var item = _bluetoothPrinters.FirstOrDefault(p =>
            string.Equals(p.Address, target, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(p.Name, target, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(p.DisplayName, target, StringComparison.OrdinalIgnoreCase));
        if (item != null)
        {
            BluetoothPrinterPicker.SelectedItem = item;
            RacunUsbPort.Text = item.Target;
        }
    }

    private string GetReceiptPrinterTarget()
    {
        // A picked Bluetooth device supplies its Target. Otherwise the typed text is used, which
        // covers TCP and manually entered Bluetooth targets.
        if (Selected(RacunPrinterTip).Equals("Bluetooth", StringComparison.OrdinalIgnoreCase) &&
            BluetoothPrinterPicker.SelectedItem is RawPrintTransport.BluetoothPrinterInfo item)
        {
            return item.Target;
        }

        return RacunUsbPort.Text?.Trim() ?? "";
    }

    private void ApplyReceiptPrinterConnectionLayout()
    {
        var isTcp = Selected(RacunPrinterTip).Equals("TCP/IP", StringComparison.OrdinalIgnoreCase);
        // TCP shows the IP and port fields; Bluetooth shows the device picker panel instead.
        BluetoothPrinterPanel.IsVisible = !isTcp;
        RacunUsbPort.IsVisible = isTcp;
        RacunPrinterPort.IsVisible = isTcp;
        RacunUsbPort.Placeholder = isTcp
            ? "LAN IP tiskalnika računa, npr. 192.168.1.50"
            : "Bluetooth ime/MAC tiskalnika računa";
    }

    private async void OsveziBluetoothTiskalnike_Click(object sender, EventArgs e)
    {
        // The current text is passed so the refreshed list reselects the same device.
        await NaloziBluetoothTiskalnikeAsync(RacunUsbPort.Text);
    }

    private void BluetoothPrinterPicker_SelectionChanged(object sender, EventArgs e)
    {
        if (BluetoothPrinterPicker.SelectedItem is RawPrintTransport.BluetoothPrinterInfo item)
        {
            RacunUsbPort.Text = item.Target;
            StatusText.Text = "Izbran Bluetooth tiskalnik: " + item.DisplayName;
        }
    }

    private void RacunPrinterTip_SelectionChanged(object sender, EventArgs e)
    {
        ApplyReceiptPrinterConnectionLayout();
    }
}
