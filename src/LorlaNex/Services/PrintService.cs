/*
 * Groups order items by production station and prints one ticket per station on every active
 * printer linked to that station, collecting sent counts and error messages in a PrintResult.
 * PrintNarociloAsync resolves each item's station, buckets the items, then calls
 * NatisniZaMestoAsync once per bucket with a callback that writes that bucket's lines. The
 * single-item methods (added, cancelled, changed quantity) follow the same path for one line.
 * NatisniZaMestoAsync writes the shared header, lets the callback fill the body, adds feed and
 * cut, and sends the resulting bytes to each printer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using ESCPOS_NET.Emitters;
using LorlaNex.Models;
using LorlaNex.Models.LocalCache;

namespace LorlaNex.Services;

/// <summary>
/// Running tally of one print job, possibly merged from several; counts successful sends and
/// gathers error texts.
/// </summary>
public class PrintResult
{
    public int Poslano { get; private set; }
    public List<string> Napake { get; } = new();

    /// <summary>
    /// True only with at least one send and no errors, e.g. 2 sent and 1 error gives false, and 0
    /// sent with no errors is also false.
    /// </summary>
    public bool Success => Poslano > 0 && !Napake.Any();

    /// <summary>
    /// Repeated errors appear once, one per line; with no errors the text is the localized label
    /// plus the send count.
    /// </summary>
    public string Message => Napake.Any()
        ? string.Join(Environment.NewLine, Napake.Distinct())
        : $"{LocalizationService.GetString("Print.Printed")}: {Poslano}";

    public void AddPrinted()
    {
        Poslano++;
    }

    public void AddError(string message)
    {
        // Blank messages are dropped and the rest are stored trimmed.
        if (!string.IsNullOrWhiteSpace(message))
        {
            Napake.Add(message.Trim());
        }
    }

    /// <summary>
    /// Adds the other count and appends its errors; a null argument changes nothing.
    /// </summary>
    public void Merge(PrintResult other)
    {
        if (other == null)
        {
            return;
        }

        Poslano += other.Poslano;
        Napake.AddRange(other.Napake);
    }
}

/// <summary>
/// Tisk naročil na kuhinjske/šank tiskalnike: vsako proizvodno mesto dobi svoj listek
/// na vse tiskalnike, ki so mu povezani.
/// </summary>
public class PrintService : IPrintService
{
    private readonly ILocalDbService _localDb;

    public PrintService(ILocalDbService localDb)
    {
        _localDb = localDb;
    }

    public async Task<PrintResult> PrintNarociloAsync(NarociloLokalno narocilo, List<NarociloPostavkaLokalno> postavke)
    {
        var result = new PrintResult();
        // Keyed by resolved station id; items whose station cannot be resolved all share key 0.
        var poMestih = new Dictionary<int, List<NarociloPostavkaLokalno>>();
        foreach (var postavka in postavke)
        {
            // A missing item station becomes 0, which makes the lookup fall back to the article's
            // default.
            var mestoId = await GetProizvodnoMestoAsync(postavka.ArtikelID, postavka.ProizvodnoMestoID ?? 0);
            if (!poMestih.TryGetValue(mestoId, out var seznam))
            {
                poMestih[mestoId] = seznam = new List<NarociloPostavkaLokalno>();
            }
            seznam.Add(postavka);
        }

        // One ticket per station, with that station's items in their input order.
        foreach (var (mestoId, vrstice) in poMestih)
        {
            await NatisniZaMestoAsync(result, mestoId, L("Print.NewOrder"), narocilo.MizaOznaka, narocilo.DelavecIme, doc =>
            {
                if (!string.IsNullOrWhiteSpace(narocilo.StevilkaNarocila))
                {
                    doc.Line($"{L("Print.Order")}: {narocilo.StevilkaNarocila}").Separator();
                }
                foreach (var p in vrstice)
                {
                    doc.BoldOn().Line($"{p.Kolicina:0.##} x {p.ArtikelNaziv}").BoldOff();
                    if (!string.IsNullOrWhiteSpace(p.Opomba)) doc.Note(p.Opomba);
                }
                // The total sums quantities, e.g. 2 and 1.5 print as 3.5 because the 0.## format
                // drops trailing zeros.
                doc.Separator().Line($"{L("Print.Items")}: {vrstice.Sum(p => p.Kolicina):0.##}");
                if (!string.IsNullOrWhiteSpace(narocilo.Opomba)) doc.Note(narocilo.Opomba);
                if (!string.IsNullOrWhiteSpace(narocilo.OpombaKuhinja)) doc.Note(narocilo.OpombaKuhinja);
            });
        }

        return result;
    }

    public async Task<PrintResult> PrintNovArtikelAsync(string miza, string delavec, string artikelNaziv, decimal kolicina, int artikelId, int proizvodnoMestoId = 0)
    {
        var result = new PrintResult();
        await NatisniZaMestoAsync(result, await GetProizvodnoMestoAsync(artikelId, proizvodnoMestoId), L("Print.AddedItem"), miza, delavec,
            doc => doc.BoldOn().Line($"+{kolicina:0.##} x {artikelNaziv}").BoldOff());
        return result;
    }

    public async Task<PrintResult> PrintStornoArtikelAsync(string miza, string delavec, string artikelNaziv, decimal kolicina, int artikelId, int proizvodnoMestoId = 0)
    {
        var result = new PrintResult();
        await NatisniZaMestoAsync(result, await GetProizvodnoMestoAsync(artikelId, proizvodnoMestoId), L("Print.Cancelled"), miza, delavec,
            doc => doc.BoldOn().Line($"{L("Print.CancelItem")}: -{kolicina:0.##} x {artikelNaziv}").BoldOff());
        return result;
    }

    public async Task<PrintResult> PrintSpremembaKolicineAsync(string miza, string delavec, string artikelNaziv, decimal kolicina, bool jePovecanje, int artikelId, int proizvodnoMestoId = 0)
    {
        var result = new PrintResult();
        // The sign comes from jePovecanje, not from kolicina, e.g. false with kolicina 2 prints
        // the decrease label followed by -2.
        var sprememba = jePovecanje ? $"{L("Print.Increased")}: +" : $"{L("Print.Decreased")}: -";
        await NatisniZaMestoAsync(result, await GetProizvodnoMestoAsync(artikelId, proizvodnoMestoId), L("Print.ChangeItem"), miza, delavec,
            doc => doc.BoldOn().Line($"{sprememba}{kolicina:0.##} x {artikelNaziv}").BoldOff());
        return result;
    }

    /// <summary>
    /// Proizvodno mesto postavke; brez njega privzeto mesto artikla (povezave artikel–mesto, sicer ArtikelCache).
    /// </summary>
    private async Task<int> GetProizvodnoMestoAsync(int artikelId, int proizvodnoMestoId)
    {
        // An explicit station id always wins over article settings.
        if (proizvodnoMestoId > 0)
        {
            return proizvodnoMestoId;
        }

        // Descending on JePrivzeto puts default links first; ties go to the lowest VrstniRed.
        var povezava = (await _localDb.GetProizvodnaMestaZaArtikelAsync(artikelId))
            .OrderByDescending(p => p.JePrivzeto)
            .ThenBy(p => p.VrstniRed)
            .FirstOrDefault();
        // Without any link the article's own station is used, and 0 when the article or its
        // station is absent.
        return povezava?.ProizvodnoMestoID ?? (await _localDb.GetArtikelByIdAsync(artikelId))?.ProizvodnoMestoID ?? 0;
    }

    private async Task NatisniZaMestoAsync(PrintResult result, int proizvodnoMestoId, string naslov, string? miza, string? delavec, Action<EscPosDocument> vsebina)
    {
        var mesto = await _localDb.GetProizvodnoMestoByIdAsync(proizvodnoMestoId);
        var nazivMesta = mesto?.Naziv ?? L("Print.Unknown");
        var tiskalniki = (await _localDb.GetTiskalnikiZaProizvodnoMestoAsync(proizvodnoMestoId))
            .Where(t => t.JeAktiven)
            .ToList();
        // With no active printer the station only records an error; nothing is sent or counted.
        if (tiskalniki.Count == 0)
        {
            result.AddError($"{L("Print.Place")} {nazivMesta}: ni povezanega tiskalnika.");
            return;
        }

        // The ticket is built and rendered once, so every printer of the station gets identical
        // bytes.
        var doc = new EscPosDocument(await EscPosPrintOptions.ForOrderAsync(_localDb)).Begin();
        doc.CenterLine(naslov, bold: true, doubleSize: true);
        doc.CenterLine(nazivMesta, bold: true);
        doc.Separator();
        doc.Line($"{L("Print.Table")}: {(string.IsNullOrWhiteSpace(miza) ? L("Print.Unknown") : miza)}");
        doc.Line($"{L("Print.Waiter")}: {(string.IsNullOrWhiteSpace(delavec) ? L("Print.Unknown") : delavec)}");
        // Local time at print, not the order's time.
        doc.Line(DateTime.Now.ToString("dd.MM.yyyy HH:mm"));
        doc.Separator();
        vsebina(doc);
        doc.Feed(3).Cut();
        var podatki = doc.ToArray();

        foreach (var tiskalnik in tiskalniki)
        {
            // Any type containing TCP, in any case, sends to the IP address; otherwise, including
            // a null type, the USB port is the target.
            var jeTcp = tiskalnik.TipTiskalnika?.Contains("TCP", StringComparison.OrdinalIgnoreCase) == true;
            var cilj = jeTcp ? tiskalnik.IpNaslov : tiskalnik.UsbPort;
            // A missing target is passed as an empty string rather than skipped.
            if (await RawPrintTransport.SendAsync(cilj ?? "", podatki, tiskalnik.TipTiskalnika, tiskalnik.Port))
            {
                result.AddPrinted();
            }
            else
            {
                // LastError is read right after the failed send; a failing printer does not stop
                // the remaining ones.
                result.AddError($"{tiskalnik.Naziv}: {RawPrintTransport.LastError}");
            }
        }
    }

    private static string L(string key) => LocalizationService.GetString(key);
}
