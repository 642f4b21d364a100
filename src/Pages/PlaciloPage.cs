/*
 * Runs the payment screen for the order currently selected in local settings. When the page
 * appears it loads that order, its items and the customer, sums the item totals into the amount
 * due and lists the payment methods. The user then adds at most one amount per payment method,
 * each capped at the remaining balance, and the summary labels are recalculated after every
 * change. Finishing requires the payments to equal the amount due exactly. It prints the order if
 * needed, syncs orders, sends the receipt data, stores the payments locally, frees the table,
 * clears the current-order settings and calls ReturnToTableSelectionAsync.
 */
using LorlaNex.Models;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace BrileNix.Pages;

public partial class PlaciloPage : PosContentPage
{
    /// <summary>
    /// One added payment. NacinPlacilaID is the key used to remove a row, and this page always sets
    /// ReferencnaStevilka to an empty string.
    /// </summary>
    private sealed record PlaciloRow(int NacinPlacilaID, string Naziv, decimal Znesek, string ReferencnaStevilka);

    private readonly ILocalDbService _localDb;
    private readonly IRacunService _racunService;
    private readonly IPrintService _printService;
    private readonly ISyncService _syncService;
    /// <summary>
    /// Payments added so far. JeNacinPlacilaZeDodan keeps each method, by ID or by name, in here at
    /// most once.
    /// </summary>
    private readonly List<PlaciloRow> _placila = new();
    /// <summary>
    /// Amount due. It is set from the item sum on load and is overwritten by any parsable edit of
    /// the amount field.
    /// </summary>
    private decimal _skupaj;
    /// <summary>
    /// Null when the setting is missing, not numeric or not positive; finishing then refuses to
    /// proceed.
    /// </summary>
    private int? _narociloLocalId;
    private NarociloLokalno? _narocilo;
    private List<NarociloPostavkaLokalno> _postavke = new();
    private int? _strankaId;
    /// <summary>
    /// Last applied layout mode, compared on resize so the grid is only rebuilt when the mode
    /// changes.
    /// </summary>
    private bool _placiloPhoneLayout;
    /// <summary>
    /// Re-entrancy guard so a double tap cannot finish the same payment twice.
    /// </summary>
    private bool _zakljucujem;

    public PlaciloPage(ILocalDbService localDb, IRacunService racunService, IPrintService printService, ISyncService syncService)
    {
        _localDb = localDb;
        _racunService = racunService;
        _printService = printService;
        _syncService = syncService;
        InitializeComponent();
        // Fills placeholder labels before any data loads; the layout call here returns early
        // because the page has no width yet.
        PlaciloWindow_Loaded();
        // Re-evaluates the layout on every resize; the method itself skips work when nothing
        // changed.
        SizeChanged += (_, _) => ApplyPlaciloResponsiveLayout();
    }

    /// <summary>
    /// The summary is refreshed last, so it reflects the amount due that NaloziNarociloAsync has
    /// just computed.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await NaloziNarociloAsync();
        await NaloziNacinePlacilAsync();
        OsveziPovzetek();
    }

    private void PlaciloWindow_Loaded()
    {
        HeadingText.Text = "Plačilo";
        SkupajText.Text = "0.00 EUR";
        PreostanekText.Text = "0.00 EUR";
        PlacanoText.Text = "0.00 EUR";
        ApplyPlaciloResponsiveLayout();
    }

    private void ApplyPlaciloResponsiveLayout()
    {
        // Width is not positive until the page has been laid out, so there is nothing to size
        // against yet.
        if (Width <= 0)
        {
            return;
        }

        // Below 760 units the panels stack; for example, 700 gives the phone layout and 1024 gives
        // three columns.
        bool usePhoneLayout = Width < 760;
        // The grid is rebuilt even with an unchanged mode while the grid still has no width. This
        // covers the first measured pass, where the default false already equals a wide layout.
        if (_placiloPhoneLayout == usePhoneLayout && PlaciloBodyGrid.Width > 0)
        {
            return;
        }

        _placiloPhoneLayout = usePhoneLayout;
        PlaciloBodyGrid.ColumnDefinitions.Clear();
        PlaciloBodyGrid.RowDefinitions.Clear();

        if (usePhoneLayout)
        {
            PlaciloBodyGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            PlaciloBodyGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            PlaciloBodyGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            PlaciloBodyGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            PlaciloBodyGrid.ColumnSpacing = 0;

            Grid.SetColumn(ZnesekPanel, 0);
            Grid.SetRow(ZnesekPanel, 0);
            Grid.SetColumn(NaciniPanel, 0);
            Grid.SetRow(NaciniPanel, 1);
            Grid.SetColumn(DodanaPlacilaPanel, 0);
            Grid.SetRow(DodanaPlacilaPanel, 2);
            NaciniPlacilList.HeightRequest = 230;
            PlacilaList.HeightRequest = 230;
            HeadingText.FontSize = 22;
        }
        else
        {
            // The columns share width in the ratio 1.05 : 1.15 : 1.2. For example, 340 units left
            // after spacing split into 105, 115 and 120.
            PlaciloBodyGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1.05, GridUnitType.Star)));
            PlaciloBodyGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1.15, GridUnitType.Star)));
            PlaciloBodyGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1.2, GridUnitType.Star)));
            PlaciloBodyGrid.ColumnSpacing = 14;

            Grid.SetColumn(ZnesekPanel, 0);
            Grid.SetRow(ZnesekPanel, 0);
            Grid.SetColumn(NaciniPanel, 1);
            Grid.SetRow(NaciniPanel, 0);
            Grid.SetColumn(DodanaPlacilaPanel, 2);
            Grid.SetRow(DodanaPlacilaPanel, 0);
            NaciniPlacilList.HeightRequest = 260;
            PlacilaList.HeightRequest = 260;
            HeadingText.FontSize = 26;
        }
    }

    private async Task NaloziNacinePlacilAsync()
    {
        // Called before every query, since this method can also run on its own from the reload
        // button.
        await _localDb.InitializeAsync();
        var nacini = await _localDb.GetNaciniPlacilAsync();
        NaciniPlacilList.ItemsSource = nacini;
        // The first method is preselected only when nothing is selected, so the add button works
        // without an explicit choice.
        if (nacini.Count > 0 && NaciniPlacilList.SelectedItem == null)
        {
            NaciniPlacilList.SelectedItem = nacini[0];
        }

        StatusText.Text = nacini.Count == 0 ? "Ni načinov plačil." : $"Načini plačil: {nacini.Count}";
    }

    private async void LoadPayments_Click(object sender, EventArgs e)
    {
        await NaloziNacinePlacilAsync();
    }

    private async Task NaloziNarociloAsync()
    {
        await _localDb.InitializeAsync();
        var currentNarociloId = await _localDb.GetNastavitevAsync("CurrentNarociloID");
        // A missing, non-numeric, zero or negative ID leaves no order loaded and returns before
        // any item is read.
        _narociloLocalId = int.TryParse(currentNarociloId, out var id) && id > 0 ? id : null;
        if (_narociloLocalId == null)
        {
            StatusText.Text = "Ni izbranega naročila.";
            return;
        }

        _narocilo = await _localDb.GetNarociloAsync(_narociloLocalId.Value);
        _postavke = await _localDb.GetNarociloPostavkeAsync(_narociloLocalId.Value);
        var currentStrankaId = await _localDb.GetNastavitevAsync("CurrentStrankaID");
        _strankaId = int.TryParse(currentStrankaId, out var sid) && sid > 0 ? sid : null;
        // Amount due is the sum of item totals. For example, items of 4.50 and 3.20 give 7.70,
        // shown as "7.70".
        _skupaj = _postavke.Sum(x => x.Skupaj);
        ZnesekText.Text = _skupaj.ToString("F2");

        // An empty default means the customer part of the heading is dropped when no customer is
        // set.
        var strankaNaziv = await _localDb.GetNastavitevAsync("CurrentStrankaNaziv", "");
        HeadingText.Text = string.IsNullOrWhiteSpace(strankaNaziv)
            ? $"Plačilo - miza {_narocilo?.MizaOznaka ?? "-"}"
            : $"Plačilo - miza {_narocilo?.MizaOznaka ?? "-"} | {strankaNaziv}";
    }

    private void ZnesekText_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Parses with the current culture, unlike TryParseDecimal. Unparsable text leaves the
        // amount due unchanged.
        if (decimal.TryParse(e.NewTextValue, out var znesek))
        {
            _skupaj = znesek;
            OsveziPovzetek();
        }
    }

    private async void DodajPlacilo_Click(object sender, EventArgs e)
    {
        if (NaciniPlacilList.SelectedItem is not NacinPlacilaCache nacin)
        {
            StatusText.Text = "Izberi način plačila.";
            return;
        }

        // Remaining balance is the amount due minus everything already added.
        var preostanek = _skupaj - _placila.Sum(x => x.Znesek);
        if (preostanek <= 0)
        {
            await DisplayAlert("Plačilo", "Račun je že v celoti plačan.", "OK");
            return;
        }

        // Blocks a second entry for the same method; the user must remove the existing row first.
        if (JeNacinPlacilaZeDodan(nacin))
        {
            await DisplayAlert("Plačilo", $"Način plačila '{nacin.Naziv}' je že dodan. Najprej ga odstrani ali izberi drug način plačila.", "OK");
            return;
        }

        // The prompt is prefilled with the remaining balance. Cancelling returns null, which the
        // next check treats as a silent exit.
        var vnos = await DisplayPromptAsync("Plačilo",
            $"Vnesi znesek za {nacin.Naziv}. Preostanek: {preostanek:F2} EUR",
            "Dodaj", "Prekliči", keyboard: Keyboard.Numeric, initialValue: preostanek.ToString("F2"));
        if (string.IsNullOrWhiteSpace(vnos))
        {
            return;
        }

        // TryParseDecimal accepts a comma as the decimal mark; zero, negative or unparsable input
        // is rejected.
        if (!TryParseDecimal(vnos, out var znesekPlacila) || znesekPlacila <= 0)
        {
            await DisplayAlert("Plačilo", "Znesek plačila mora biti večji od 0.", "OK");
            return;
        }

        // Both values are rounded before the comparison. For example, a remaining 7.704 becomes
        // 7.70, so entering 7.70 is accepted.
        znesekPlacila = Math.Round(znesekPlacila, 2);
        preostanek = Math.Round(preostanek, 2);

        if (znesekPlacila > preostanek)
        {
            await DisplayAlert("Plačilo", $"Znesek plačila ne sme biti večji od preostanka računa ({preostanek:F2} EUR).", "OK");
            return;
        }

        _placila.Add(new PlaciloRow(nacin.NacinPlacilaID, nacin.Naziv, znesekPlacila, ""));
        // Clearing the source first makes the list re-read the same List instance, which raises no
        // change notifications.
        PlacilaList.ItemsSource = null;
        PlacilaList.ItemsSource = _placila;
        OsveziPovzetek();
    }

    /// <summary>
    /// The button's CommandParameter must be the int method ID. Only the first row with that ID is
    /// removed, and a missing row just refreshes.
    /// </summary>
    private void OdstraniPlacilo_Click(object sender, EventArgs e)
    {
        if (sender is not Button button || button.CommandParameter is not int id)
        {
            return;
        }

        var row = _placila.FirstOrDefault(x => x.NacinPlacilaID == id);
        if (row != null)
        {
            _placila.Remove(row);
        }

        PlacilaList.ItemsSource = null;
        PlacilaList.ItemsSource = _placila;
        OsveziPovzetek();
    }

    private async void ZakljuciPlacilo_Click(object sender, EventArgs e)
    {
        // Ignores taps while a finish is still in progress.
        if (_zakljucujem) return;
        _zakljucujem = true;
        try
        {
            if (_narocilo == null || _narociloLocalId == null || _postavke.Count == 0)
            {
                await DisplayAlert("Plačilo", "Ni aktivnega naročila za plačilo.", "OK");
                return;
            }

            if (_placila.Count == 0)
            {
                await DisplayAlert("Plačilo", "Dodaj vsaj en način plačila.", "OK");
                return;
            }

            // The totals must match exactly. For example, with 10.00 due, 9.99 paid is reported as
            // 0.01 missing, and 10.01 is rejected as too much.
            var placanoSkupaj = _placila.Sum(x => x.Znesek);
            if (placanoSkupaj < _skupaj)
            {
                await DisplayAlert("Plačilo", $"Plačano je premalo. Manjka: {_skupaj - placanoSkupaj:F2} EUR", "OK");
                return;
            }

            if (placanoSkupaj > _skupaj)
            {
                await DisplayAlert("Plačilo", $"Plačila ne smejo biti večja od zneska računa ({_skupaj:F2} EUR).", "OK");
                return;
            }

            // Printing happens before sync and the receipt. A print failure only shows a status
            // and does not stop the payment.
            await NatisniNarociloPredRacunomAsync();

            var syncOpozorilo = "";
            // A failed order sync does not stop the payment. Its message is kept and appended to
            // the final confirmation.
            var syncResult = await _syncService.SyncNarocilaAsync();
            if (!syncResult.Success)
            {
                syncOpozorilo = syncResult.ErrorMessage ?? syncResult.Message ?? "API naročila ni dosegljiv.";
                StatusText.Text = "Naročilo je lokalno shranjeno. API napaka: " + syncOpozorilo;
            }

            var prijava = await _localDb.GetPrijavaAsync();
            // The order's own worker ID is used first, falling back to the stored setting; only a
            // positive value lets the receipt be built.
            var delavecId = _narocilo.DelavecID ?? TryParseNullable(await _localDb.GetNastavitevAsync("CurrentDelavecID"));
            if (delavecId == null || delavecId <= 0)
            {
                await DisplayAlert("Plačilo", "DelavecID je obvezen. Prijavi natakarja in poskusi znova.", "OK");
                return;
            }

            // Shop and register come from the login when available, otherwise from the order.
            // Discount is fixed at 0 and items are copied with their unit price and VAT rate.
            var data = new RacunData
            {
                PoslovalnicaID = prijava?.PoslovalnicaID ?? _narocilo.PoslovalnicaID,
                BlagajnaID = prijava?.BlagajnaID ?? _narocilo.BlagajnaID,
                MizaID = _narocilo.MizaID,
                MizaOznaka = _narocilo.MizaOznaka,
                DelavecID = delavecId,
                DelavecIme = _narocilo.DelavecIme,
                TotalZnesek = _skupaj,
                Popust = 0,
                StrankaID = _strankaId,
                Opomba = _narocilo.Opomba ?? "",
                Postavke = _postavke.Select(p => new CartItem
                {
                    ArtikelID = p.ArtikelID,
                    Naziv = p.ArtikelNaziv,
                    Kolicina = p.Kolicina,
                    Cena = p.Cena,
                    StopnjaDDV = p.StopnjaDDV,
                    PopustProcent = p.Popust,
                    Opomba = p.Opomba ?? "",
                    ProizvodnoMestoID = p.ProizvodnoMestoID,
                    Artikel = new ArtikelDTO
                    {
                        ArtikelID = p.ArtikelID,
                        Naziv = p.ArtikelNaziv,
                        ProdajnaCena = p.Cena,
                        StopnjaDDV = p.StopnjaDDV
                    }
                }).ToList(),
                Placila = _placila.Select(p => new PlaciloItem
                {
                    NacinPlacilaID = p.NacinPlacilaID,
                    Naziv = p.Naziv,
                    NacinPlacilaNaziv = p.Naziv,
                    ReferencnaStevilka = p.ReferencnaStevilka,
                    Znesek = p.Znesek
                }).ToList()
            };

            // On failure nothing is saved or cleared, and the payment rows stay in the list so the
            // user can retry.
            var result = await _racunService.CreateAndSendRacunAsync(data);
            if (!result.Success)
            {
                await DisplayAlert("Plačilo", $"Napaka pri zaključku računa: {result.ErrorMessage}", "OK");
                return;
            }

            // Every payment is stored against the local order with the current local time.
            await _localDb.SaveNarociloPlacilaAsync(_narociloLocalId.Value, _placila.Select(p => new NarociloPlaciloLokalno
            {
                NarociloLocalID = _narociloLocalId.Value,
                NacinPlacilaID = p.NacinPlacilaID,
                NacinPlacilaNaziv = p.Naziv,
                Znesek = p.Znesek,
                ReferencnaStevilka = p.ReferencnaStevilka,
                DatumPlacila = DateTime.Now
            }).ToList());

            // Only orders tied to a table release that table.
            if (_narocilo.MizaID != null)
            {
                await _localDb.UpdateMizaStatusAsync(_narocilo.MizaID.Value, "Prosto");
            }

            // Clearing these settings means reopening this page finds no current order.
            await _localDb.DeleteNastavitevAsync("CurrentNarociloID");
            await _localDb.DeleteNastavitevAsync("CurrentStrankaID");
            await _localDb.DeleteNastavitevAsync("CurrentStrankaNaziv");
            await _localDb.DeleteNastavitevAsync("CurrentCenovnaSkupinaID");

            var poruka = $"Račun {result.StevilkaRacuna} je zaključen in natisnjen.";
            if (!string.IsNullOrWhiteSpace(syncOpozorilo))
            {
                poruka += $"\n\nNaročilo/API bo sinhronizirano kasneje. Napaka: {syncOpozorilo}";
            }
            // A successful result can still carry an ErrorMessage, which is reported as a deferred
            // receipt sync.
            if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
            {
                poruka += $"\n\nRačun/API bo sinhroniziran kasneje. Napaka: {result.ErrorMessage}";
            }

            await DisplayAlert("Plačilo", poruka, "OK");
            await ReturnToTableSelectionAsync();
        }
        finally
        {
            // The guard is reset on every exit path, including the early returns above.
            _zakljucujem = false;
        }
    }

    private async void Preklici_Click(object sender, EventArgs e)
    {
        // Leaves the page without saving payments or changing the order.
        await Navigation.PopAsync();
    }

    private async Task NatisniNarociloPredRacunomAsync()
    {
        // Nothing to print without an order and items.
        if (_narocilo == null || _postavke.Count == 0)
        {
            return;
        }

        // An order counts as printed by its flag or its status. When only the status implies
        // printing, the flag is persisted so later calls skip this check.
        if (_narocilo.JeNatisnjeno || JeNarociloZeNatisnjeno(_narocilo.Status))
        {
            if (!_narocilo.JeNatisnjeno)
            {
                _narocilo.JeNatisnjeno = true;
                await _localDb.SaveNarociloAsync(_narocilo);
            }
            return;
        }

        StatusText.Text = "Tiskam naročilo pred računom...";
        // A successful print marks the order printed, sets its status to "Poslano", flags it
        // unsynced with a fresh change time and saves it.
        var result = await _printService.PrintNarociloAsync(_narocilo, _postavke);
        if (result.Success)
        {
            _narocilo.JeNatisnjeno = true;
            _narocilo.Status = "Poslano";
            _narocilo.JeSinhronizirano = false;
            _narocilo.DatumSpremembe = DateTime.Now;
            await _localDb.SaveNarociloAsync(_narocilo);
            return;
        }

        // Failure is only shown in the status text; the caller continues regardless.
        StatusText.Text = "Tisk naročila pred računom ni uspel: " + result.Message;
    }

    /// <summary>
    /// Case-insensitive match against a fixed list of statuses; null or any other value returns
    /// false.
    /// </summary>
    private static bool JeNarociloZeNatisnjeno(string? status)
    {
        return string.Equals(status, "Poslano", StringComparison.OrdinalIgnoreCase)
            || string.Equals(status, "V Pripravi", StringComparison.OrdinalIgnoreCase)
            || string.Equals(status, "Pripravljeno", StringComparison.OrdinalIgnoreCase)
            || string.Equals(status, "Postrezeno", StringComparison.OrdinalIgnoreCase)
            || string.Equals(status, "Placano", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Yields a value only for positive integers; null, text, zero or negatives give null.
    /// </summary>
    private static int? TryParseNullable(string? value)
    {
        return int.TryParse(value, out var n) && n > 0 ? n : null;
    }

    /// <summary>
    /// A method matches by ID when its ID is positive, or by trimmed, case-insensitive name. For
    /// example, "Card " matches an existing "card" even with a different ID.
    /// </summary>
    private bool JeNacinPlacilaZeDodan(NacinPlacilaCache nacin)
    {
        return _placila.Any(p =>
            (nacin.NacinPlacilaID > 0 && p.NacinPlacilaID == nacin.NacinPlacilaID) ||
            string.Equals(p.Naziv?.Trim(), nacin.Naziv?.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Commas become dots before an invariant parse. For example, "12,50" gives 12.50, while
    /// "1.234,50" becomes "1.234.50" and fails.
    /// </summary>
    private static bool TryParseDecimal(string value, out decimal result)
    {
        value = (value ?? "").Trim().Replace(',', '.');
        return decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out result);
    }

    /// <summary>
    /// Recomputes the labels from _skupaj and the current payments; the remaining balance is
    /// clamped at 0, so overpayment never shows a negative figure.
    /// </summary>
    private void OsveziPovzetek()
    {
        var placano = _placila.Sum(x => x.Znesek);
        SkupajText.Text = $"{_skupaj:F2} EUR";
        PlacanoText.Text = $"{placano:F2} EUR";
        PreostanekText.Text = $"{Math.Max(0, _skupaj - placano):F2} EUR";
    }
}
