/*
 * Computes point-of-sale report figures for a date range held in _od and _do, shows them, and
 * prints them. BuildReportSnapshotAsync reads receipts, lines, payments, articles and categories
 * from the local cache and folds them into one ReportSnapshot of totals and grouped rows. The
 * period buttons move _od and _do and then reload the tab named in _activeTab through
 * LoadCurrentTabAsync. The float (Menjalnina) buttons save or confirm records and then reload that
 * list. The print buttons format _snapshot, _zalogaRows or _menjalnine into a receipt-style
 * document.
 */
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;
using MauiColor = Microsoft.Maui.Graphics.Color;

namespace BrileNix.Pages;

public partial class PorocilaPage : PosContentPage
{
    private async Task<ReportSnapshot> BuildReportSnapshotAsync()
    {
        // The cache is initialised before any read, because every later query goes through it.
        await _localDb.InitializeAsync();

        var receipts = await _localDb.GetPosRacuniAsync(_od, _do);
        // Reversed (storno) receipts are kept apart so they add to no turnover, VAT, payment,
        // waiter, group or article figure; only their count and absolute sum are reported.
        var nonStorno = receipts.Where(r => !IsStorno(r)).ToList();
        var storno = receipts.Where(IsStorno).ToList();

        var postavke = new List<PosRacunPostavkaLokalno>();
        var placila = new List<PosRacunPlaciloLokalno>();
        // Lines and payments are fetched with two awaited queries per kept receipt, so the number
        // of cache calls grows with the number of receipts in the range.
        foreach (var racun in nonStorno)
        {
            postavke.AddRange(await _localDb.GetPosRacunPostavkeAsync(racun.LocalID));
            placila.AddRange(await _localDb.GetPosRacunPlacilaAsync(racun.LocalID));
        }

        var artikli = await _localDb.GetArtikliAsync();
        var kategorije = await _localDb.GetKategorijeAsync();
        // ToDictionary throws if two articles share an ArtikelID or two categories share a
        // SkupinaProdajnaID.
        var articleMap = artikli.ToDictionary(a => a.ArtikelID, a => a);
        var categoryMap = kategorije.ToDictionary(k => k.SkupinaProdajnaID, k => k.Naziv ?? "Brez skupine");

        var total = nonStorno.Sum(r => r.ZnesekSkupaj);
        var discount = nonStorno.Sum(r => r.Popust);

        var vat = postavke
            .GroupBy(p => p.StopnjaDDV)
            .OrderByDescending(g => g.Key)
            .Select(g =>
            {
                var gross = g.Sum(x => x.ZnesekSkupaj);
                // Line amounts include VAT, so the net base is taken back out of the gross. At 22,
                // a gross of 122 gives 122 / 1.22 = 100 net and 22 VAT; a rate of 0 leaves net
                // equal to gross and VAT at zero.
                var net = g.Key > 0 ? gross / (1 + g.Key / 100m) : gross;
                return new VatReportRow($"{g.Key:F1}%", net, gross - net, gross);
            })
            .ToList();

        var payments = placila
            .GroupBy(p => string.IsNullOrWhiteSpace(p.NacinPlacilaNaziv) ? "Neznano" : p.NacinPlacilaNaziv)
            .Select(g => new PaymentReportRow(g.Key, g.Sum(x => x.Znesek), g.Count()))
            .OrderByDescending(x => x.Znesek)
            .ToList();

        var waiters = nonStorno
            .GroupBy(r => string.IsNullOrWhiteSpace(r.DelavecIme) ? "Neznan" : r.DelavecIme)
            .Select(g =>
            {
                var promet = g.Sum(x => x.ZnesekSkupaj);
                var count = g.Count();
                // The average is the waiter's turnover over their receipt count, so 300 over 4
                // receipts gives 75.
                return new WaiterReportRow(g.Key, promet, count, count > 0 ? promet / count : 0);
            })
            .OrderByDescending(x => x.Promet)
            .ToList();

        var articles = postavke
            .GroupBy(p => new { p.ArtikelID, p.ArtikelNaziv })
            .Select(g =>
            {
                var qty = g.Sum(x => x.Kolicina);
                var promet = g.Sum(x => x.ZnesekSkupaj);
                return new ArticleReportRow(
                    g.Key.ArtikelID,
                    g.Key.ArtikelNaziv ?? "Artikel",
                    qty,
                    promet,
                    qty != 0 ? promet / qty : 0);
            })
            .OrderByDescending(x => x.Promet)
            .ThenBy(x => x.Naziv)
            .ToList();

        var groups = postavke
            .GroupBy(p =>
            {
                // A line falls into the fallback group when its article is unknown, has no sales
                // group, or points to a category that is not in the map.
                if (articleMap.TryGetValue(p.ArtikelID, out var artikel)
                    && artikel.SkupinaProdajnaID.HasValue
                    && categoryMap.TryGetValue(artikel.SkupinaProdajnaID.Value, out var categoryName))
                    return categoryName;

                return "Brez skupine";
            })
            .Select(g =>
            {
                var promet = g.Sum(x => x.ZnesekSkupaj);
                // The share is taken against the receipt total rather than the sum of line
                // amounts; a group with 250 out of 1000 shows 25. A total of zero or less gives 0.
                return new GroupReportRow(g.Key, g.Sum(x => x.Kolicina), promet, total > 0 ? promet / total * 100 : 0);
            })
            .OrderByDescending(x => x.Promet)
            .ToList();

        return new ReportSnapshot(
            total,
            discount,
            nonStorno.Count,
            nonStorno.Count > 0 ? total / nonStorno.Count : 0,
            storno.Count,
            storno.Sum(r => Math.Abs(r.ZnesekSkupaj)),
            payments,
            vat,
            waiters,
            groups,
            articles);
    }

    private void UpdateSummary(ReportSnapshot snapshot)
    {
        BlagajnaPromet.Text = $"{snapshot.Total:F2} EUR";
        SteviloRacunovText.Text = snapshot.ReceiptCount.ToString();
        PovprecniRacunText.Text = $"{snapshot.Average:F2} EUR";
        StornoText.Text = $"{snapshot.StornoTotal:F2} EUR";
        // The period label is refreshed along with the totals, so it matches the range the figures
        // came from.
        OsveziObdobje();
    }

    private async Task LoadCurrentTabAsync()
    {
        // Any tab name other than the five listed, including an unset one, loads the cash register
        // view.
        switch (_activeTab)
        {
            case "Natakarji":
                await NaloziNatakarjeAsync();
                break;
            case "Skupine":
                await NaloziSkupineAsync();
                break;
            case "Artikli":
                await NaloziArtikleAsync();
                break;
            case "Zaloga":
                await NaloziZalogoAsync();
                break;
            case "Menjalnina":
                await NaloziMenjalninoAsync();
                break;
            default:
                await NaloziBlagajnoAsync();
                break;
        }
    }

    private void OsveziObdobje()
    {
        // _do is treated as an exclusive end and shown one day earlier. The "today" filter sets
        // today to tomorrow, so the label reads today to today.
        ObdobjeText.Text = $"{_od:dd.MM.yyyy} - {_do.AddDays(-1):dd.MM.yyyy}";
    }

    private async void LoadDashboard_Click(object sender, EventArgs e)
    {
        await LoadCurrentTabAsync();
    }

    private async void FilterDanes_Click(object sender, EventArgs e)
    {
        _od = DateTime.Today;
        _do = DateTime.Today.AddDays(1);
        await LoadCurrentTabAsync();
    }

    private async void FilterVceraj_Click(object sender, EventArgs e)
    {
        _od = DateTime.Today.AddDays(-1);
        _do = DateTime.Today;
        await LoadCurrentTabAsync();
    }

    private async void FilterTeden_Click(object sender, EventArgs e)
    {
        // Seven days back through today, which is eight calendar days once the exclusive end is
        // counted.
        _od = DateTime.Today.AddDays(-7);
        _do = DateTime.Today.AddDays(1);
        await LoadCurrentTabAsync();
    }

    private async void FilterMesec_Click(object sender, EventArgs e)
    {
        _od = DateTime.Today.AddMonths(-1);
        _do = DateTime.Today.AddDays(1);
        await LoadCurrentTabAsync();
    }

    private async void OdMinus_Click(object sender, EventArgs e)
    {
        _od = _od.AddDays(-1);
        await LoadCurrentTabAsync();
    }

    private async void OdPlus_Click(object sender, EventArgs e)
    {
        // The start moves forward only while it stays strictly before the end, so at least one day
        // always remains. DoMinus applies the same rule from the other side.
        if (_od.AddDays(1) < _do)
            _od = _od.AddDays(1);
        await LoadCurrentTabAsync();
    }

    private async void DoMinus_Click(object sender, EventArgs e)
    {
        if (_do.AddDays(-1) > _od)
            _do = _do.AddDays(-1);
        await LoadCurrentTabAsync();
    }

    private async void DoPlus_Click(object sender, EventArgs e)
    {
        _do = _do.AddDays(1);
        await LoadCurrentTabAsync();
    }

    private async void Nazaj_Click(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void DodeliMenjalnino_Click(object sender, EventArgs e)
    {
        // decimal.TryParse uses the current culture. Empty, non-numeric, zero or negative input is
        // refused with an alert, and nothing is saved.
        if (!decimal.TryParse(MenjalninaZnesekBox.Text, out var amount) || amount <= 0)
        {
            await DisplayAlert("Menjalnina", "Vnesi veljaven znesek menjalnine.", "OK");
            return;
        }

        // The waiter name comes from the stored setting, with the second argument used as the
        // fallback.
        var natakar = await _localDb.GetNastavitevAsync("CurrentDelavecIme", "Natakar");
        await _localDb.SaveMenjalninaAsync(new Menjalnina
        {
            Natakar = natakar,
            Datum = DateTime.Now,
            MenjalninaZnesek = amount,
            ZaVrniti = amount,
            Status = "Dodeljeno"
        });
        await NaloziMenjalninoAsync();
    }

    private async void PotrdiMenjalnino_Click(object sender, EventArgs e)
    {
        if (_menjalnine.Count == 0)
        {
            StatusText.Text = "Ni menjalnine za potrditev.";
            return;
        }

        // Only records not already marked confirmed are touched, compared without regard to case,
        // with one cache call per record ID.
        foreach (var item in _menjalnine.Where(x => !string.Equals(x.Status, "Potrjeno", StringComparison.OrdinalIgnoreCase)))
            await _localDb.PotrdiMenjalninoAsync(item.ID);

        await NaloziMenjalninoAsync();
    }

    private async void RocniVnos_Click(object sender, EventArgs e)
    {
        var gotovinaText = await DisplayPromptAsync("Menjalnina", "Gotovina pri natakarju", keyboard: Microsoft.Maui.Keyboard.Numeric);
        // A cancelled or non-numeric cash prompt ends the manual entry before anything is saved.
        if (!decimal.TryParse(gotovinaText, out var gotovina))
            return;

        var karticeText = await DisplayPromptAsync("Menjalnina", "Kartice", keyboard: Microsoft.Maui.Keyboard.Numeric);
        // A failed parse leaves kartica at 0, so the card amount is optional.
        decimal.TryParse(karticeText, out var kartica);

        var natakar = await _localDb.GetNastavitevAsync("CurrentDelavecIme", "Natakar");
        await _localDb.SaveMenjalninaAsync(new Menjalnina
        {
            Natakar = natakar,
            Datum = DateTime.Now,
            Gotovina = gotovina,
            Kartica = kartica,
            ZaVrniti = gotovina,
            Status = "Ročni vnos"
        });
        await NaloziMenjalninoAsync();
    }

    private async void TiskajBlagajno_Click(object sender, EventArgs e)
    {
        // The figures come from whatever _snapshot holds, so the printout reflects the last loaded
        // range, not the range as it is now.
        await PrintCurrentReportAsync("BLAGAJNA", doc =>
        {
            doc.LeftRight("Promet:", $"{_snapshot.Total:F2} EUR", true)
               .LeftRight("Računi:", _snapshot.ReceiptCount.ToString())
               .LeftRight("Povprečje:", $"{_snapshot.Average:F2} EUR")
               .LeftRight("Popust:", $"{_snapshot.Discount:F2} EUR")
               .LeftRight("Storno:", $"{_snapshot.StornoTotal:F2} EUR")
               .Separator('-')
               .Line("Načini plačil:");
            foreach (var payment in _snapshot.Payments)
                doc.LeftRight($"{payment.Naziv} ({payment.Stevilo})", $"{payment.Znesek:F2}");
            // The VAT block is printed only when there are VAT rows. The rate is left-aligned in
            // five characters, followed by base, VAT and gross.
            if (_snapshot.Vat.Any())
            {
                doc.Separator('-').Line("DDV:");
                foreach (var vat in _snapshot.Vat)
                    doc.Line($"{vat.StopnjaText,-5} O:{vat.Osnova:F2} D:{vat.Ddv:F2} S:{vat.Skupaj:F2}");
            }
        });
    }

    private async void TiskajNatakarje_Click(object sender, EventArgs e)
    {
        await PrintCurrentReportAsync("NATAKARJI", doc =>
        {
            foreach (var waiter in _snapshot.Waiters)
                doc.LeftRight(waiter.Ime, $"{waiter.Promet:F2} EUR", true)
                   .LeftRight($"Računi: {waiter.Stevilo}", $"Povp: {waiter.Povprecje:F2}");
        });
    }

    private async void TiskajSkupine_Click(object sender, EventArgs e)
    {
        await PrintCurrentReportAsync("SKUPINE", doc =>
        {
            foreach (var group in _snapshot.Groups)
                doc.LeftRight($"{group.Naziv} ({group.Kolicina:F2})", $"{group.Promet:F2} EUR");
        });
    }

    private async void TiskajArtikle_Click(object sender, EventArgs e)
    {
        await PrintCurrentReportAsync("ARTIKLI", doc =>
        {
            // Articles are already sorted by turnover, so the print keeps the 60 best-selling
            // rows.
            foreach (var article in _snapshot.Articles.Take(60))
                doc.LeftRight($"{article.Naziv} x{article.Kolicina:F2}", $"{article.Promet:F2}");
        });
    }

    private async void TiskajZalogo_Click(object sender, EventArgs e)
    {
        // Stock is loaded on demand when nothing has been loaded yet, and at most 80 rows are
        // printed.
        if (_zalogaRows.Count == 0)
            await NaloziZalogoAsync();

        await PrintCurrentReportAsync("ZALOGA", doc =>
        {
            foreach (var item in _zalogaRows.Take(80))
                doc.LeftRight(item.ArtikelNaziv, $"{item.KolicinaNaZalogi:F2}")
                   .Line($"  {item.Status}");
        });
    }

    private async void TiskajMenjalnino_Click(object sender, EventArgs e)
    {
        if (_menjalnine.Count == 0)
            await NaloziMenjalninoAsync();

        await PrintCurrentReportAsync("MENJALNINA", doc =>
        {
            // Totals are summed over every loaded float record before the per-waiter lines, and a
            // missing waiter name prints as the fallback.
            doc.LeftRight("Gotovina:", $"{_menjalnine.Sum(x => x.Gotovina):F2} EUR")
               .LeftRight("Kartice:", $"{_menjalnine.Sum(x => x.Kartica):F2} EUR")
               .LeftRight("Za vrniti:", $"{_menjalnine.Sum(x => x.ZaVrniti):F2} EUR", true)
               .Separator('-');
            foreach (var item in _menjalnine)
                doc.LeftRight(item.Natakar ?? "Natakar", $"{item.ZaVrniti:F2}")
                   .Line($"  {item.Status}");
        });
    }
}
