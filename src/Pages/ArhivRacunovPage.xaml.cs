/*
 * Lists locally cached receipts for a date window and lets the user reprint, cancel, or attach or
 * detach a customer on a receipt. Row buttons carry the receipt's local ID in CommandParameter,
 * and TryGetLocalId reads it before any action runs. Every action that changes data ends by
 * calling NaloziRacuneAsync, which reloads the grid and the summary line. Cancelling a receipt
 * writes a negated copy locally and marks the original first, then tries to send the copy to the
 * server. A failed sync leaves the local changes in place.
 */
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace BrileNix.Pages;

public partial class ArhivRacunovPage : PosContentPage
{
    private readonly ILocalDbService _localDb;
    private readonly IRacunService _racunService;
    private readonly IApiService _apiService;
    /// <summary>
    /// The default window runs from 30 days ago to tomorrow. _do is kept one day past the last day
    /// shown, because OsveziDatume subtracts a day before displaying it.
    /// </summary>
    private DateTime _od = DateTime.Today.AddDays(-30);
    private DateTime _do = DateTime.Today.AddDays(1);

    public ArhivRacunovPage(ILocalDbService localDb, IRacunService racunService, IApiService apiService)
    {
        _localDb = localDb;
        _racunService = racunService;
        _apiService = apiService;
        // InitializeComponent must run before the loaded handler, because that handler writes to
        // named controls. Data is not loaded here; OnAppearing loads it each time the page is
        // shown.
        InitializeComponent();
        ArhivRacunovWindow_Loaded();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await NaloziRacuneAsync();
    }

    private void ArhivRacunovWindow_Loaded()
    {
        TitleText.Text = "Arhiv računov";
        OsveziDatume();
    }

    private async Task NaloziRacuneAsync()
    {
        // Initialisation is awaited before every query, so any entry point can load without
        // relying on call order.
        await _localDb.InitializeAsync();
        var racuni = await _localDb.GetPosRacuniAsync(_od, _do);
        RacuniGrid.ItemsSource = racuni;
        // Storno receipts carry negative totals, so they offset their originals when both fall in
        // the window. Example: 20.00 and -20.00 give "Računi: 2 | Skupaj: 0.00 EUR".
        DetajliText.Text = $"Računi: {racuni.Count} | Skupaj: {racuni.Sum(x => x.ZnesekSkupaj):F2} EUR";
    }

    private async void LoadArchive_Click(object sender, EventArgs e)
    {
        await NaloziRacuneAsync();
    }

    private async void Isci_Click(object sender, EventArgs e)
    {
        await NaloziRacuneAsync();
    }

    private void OdDatum_Click(object sender, EventArgs e)
    {
        // Each click moves the start back one day and only refreshes the labels. The list is
        // reloaded by the search or load buttons.
        _od = _od.AddDays(-1);
        OsveziDatume();
    }

    private void DoDatum_Click(object sender, EventArgs e)
    {
        _do = _do.AddDays(1);
        OsveziDatume();
    }

    private async void FilterDanes_Click(object sender, EventArgs e)
    {
        _od = DateTime.Today;
        // With _od today and _do tomorrow, both labels show today's date.
        _do = DateTime.Today.AddDays(1);
        OsveziDatume();
        await NaloziRacuneAsync();
    }

    private async void FilterVceraj_Click(object sender, EventArgs e)
    {
        _od = DateTime.Today.AddDays(-1);
        // The window is yesterday to today, so both labels show yesterday's date.
        _do = DateTime.Today;
        OsveziDatume();
        await NaloziRacuneAsync();
    }

    private async void FilterTeden_Click(object sender, EventArgs e)
    {
        _od = DateTime.Today.AddDays(-7);
        _do = DateTime.Today.AddDays(1);
        OsveziDatume();
        await NaloziRacuneAsync();
    }

    private async void FilterMesec_Click(object sender, EventArgs e)
    {
        _od = DateTime.Today.AddMonths(-1);
        _do = DateTime.Today.AddDays(1);
        OsveziDatume();
        await NaloziRacuneAsync();
    }

    private async void PonovnoNatisni_Click(object sender, EventArgs e)
    {
        if (!TryGetLocalId(sender, out var localId)) return;
        StatusText.Text = "Tiskam kopijo računa...";
        var ok = await _racunService.PrintCopyAsync(localId);
        // On failure, the transport's last error text is shown. Either way the list is reloaded
        // afterwards.
        StatusText.Text = ok ? "Kopija računa je poslana na tiskalnik." : "Tisk ni uspel: " + RawPrintTransport.LastError;
        await NaloziRacuneAsync();
    }

    private async void StornoRacuna_Click(object sender, EventArgs e)
    {
        if (!TryGetLocalId(sender, out var localId)) return;
        var original = await _localDb.GetPosRacunAsync(localId);
        if (original == null)
        {
            StatusText.Text = "Računa ni mogoče najti.";
            return;
        }
        // This first check catches an original that has already been marked as cancelled.
        if (string.Equals(original.Status, "Stornirano", StringComparison.OrdinalIgnoreCase))
        {
            await DisplayAlert("Storno", "Račun je že storniran.", "OK");
            return;
        }

        var racuni = await _localDb.GetPosRacuniAsync(null, null);
        // This second check looks for a storno receipt whose note contains the original's number
        // as a separate word. Storno notes have the form "Storno računa: 42", which splits on
        // spaces into "Storno", "računa:" and "42", so "42" matches but "142" does not. Both
        // bounds are passed as null.
        if (racuni.Any(r => string.Equals(r.Status, "Stornirano", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(r.Opomba) && r.Opomba!.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).Contains(original.StevilkaRacuna, StringComparer.OrdinalIgnoreCase)))
        {
            await DisplayAlert("Storno", "Ta račun je že storniran.", "OK");
            return;
        }

        var confirm = await DisplayAlert("Storno računa", $"Storniram račun {original.StevilkaRacuna}?", "Storno", "Prekliči");
        if (!confirm) return;
        await StornirajRacunAsync(original);
        await NaloziRacuneAsync();
    }

    private async void DodajStranko_Click(object sender, EventArgs e)
    {
        if (!TryGetLocalId(sender, out var localId)) return;
        var racun = await _localDb.GetPosRacunAsync(localId);
        if (racun == null)
        {
            StatusText.Text = "Računa ni mogoče najti.";
            return;
        }

        var stranke = await _localDb.SearchStrankeAsync("");
        if (!stranke.Any())
        {
            StatusText.Text = "Ni lokalno sinhroniziranih strank.";
            return;
        }

        // Only the first 80 results are offered.
        var izbire = stranke.Take(80).Select(s => new StrankaIzbira(s.StrankaID, NazivStranke(s))).ToList();
        // Labels that appear more than once get the ID appended, so the selection can be matched
        // back. Example: two "Novak" entries with IDs 5 and 9 become "Novak (5)" and "Novak (9)".
        izbire = izbire.Select(x => izbire.Count(y => y.Naziv == x.Naziv) > 1 ? x with { Naziv = $"{x.Naziv} ({x.StrankaID})" } : x).ToList();
        var selected = await DisplayActionSheet("Izberi stranko", "Prekliči", null, izbire.Select(x => x.Naziv).ToArray());
        // The chosen text is matched back to a label. If it matches none, the method returns
        // without saving.
        var stranka = izbire.FirstOrDefault(x => x.Naziv == selected);
        if (stranka == null) return;

        racun.StrankaID = stranka.StrankaID;
        await _localDb.SavePosRacunAsync(racun);
        StatusText.Text = "Stranka dodana: " + stranka.Naziv;
        await NaloziRacuneAsync();
    }

    private async void OdstraniStranko_Click(object sender, EventArgs e)
    {
        if (!TryGetLocalId(sender, out var localId)) return;
        var racun = await _localDb.GetPosRacunAsync(localId);
        if (racun == null)
        {
            StatusText.Text = "Računa ni mogoče najti.";
            return;
        }
        // A receipt with no customer is rejected before the confirmation prompt.
        if (racun.StrankaID == null)
        {
            StatusText.Text = "Račun nima dodane stranke.";
            return;
        }

        var confirm = await DisplayAlert("Stranka", "Odstranim stranko iz računa?", "Da", "Ne");
        if (!confirm) return;
        racun.StrankaID = null;
        await _localDb.SavePosRacunAsync(racun);
        StatusText.Text = "Stranka je odstranjena iz računa.";
        await NaloziRacuneAsync();
    }

    private async void Zapri_Click(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private void OsveziDatume()
    {
        DatumOdText.Text = _od.ToString("dd.MM.yyyy");
        // Subtracting a day shows the last day inside the window instead of the bound itself.
        DatumDoText.Text = _do.AddDays(-1).ToString("dd.MM.yyyy");
    }

    private static bool TryGetLocalId(object sender, out int localId)
    {
        localId = 0;
        // Senders that are not a Button give a null parameter and fall to the false branch.
        var parameter = (sender as Button)?.CommandParameter;
        return parameter switch
        {
            int value when value > 0 => (localId = value) > 0,
            string text when int.TryParse(text, out var value) && value > 0 => (localId = value) > 0,
            _ => false
        };
    }

    private static string NazivStranke(StrankaCache s)
    {
        var ime = $"{s.Ime} {s.Priimek}".Trim();
        // A non-blank company name wins. Otherwise the name is "Ime Priimek" trimmed, so a missing
        // first name leaves just the surname.
        return !string.IsNullOrWhiteSpace(s.NazivPodjetja) ? s.NazivPodjetja! : ime;
    }

    private async Task StornirajRacunAsync(PosRacunLokalno original)
    {
        await _localDb.InitializeAsync();
        var postavke = await _localDb.GetPosRacunPostavkeAsync(original.LocalID);
        var placila = await _localDb.GetPosRacunPlacilaAsync(original.LocalID);
        // The storno gets a new number from the same branch and register sequence as the original.
        var stornoStevilka = await _localDb.GetNextStevilkaRacunaAsync(original.PoslovalnicaID, original.BlagajnaID);
        var storno = new PosRacunLokalno
        {
            PoslovalnicaID = original.PoslovalnicaID,
            BlagajnaID = original.BlagajnaID,
            StevilkaRacuna = stornoStevilka,
            DatumIzdaje = DateTime.Now,
            ZnesekSkupaj = -Math.Abs(original.ZnesekSkupaj),
            Popust = original.Popust,
            PlaciloZnesek = -Math.Abs(original.PlaciloZnesek),
            Status = "Stornirano",
            StrankaID = original.StrankaID,
            MizaID = original.MizaID,
            MizaOznaka = original.MizaOznaka,
            DelavecID = original.DelavecID,
            DelavecIme = original.DelavecIme,
            Opomba = "Storno računa: " + original.StevilkaRacuna,
            JeSinhronizirano = false
        };
        var stornoId = await _localDb.SavePosRacunAsync(storno);
        // Item lines are renumbered from 1 in the order they were read, with quantities and totals
        // negated.
        await _localDb.SavePosRacunPostavkeAsync(stornoId, postavke.Select((p, i) => new PosRacunPostavkaLokalno
        {
            PosRacunLocalID = stornoId,
            ArtikelID = p.ArtikelID,
            ArtikelNaziv = p.ArtikelNaziv,
            Kolicina = -Math.Abs(p.Kolicina),
            Cena = p.Cena,
            Popust = p.Popust,
            StopnjaDDV = p.StopnjaDDV,
            ZnesekSkupaj = -Math.Abs(p.ZnesekSkupaj),
            Opomba = p.Opomba ?? "",
            ZaporednaSt = i + 1
        }).ToList());
        await _localDb.SavePosRacunPlacilaAsync(stornoId, placila.Select(p => new PosRacunPlaciloLokalno
        {
            PosRacunLocalID = stornoId,
            NacinPlacilaID = p.NacinPlacilaID,
            NacinPlacilaNaziv = p.NacinPlacilaNaziv,
            Znesek = -Math.Abs(p.Znesek),
            ReferencnaStevilka = p.ReferencnaStevilka,
            DatumPlacila = DateTime.Now
        }).ToList());

        // The original is marked only after the storno and its lines and payments are saved. Its
        // note gains a line naming the storno number.
        original.Status = "Stornirano";
        original.Opomba = string.IsNullOrWhiteSpace(original.Opomba) ? "Stornirano z računom " + stornoStevilka : original.Opomba + "\nStornirano z računom " + stornoStevilka;
        await _localDb.SavePosRacunAsync(original);

        try
        {
            var prijava = await _localDb.GetPrijavaAsync();
            // Without a token the server step is skipped. The storno then keeps JeSinhronizirano
            // false and the success message is still shown.
            if (!string.IsNullOrWhiteSpace(prijava?.Token))
            {
                _apiService.SetAuthToken(prijava.Token);
                var response = await _apiService.CreatePosRacunAsync(new CreatePosRacunDto
                {
                    StevilkaRacuna = stornoStevilka,
                    PoslovalnicaID = original.PoslovalnicaID,
                    BlagajnaID = original.BlagajnaID,
                    DatumIzdaje = DateTime.Now,
                    ZnesekSkupaj = -Math.Abs(original.ZnesekSkupaj),
                    Popust = -Math.Abs(original.Popust),
                    PlaciloZnesek = -Math.Abs(original.PlaciloZnesek),
                    Status = "Stornirano",
                    MizaID = original.MizaID,
                    DelavecID = original.DelavecID,
                    StrankaID = original.StrankaID,
                    Opomba = storno.Opomba ?? "",
                    Postavke = postavke.Select(p => new PosRacunPostavkaDto
                    {
                        ArtikelID = p.ArtikelID,
                        Naziv = p.ArtikelNaziv,
                        Kolicina = -Math.Abs(p.Kolicina),
                        Cena = p.Cena,
                        DDV = p.StopnjaDDV,
                        Popust = p.Popust,
                        ZnesekSkupaj = -Math.Abs(p.ZnesekSkupaj),
                        Opomba = p.Opomba ?? ""
                    }).ToList(),
                    Placila = placila.Select(p => new PosRacunPlaciloDto
                    {
                        NacinPlacilaID = p.NacinPlacilaID,
                        Znesek = -Math.Abs(p.Znesek),
                        ReferencnaStevilka = p.ReferencnaStevilka ?? ""
                    }).ToList()
                });
                // Either the Success flag or a 2xx status code counts as accepted. The server ID
                // is stored only when it is positive.
                if (response.Success || (response.StatusCode >= 200 && response.StatusCode < 300))
                {
                    if ((response.Data?.PosRacunID ?? 0) > 0)
                        storno.PosRacunID = response.Data!.PosRacunID;
                    storno.JeSinhronizirano = true;
                    await _localDb.SavePosRacunAsync(storno);
                }
                // The server status of the original is updated only if the original already has a
                // server ID.
                if (original.PosRacunID is { } posRacunId)
                    await _apiService.UpdatePosRacunStatusAsync(posRacunId, "Stornirano");
            }
        }
        catch
        {
            // Any exception during sync ends here. Local records stay saved, and the success
            // message below is not shown.
            StatusText.Text = "Storno je shranjen lokalno, sinhronizacija bo možna kasneje.";
            return;
        }

        StatusText.Text = "Storno račun " + stornoStevilka + " je ustvarjen.";
    }

    /// <summary>
    /// Holds the customer ID with the label shown in the action sheet. The record type allows the
    /// "with" copy used when labels are made unique.
    /// </summary>
    private sealed record StrankaIzbira(int StrankaID, string Naziv);
}
