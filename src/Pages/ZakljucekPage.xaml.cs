/*
 * Builds cash-register closings from locally cached receipts in a selectable day range, lists them
 * and prints them as ESC/POS receipts. The new-closing button runs UstvariZakljucekAsync, which
 * totals the active receipts and splits them by VAT rate, payment method and waiter. It saves the
 * closing and its three breakdowns locally, then tries to send everything to the API before the
 * list is reloaded. The fields _od and _do hold the range shared by listing, creation and fallback
 * lookup, and _zadnjiZakljucek holds the closing that the print button sends to the printer.
 */
using LorlaNex.Services;
using LorlaNex.Models.LocalCache;

namespace BrileNix.Pages;

public partial class ZakljucekPage : PosContentPage
{
    private readonly ILocalDbService _localDb;
    private readonly IApiService _apiService;
    /// <summary>
    /// Start of the range, moved back one day per click of the from-date button.
    /// </summary>
    private DateTime _od = DateTime.Today;
    /// <summary>
    /// Upper bound of the range; the label shows the day before it, so a default of day D plus one
    /// is displayed as day D.
    /// </summary>
    private DateTime _do = DateTime.Today.AddDays(1);
    /// <summary>
    /// Closing to print: set by loading (first returned), by creating, or lazily by the print
    /// button.
    /// </summary>
    private ZakljucekBlagajneLokalno? _zadnjiZakljucek;

    public ZakljucekPage(ILocalDbService localDb, IApiService apiService)
    {
        _localDb = localDb;
        _apiService = apiService;
        // Runs before ZakljucekWindow_Loaded because that method writes to named XAML controls
        // that only exist after InitializeComponent.
        InitializeComponent();
        ZakljucekWindow_Loaded();
    }
    protected override async void OnAppearing()
    {
        // The list reloads every time the page appears, so closings made elsewhere show up on
        // return.
        base.OnAppearing();
        await NaloziZakljuckeAsync();
    }

    private void ZakljucekWindow_Loaded()
    {
        HeadingText.Text = "Zaključek blagajne";
        OsveziDatume();
    }

    private async Task NaloziZakljuckeAsync()
    {
        // The local database is initialised before every query here; creation repeats this too.
        await _localDb.InitializeAsync();
        var zakljuki = await _localDb.GetZakljuckiAsync(_od, _do);
        ZakljuckiGrid.ItemsSource = zakljuki;
        // Replaces any closing held for printing with the first one returned for the current
        // range, or null when the range has none.
        _zadnjiZakljucek = zakljuki.FirstOrDefault();
        var racuni = await _localDb.GetPosRacuniAsync(_od, _do);
        // Turnover sums ZnesekSkupaj of receipts whose Status is not "Stornirano", formatted to
        // two decimals.
        StatusText.Text = $"Zaključki: {zakljuki.Count} | Računi v obdobju: {racuni.Count} | Promet: {racuni.Where(r => r.Status != "Stornirano").Sum(r => r.ZnesekSkupaj):F2} EUR";
    }

    private async void LoadClosings_Click(object? sender, EventArgs e) => await NaloziZakljuckeAsync();
    private async void Isci_Click(object? sender, EventArgs e) => await NaloziZakljuckeAsync();
    /// <summary>
    /// Only the range fields and labels change; the list is reloaded by the load or search buttons,
    /// not here.
    /// </summary>
    private void OdDatum_Click(object? sender, EventArgs e) { _od = _od.AddDays(-1); OsveziDatume(); }
    private void DoDatum_Click(object? sender, EventArgs e) { _do = _do.AddDays(1); OsveziDatume(); }

    /// <summary>
    /// Exceptions from creation, including the "no receipts" and "no active receipts" checks, end
    /// up as text in StatusText instead of an alert.
    /// </summary>
    private async void NovZakljucek_Click(object? sender, EventArgs e)
    {
        try
        {
            var zakljucek = await UstvariZakljucekAsync();
            _zadnjiZakljucek = zakljucek;
            await NaloziZakljuckeAsync();
            await DisplayAlert("Zaključek", $"Zaključek št. {zakljucek.ZaporednaStevilka} je ustvarjen: {zakljucek.SkupniPrometBruto:F2} EUR", "OK");
        }
        catch (Exception ex)
        {
            StatusText.Text = "Napaka zaključka: " + ex.Message;
        }
    }

    private async void TiskajZakljucek_Click(object? sender, EventArgs e)
    {
        // With no closing held, the first closing in the current range is used instead.
        if (_zadnjiZakljucek == null)
        {
            var zaključki = await _localDb.GetZakljuckiAsync(_od, _do);
            _zadnjiZakljucek = zaključki.FirstOrDefault();
        }
        if (_zadnjiZakljucek == null)
        {
            StatusText.Text = "Najprej naredi zaključek.";
            return;
        }
        var ok = await TiskajZakljucekAsync(_zadnjiZakljucek);
        // On failure the status shows RawPrintTransport.LastError, read right after the send.
        StatusText.Text = ok ? "Zaključek je poslan na tiskalnik." : "Tisk ni uspel: " + RawPrintTransport.LastError;
    }

    private async void Exit_Click(object? sender, EventArgs e) => await Navigation.PopAsync();

    private void OsveziDatume()
    {
        DatumOdText.Text = _od.ToString("dd.MM.yyyy");
        DatumDoText.Text = _do.AddDays(-1).ToString("dd.MM.yyyy");
    }

    /// <summary>
    /// Order matters: the header row is saved first because its returned id keys the VAT, payment
    /// and waiter rows, and sync runs last with that id set.
    /// </summary>
    private async Task<ZakljucekBlagajneLokalno> UstvariZakljucekAsync()
    {
        await _localDb.InitializeAsync();
        var prijava = await _localDb.GetPrijavaAsync();
        var racuni = await _localDb.GetPosRacuniAsync(_od, _do);
        if (!racuni.Any()) throw new InvalidOperationException("Ni računov za izbrano obdobje.");

        // Receipts with status "Stornirano" or "Storno" are counted separately and left out of
        // every amount.
        var aktivni = racuni.Where(r => r.Status != "Stornirano" && r.Status != "Storno").ToList();
        var storno = racuni.Where(r => r.Status == "Stornirano" || r.Status == "Storno").ToList();
        if (!aktivni.Any()) throw new InvalidOperationException("Ni aktivnih računov za zaključek.");

        // The number range spans all receipts, cancelled ones included, ordered by issue date.
        var prvi = racuni.OrderBy(r => r.DatumIzdaje).First();
        var zadnji = racuni.OrderBy(r => r.DatumIzdaje).Last();
        // Gross turnover is the sum of receipt totals, while the VAT breakdown below is summed
        // from line items, so the two can differ.
        var bruto = aktivni.Sum(r => r.ZnesekSkupaj);
        var popust = aktivni.Sum(r => r.Popust);

        var postavke = new List<PosRacunPostavkaLokalno>();
        var placila = new List<PosRacunPlaciloLokalno>();
        // Items and payments are fetched one receipt at a time, two queries per active receipt.
        foreach (var r in aktivni)
        {
            postavke.AddRange(await _localDb.GetPosRacunPostavkeAsync(r.LocalID));
            placila.AddRange(await _localDb.GetPosRacunPlacilaAsync(r.LocalID));
        }

        var ddv = BuildVatRows(postavke);
        // Only the 22 and 9.5 rates get their own fields; any other rate enters only the totals
        // computed below.
        var osnova22 = ddv.FirstOrDefault(x => x.Stopnja == 22)?.Osnova ?? 0;
        var ddv22 = ddv.FirstOrDefault(x => x.Stopnja == 22)?.Ddv ?? 0;
        var skupaj22 = ddv.FirstOrDefault(x => x.Stopnja == 22)?.Skupaj ?? 0;
        var osnova95 = ddv.FirstOrDefault(x => x.Stopnja == 9.5m)?.Osnova ?? 0;
        var ddv95 = ddv.FirstOrDefault(x => x.Stopnja == 9.5m)?.Ddv ?? 0;
        var skupaj95 = ddv.FirstOrDefault(x => x.Stopnja == 9.5m)?.Skupaj ?? 0;
        var skupajOsnova = ddv.Sum(x => x.Osnova);
        var skupajDdv = ddv.Sum(x => x.Ddv);
        var skupajBruto = ddv.Sum(x => x.Skupaj);
        // Share of VAT in gross, e.g. VAT 31.50 on gross 231.50 gives about 0.136, applied below
        // to split each payment method and waiter into net and VAT.
        var ddvDelez = bruto > 0 ? skupajDdv / bruto : 0;

        var zakljucek = new ZakljucekBlagajneLokalno
        {
            ZaporednaStevilka = await _localDb.GetNextZaporednaStevilkaZakljuckaAsync(prijava?.PoslovalnicaID ?? 0, prijava?.BlagajnaID ?? 0),
            RacunID = prijava?.RacunID ?? 0,
            PoslovalnicaID = prijava?.PoslovalnicaID ?? 0,
            BlagajnaID = prijava?.BlagajnaID ?? 0,
            UporabnikID = prijava?.UporabnikID ?? 0,
            DatumZakljucka = DateTime.Now,
            DatumKreiranja = DateTime.Now,
            RacunOd = prvi.StevilkaRacuna,
            RacunDo = zadnji.StevilkaRacuna,
            RacunOdID = prvi.LocalID,
            RacunDoID = zadnji.LocalID,
            SkupniPrometBruto = bruto,
            SkupniPrometNeto = skupajOsnova,
            SkupniDDV = skupajDdv,
            SkupniPopust = popust,
            SteviloRacunov = aktivni.Count,
            SteviloStornacij = storno.Count,
            Status = "Zakljuceno",
            JeSinhronizirano = false,
            JeAvtomatsko = false
        };

        // The returned value is used as the closing's id for all dependent rows.
        var zakljucekId = await _localDb.SaveZakljucekAsync(zakljucek);
        await _localDb.SaveZakljucekDDVAsync(zakljucekId, new ZakljucekDDVSpecLokalno
        {
            Osnova22 = osnova22,
            DDV22 = ddv22,
            Skupaj22 = skupaj22,
            Osnova95 = osnova95,
            DDV95 = ddv95,
            Skupaj95 = skupaj95,
            SkupajOsnova = skupajOsnova,
            SkupajDDV = skupajDdv,
            SkupajBruto = skupajBruto
        });
        // Payments are grouped by method id and name together, so one id with two names gives two
        // rows.
        var nacini = placila.GroupBy(p => new { p.NacinPlacilaID, p.NacinPlacilaNaziv })
            .Select(g =>
            {
                var znesek = g.Sum(x => x.Znesek);
                // Each method gets the same fraction of the 22 and 9.5 bases as its share of
                // gross, e.g. 115.75 of 231.50 gives 0.5 and a 22 base of 100 gives 50.
                var delez = bruto > 0 ? znesek / bruto : 0;
                return new ZakljucekNaciniPlacilLokalno
                {
                    NacinPlacilaID = g.Key.NacinPlacilaID,
                    NazivNacinaPlacila = g.Key.NacinPlacilaNaziv,
                    PrometBruto = znesek,
                    PrometNeto = znesek * (1 - ddvDelez),
                    DDV = znesek * ddvDelez,
                    Osnova22 = osnova22 * delez,
                    DDV22 = ddv22 * delez,
                    Osnova95 = osnova95 * delez,
                    DDV95 = ddv95 * delez,
                    SteviloTransakcij = g.Count()
                };
            }).ToList();
        await _localDb.SaveZakljucekNacinePlacilAsync(zakljucekId, nacini);

        // Receipts with a blank waiter name are grouped under "Neznan"; the user id comes from the
        // first receipt in each group, or 0.
        var natakarji = aktivni.GroupBy(r => string.IsNullOrWhiteSpace(r.DelavecIme) ? "Neznan" : r.DelavecIme)
            .Select(g =>
            {
                var znesek = g.Sum(r => r.ZnesekSkupaj);
                var delez = bruto > 0 ? znesek / bruto : 0;
                var st = g.Count();
                return new ZakljucekNatakarjiLokalno
                {
                    UporabnikID = g.First().DelavecID ?? 0,
                    ImeNatakarja = g.Key,
                    PrometBruto = znesek,
                    PrometNeto = znesek * (1 - ddvDelez),
                    DDV = znesek * ddvDelez,
                    Osnova22 = osnova22 * delez,
                    DDV22 = ddv22 * delez,
                    Osnova95 = osnova95 * delez,
                    DDV95 = ddv95 * delez,
                    SteviloRacunov = st,
                    PovprecniRacun = st > 0 ? znesek / st : 0
                };
            }).ToList();
        await _localDb.SaveZakljucekNatakarjeAsync(zakljucekId, natakarji);

        // The id is set on the object before sync so the API payload carries it as ZakljucekID.
        zakljucek.LocalID = zakljucekId;
        await PoskusiSinhroniziratiZakljucekAsync(zakljucek, osnova22, ddv22, skupaj22, osnova95, ddv95, skupaj95, skupajOsnova, skupajDdv, skupajBruto, nacini, natakarji);
        return zakljucek;
    }

    /// <summary>
    /// Best-effort upload: without a login token it returns at once, and every exception is caught
    /// and dropped, so creation succeeds and the closing stays unsynchronised.
    /// </summary>
    private async Task PoskusiSinhroniziratiZakljucekAsync(ZakljucekBlagajneLokalno z, decimal osnova22, decimal ddv22, decimal skupaj22, decimal osnova95, decimal ddv95, decimal skupaj95, decimal skupajOsnova, decimal skupajDdv, decimal skupajBruto, List<ZakljucekNaciniPlacilLokalno> nacini, List<ZakljucekNatakarjiLokalno> natakarji)
    {
        try
        {
            var prijava = await _localDb.GetPrijavaAsync();
            if (string.IsNullOrWhiteSpace(prijava?.Token)) return;
            // The stored token is set on the API service before each upload.
            _apiService.SetAuthToken(prijava.Token);
            var dto = new CreateZakljucekDto
            {
                RacunID = z.RacunID,
                PoslovalnicaID = z.PoslovalnicaID,
                BlagajnaID = z.BlagajnaID,
                UporabnikID = z.UporabnikID,
                ZakljucekID = z.LocalID,
                ZaporednaStevilka = z.ZaporednaStevilka,
                DatumZakljucka = z.DatumZakljucka,
                RacunOd = z.RacunOd,
                RacunDo = z.RacunDo,
                RacunOdID = z.RacunOdID,
                RacunDoID = z.RacunDoID,
                SkupniPrometBruto = z.SkupniPrometBruto,
                SkupniPrometNeto = z.SkupniPrometNeto,
                SkupniDDV = z.SkupniDDV,
                SkupniPopust = z.SkupniPopust,
                SteviloRacunov = z.SteviloRacunov,
                SteviloStornacij = z.SteviloStornacij,
                Status = z.Status,
                Opomba = z.Opomba,
                DdvSpecifikacija = new ZakljucekDDVSpecDto
                {
                    Osnova22 = osnova22,
                    DDV22 = ddv22,
                    Skupaj22 = skupaj22,
                    Osnova95 = osnova95,
                    DDV95 = ddv95,
                    Skupaj95 = skupaj95,
                    SkupajOsnova = skupajOsnova,
                    SkupajDDV = skupajDdv,
                    SkupajBruto = skupajBruto
                },
                NaciniPlacil = nacini.Select(n => new ZakljucekNaciniPlacilDto
                {
                    NacinPlacilaID = n.NacinPlacilaID,
                    NazivNacinaPlacila = n.NazivNacinaPlacila,
                    PrometBruto = n.PrometBruto,
                    PrometNeto = n.PrometNeto,
                    DDV = n.DDV,
                    Osnova22 = n.Osnova22,
                    DDV22 = n.DDV22,
                    Osnova95 = n.Osnova95,
                    DDV95 = n.DDV95,
                    SteviloTransakcij = n.SteviloTransakcij
                }).ToList(),
                Natakarji = natakarji.Select(n => new ZakljucekNatakarjiDto
                {
                    UporabnikID = n.UporabnikID,
                    ImeNatakarja = n.ImeNatakarja,
                    PrometBruto = n.PrometBruto,
                    PrometNeto = n.PrometNeto,
                    DDV = n.DDV,
                    Osnova22 = n.Osnova22,
                    DDV22 = n.DDV22,
                    Osnova95 = n.Osnova95,
                    DDV95 = n.DDV95,
                    SteviloRacunov = n.SteviloRacunov,
                    PovprecniRacun = n.PovprecniRacun
                }).ToList()
            };
            var result = await _apiService.CreateZakljucekAsync(dto);
            // Only a successful result flips JeSinhronizirano and saves the closing again.
            if (result.Success)
            {
                z.JeSinhronizirano = true;
                await _localDb.SaveZakljucekAsync(z);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Prints the header and counts always, gross/net/VAT/discount only when PrintOsnovni is
    /// checked, and the VAT table only when PrintDDV is checked. Payment methods print whenever any
    /// exist, and waiter lines only with PrintNatakarji checked.
    /// </summary>
    private async Task<bool> TiskajZakljucekAsync(ZakljucekBlagajneLokalno z)
    {
        var prijava = await _localDb.GetPrijavaAsync();
        var ddv = await _localDb.GetZakljucekDDVAsync(z.LocalID);
        // VAT rows are recomputed from current receipts rather than read back from the stored
        // specification.
        var dynamicDdv = await GetDynamicVatRowsForZakljucekAsync(z);
        var nacini = await _localDb.GetZakljucekNacinePlacilAsync(z.LocalID);
        var natakarji = await _localDb.GetZakljucekNatakarjeAsync(z.LocalID);
        var opt = await EscPosPrintOptions.ForReceiptAsync(_localDb);
        var doc = new EscPosDocument(opt).Begin();
        // The third argument is whether the configured paper is 80 mm wide.
        doc.CenterLine(prijava?.NazivPodjetja ?? "ePOSTerminal", true, opt.PaperWidth == EscPosPaperWidth.Mm80);
        if (!string.IsNullOrWhiteSpace(prijava?.PoslovalnicaNaziv)) doc.CenterLine(prijava.PoslovalnicaNaziv, false, false);
        doc.CenterLine("ZAKLJUČEK BLAGAJNE", true, false).Separator('-')
           .LeftRight("Zaključek št.:", z.ZaporednaStevilka.ToString(), false)
           .LeftRight("Datum:", z.DatumZakljucka.ToString("dd.MM.yyyy HH:mm"), false)
           .LeftRight("Računi:", z.RacunOd + " - " + z.RacunDo, false)
           .LeftRight("Število računov:", z.SteviloRacunov.ToString(), false)
           .LeftRight("Storno:", z.SteviloStornacij.ToString(), false);
        if (PrintOsnovni.IsChecked)
            doc.Separator('-')
           .LeftRight("Promet bruto:", $"{z.SkupniPrometBruto:F2} EUR", false)
           .LeftRight("Promet neto:", $"{z.SkupniPrometNeto:F2} EUR", false)
           .LeftRight("DDV:", $"{z.SkupniDDV:F2} EUR", false)
           .LeftRight("Popust:", $"{z.SkupniPopust:F2} EUR", false);
        if (PrintDDV.IsChecked)
        {
            doc.Separator('-').Line("DDV specifikacija:").Line("DDV      Osnova       DDV    Skupaj");
            // The stored specification is used only when recomputation returns no rows, and then
            // prints just the 22 and 9.5 rows that are non-zero.
            if (dynamicDdv.Any())
            {
                // Columns are right-aligned at widths 5, 10, 9 and 9 to line up under the header
                // text above.
                foreach (var d in dynamicDdv) doc.Line($"{d.Stopnja,5:F1} {d.Osnova,10:F2} {d.Ddv,9:F2} {d.Skupaj,9:F2}");
                doc.Line($"SKUP {dynamicDdv.Sum(x => x.Osnova),10:F2} {dynamicDdv.Sum(x => x.Ddv),9:F2} {dynamicDdv.Sum(x => x.Skupaj),9:F2}");
            }
            else if (ddv != null)
            {
                if (ddv.Osnova22 != 0 || ddv.DDV22 != 0) doc.Line($"22.0 {ddv.Osnova22,10:F2} {ddv.DDV22,9:F2} {ddv.Skupaj22,9:F2}");
                if (ddv.Osnova95 != 0 || ddv.DDV95 != 0) doc.Line($" 9.5 {ddv.Osnova95,10:F2} {ddv.DDV95,9:F2} {ddv.Skupaj95,9:F2}");
                doc.Line($"SKUP {ddv.SkupajOsnova,10:F2} {ddv.SkupajDDV,9:F2} {ddv.SkupajBruto,9:F2}");
            }
        }
        if (nacini.Any())
        {
            doc.Separator('-').Line("Načini plačil:");
            foreach (var n in nacini) doc.LeftRight($"{n.NazivNacinaPlacila} ({n.SteviloTransakcij})", $"{n.PrometBruto:F2} EUR", false);
        }
        if (PrintNatakarji.IsChecked && natakarji.Any())
        {
            doc.Separator('-').Line("Natakarji:");
            foreach (var n in natakarji) doc.LeftRight($"{n.ImeNatakarja} ({n.SteviloRacunov})", $"{n.PrometBruto:F2} EUR", false);
        }
        // Per-waiter VAT lines need both the waiter and the VAT options checked.
        if (PrintNatakarji.IsChecked && PrintDDV.IsChecked && natakarji.Any())
        {
            doc.Separator('-').Line("Natakarji - DDV:");
            foreach (var n in natakarji) doc.Line($"{n.ImeNatakarja}: O22 {n.Osnova22:F2} D22 {n.DDV22:F2} O9 {n.Osnova95:F2} D9 {n.DDV95:F2}");
        }
        doc.Separator('-').CenterLine($"Tiskano: {DateTime.Now:dd.MM.yyyy HH:mm}", false, false).CenterLine("HVALA", false, false).Feed(4).Cut();
        // Returns the send result from ReceiptPrinterService, which the click handler turns into a
        // status message.
        return await ReceiptPrinterService.SendRawAsync(_localDb, doc.ToArray(), "Zaključek blagajne");
    }

    /// <summary>
    /// Groups line items by VAT rate, ascending, and backs the base out of the gross sum: 122.00 at
    /// 22 gives 100.00 base and 22.00 VAT, 109.50 at 9.5 gives 100.00 and 9.50. A rate of 0 or less
    /// keeps the whole sum as base with zero VAT.
    /// </summary>
    private static List<ZakljucekVatRow> BuildVatRows(IEnumerable<PosRacunPostavkaLokalno> postavke)
        => postavke.GroupBy(p => p.StopnjaDDV)
            .OrderBy(g => g.Key)
            .Select(g => {
                var skupaj = g.Sum(x => x.ZnesekSkupaj);
                var osnova = g.Key > 0 ? skupaj / (1 + g.Key / 100m) : skupaj;
                return new ZakljucekVatRow(g.Key, osnova, skupaj - osnova, skupaj);
            })
            .ToList();

    private async Task<List<ZakljucekVatRow>> GetDynamicVatRowsForZakljucekAsync(ZakljucekBlagajneLokalno z)
    {
        // A closing without both boundary receipt ids yields an empty list, which makes printing
        // fall back to the stored specification.
        if (!z.RacunOdID.HasValue || !z.RacunDoID.HasValue) return new();
        // Min and Max are used because the first and last receipts were picked by date, so their
        // ids need not be in ascending order.
        var from = Math.Min(z.RacunOdID.Value, z.RacunDoID.Value);
        var to = Math.Max(z.RacunOdID.Value, z.RacunDoID.Value);
        // All cached receipts are loaded and filtered by local id between the bounds, dropping
        // both cancelled statuses.
        var racuni = (await _localDb.GetPosRacuniAsync(null, null)).Where(r => r.LocalID >= from && r.LocalID <= to && r.Status != "Stornirano" && r.Status != "Storno").ToList();
        var postavke = new List<PosRacunPostavkaLokalno>();
        foreach (var r in racuni) postavke.AddRange(await _localDb.GetPosRacunPostavkeAsync(r.LocalID));
        return BuildVatRows(postavke);
    }

    /// <summary>
    /// One VAT table row: rate, base, VAT and gross for that rate.
    /// </summary>
    private sealed record ZakljucekVatRow(decimal Stopnja, decimal Osnova, decimal Ddv, decimal Skupaj);
}
