/*
 * Prints a report on the receipt printer. When the snapshot is empty, it is rebuilt first, except
 * on the Zaloga and Menjalnina tabs. Then it builds an ESC/POS document with a header, the
 * caller's body and a footer with feed and cut. The raw bytes are sent to the printer and the
 * outcome is shown in StatusText.
 */
using LorlaNex.Models;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace BrileNix.Pages;

public partial class PorocilaPage : PosContentPage
{
    private async Task PrintCurrentReportAsync(string title, Action<EscPosDocument> build)
    {
        try
        {
            // Pri večini zavihkov najprej osvežimo snapshot istih računov iz cache-a, da natisnjeni
            // REPORT točno ustreza KPI karticam.
            if (_snapshot == ReportSnapshot.Empty && _activeTab is not ("Zaloga" or "Menjalnina"))
                _snapshot = await BuildReportSnapshotAsync();

            var prijava = await _localDb.GetPrijavaAsync();
            var opt = await EscPosPrintOptions.ForReceiptAsync(_localDb);
            var doc = new EscPosDocument(opt)
                .Begin()
                .CenterLine(prijava?.NazivPodjetja ?? "ePOSTerminal", bold: true, doubleSize: opt.PaperWidth == EscPosPaperWidth.Mm80);
            if (!string.IsNullOrWhiteSpace(prijava?.PoslovalnicaNaziv))
                doc.CenterLine(prijava!.PoslovalnicaNaziv!);

            doc.CenterLine($"POROČILO - {title}", bold: true)
                .Separator('-')
                .LeftRight("Obdobje:", $"{_od:dd.MM.yy}-{_do.AddDays(-1):dd.MM.yy}")
                .LeftRight("Tiskano:", DateTime.Now.ToString("dd.MM.yyyy HH:mm"))
                .Separator('-');

            build(doc);

            doc.Separator('-')
               .CenterLine("Konec poročila")
               .Feed(4)
               .Cut();

            // Failure is reported through the returned flag and RawPrintTransport.LastError, not
            // by an exception.
            var ok = await ReceiptPrinterService.SendRawAsync(_localDb, doc.ToArray(), $"Poročilo {title}");
            StatusText.Text = ok
                ? $"Poročilo {title} poslano na tiskalnik."
                : "Tisk ni uspel: " + RawPrintTransport.LastError;
        }
        catch (Exception ex)
        {
            // Exceptions from any step, including the caller's build delegate, end up here.
            StatusText.Text = "Napaka tiskanja: " + ex.Message;
        }
    }

    /// <summary>
    /// Either status spelling counts as cancelled, compared without regard to case.
    /// </summary>
    private static bool IsStorno(PosRacunLokalno r) =>
        string.Equals(r.Status, "Stornirano", StringComparison.OrdinalIgnoreCase)
        || string.Equals(r.Status, "Storno", StringComparison.OrdinalIgnoreCase);
}
