/*
 * Issues point-of-sale receipts. Each receipt is saved to the local database first, then sent to
 * the backend API, then printed as ESC/POS bytes, with a text file written when printing is off
 * target or fails. CreateAndSendRacunAsync drives the flow: it resolves the worker, copies any
 * locally built Slovenian fiscal data into the RacunData, and marks the table's open order as paid
 * or creates a new one. It then stores the receipt, items and payments, syncs them with the stored
 * auth token and finally calls PrintRacunAsync. PrintRacunAsync reads the print settings and hands
 * bytes from GenerateReceiptAsync to ReceiptPrinterService; fixed-width columns come from Fit, in
 * Slovene, Macedonian or Albanian. PrintCopyAsync rebuilds a RacunData from stored rows and
 * reprints it, counting copies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using LorlaNex.Models;
using LorlaNex.Models.LocalCache;

namespace LorlaNex.Services
{
    // ═══════════════════════════════════════════════════════════════
    //  RacunService
    // ═══════════════════════════════════════════════════════════════
    public class RacunService : IRacunService
    {
        /// <summary>
        /// Backend client; it receives the login token just before the receipt and order-status
        /// calls in CreateAndSendRacunAsync.
        /// </summary>
        private readonly IApiService _apiService;
        /// <summary>
        /// Local store for settings, login data, orders and receipts. Every setting is read again
        /// on each call rather than cached, so a settings change applies to the next receipt.
        /// </summary>
        private readonly ILocalDbService _localDb;

        // ── PrintQueue (Windows RAW spooler) ──────────────────────
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DOCINFO
        {
            /// <summary>
            /// Wide-string layout of the winspool DOC_INFO_1 structure. Only the datatype matters
            /// here: "RAW" makes the spooler pass the bytes to the printer unchanged.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)] public string pDocName;
            [MarshalAs(UnmanagedType.LPWStr)] public string pOutputFile;
            [MarshalAs(UnmanagedType.LPWStr)] public string pDatatype;
        }

        /// <summary>
        /// P/Invoke bindings to the Windows spooler. With SetLastError = true,
        /// Marshal.GetLastWin32Error reports why a call returned false.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinter",       CharSet = CharSet.Unicode, SetLastError = true)] private static extern bool OpenPrinter(string pPrinterName, out nint phPrinter, nint pDefault);
        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter",      SetLastError = true)] private static extern bool ClosePrinter(nint hPrinter);
        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinter",   CharSet = CharSet.Unicode, SetLastError = true)] private static extern bool StartDocPrinter(nint hPrinter, int Level, [In] ref DOCINFO pDocInfo);
        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter",     SetLastError = true)] private static extern bool EndDocPrinter(nint hPrinter);
        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter",  SetLastError = true)] private static extern bool StartPagePrinter(nint hPrinter);
        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter",    SetLastError = true)] private static extern bool EndPagePrinter(nint hPrinter);
        [DllImport("winspool.Drv", EntryPoint = "WritePrinter",      SetLastError = true)] private static extern bool WritePrinter(nint hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        /// <summary>
        /// Both dependencies are stored as given; the class keeps no other state between calls.
        /// </summary>
        public RacunService(IApiService apiService, ILocalDbService localDb)
        {
            _apiService = apiService;
            _localDb = localDb;
        }

        // ═══════════════════════════════════════════════════════════
        //  PrintQueue + settings
        // ═══════════════════════════════════════════════════════════
        private async Task<bool> ShouldAutoPrintRacunAsync()
        {
            // The default "True" means receipts print automatically when the setting is absent.
            // bool.Parse accepts "True"/"False" in any letter case.
            var val = await _localDb.GetNastavitevAsync("RacunAvtomatskiTisk", "True");
            return bool.Parse(val);
        }

        private async Task<bool> IsTestModeAsync()
        {
            // When this setting is true, PrintRacunAsync writes a text file instead of sending
            // bytes to a printer.
            var val = await _localDb.GetNastavitevAsync("PrintTestMode", "False");
            return bool.Parse(val);
        }

        private async Task<string> GetPrinterNameAsync()
        {
            // The USB port setting takes priority; the printer-name setting is read only when the
            // port is empty. An empty result means no printer is configured.
            var name = await _localDb.GetNastavitevAsync("RacunUsbPort", "");
            if (string.IsNullOrEmpty(name))
                name = await _localDb.GetNastavitevAsync("RacunPrinterName", "");
            return name;
        }

        // ── Windows RAW spooler → ESC/POS printer ─────────────────
        private bool SendRawToPrinter(string printerName, byte[] data)
        {
            // Zero marks "not opened", so the finally block closes the handle only if OpenPrinter
            // succeeded.
            nint hPrinter = nint.Zero;
            try
            {
                // Level-1 document info with a null output file sends the job to the printer
                // rather than to a file.
                var di = new DOCINFO
                {
                    pDocName = "ePOSTerminal Račun",
                    pOutputFile = null,
                    pDatatype = "RAW"
                };
                // The error code is read right after the failed call, while it still belongs to
                // OpenPrinter.
                if (!OpenPrinter(printerName, out hPrinter, nint.Zero))
                {
                    int err = Marshal.GetLastWin32Error();
                    System.Diagnostics.Debug.WriteLine(
                        $"OpenPrinter failed: {err} for printer '{printerName}'");
                    return false;
                }

                // If the document cannot start, nothing else has been opened except the printer
                // handle, which the finally block closes.
                if (!StartDocPrinter(hPrinter, 1, ref di))
                    return false;

                // Each failure unwinds only the stages already started, in reverse order: page
                // first, then document.
                if (!StartPagePrinter(hPrinter)) { EndDocPrinter(hPrinter); return false; }
                // The byte count written is discarded; success depends only on the call's return
                // value.
                if (!WritePrinter(hPrinter, data, data.Length, out _)) { EndPagePrinter(hPrinter); EndDocPrinter(hPrinter); return false; }
                EndPagePrinter(hPrinter);
                EndDocPrinter(hPrinter);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"WritePrinter ex: {ex}");
                return false;
            }
            finally
            {
                // This runs on every path, including exceptions, so the spooler handle is released
                // exactly once.
                if (hPrinter != nint.Zero) ClosePrinter(hPrinter);
            }
        }
        // ── PrintRacun s PrintQueue ───────────────────────────────
        // ── Helper: bruto se mora izpisati ┘ cart item ima Popust/% ; tukaj dodamo RacunData fallback ────
        private static decimal GetBrutoZnesek(CartItem item) => item.Kolicina * (item.Artikel?.ProdajnaCena ?? item.Cena);

        /// <summary>
        /// An absolute discount amount takes priority over the percentage. Example: quantity 2 at
        /// 5.00 gives a gross of 10.00; with Popust 0 and PopustProcent 10 the discount is 1.00,
        /// while Popust 1.50 would give 1.50 whatever the percentage.
        /// </summary>
        private static decimal GetPopustZnesek(CartItem item) => item.Popust > 0 ? item.Popust : GetBrutoZnesek(item) * (item.PopustProcent / 100m);

        /// <summary>
        /// The net line total is taken as stored on the cart item, not recomputed from gross minus
        /// discount.
        /// </summary>
        private static decimal GetSkupajPoPopustu(CartItem item) => item.Skupaj;
        /// <summary>
        /// Returns true only when the job was accepted by the printer or test mode wrote a file;
        /// every other path returns false. forcePrint skips the auto-print setting but not test
        /// mode. When no printer is configured or the send fails, the receipt is still saved as a
        /// text file.
        /// </summary>
        private async Task<bool> PrintRacunAsync(RacunData data, string stevilkaRacuna, bool forcePrint = false)
        {
            // Preveri ali je tisk vklopljen
            if (!forcePrint && !await ShouldAutoPrintRacunAsync())
            {
                System.Diagnostics.Debug.WriteLine("Tisk račun: IZKLOPLJEN");
                return false;
            }

            // Test mode - shrani v datoteko
            if (await IsTestModeAsync())
            {
                // In test mode, saving the file counts as a successful print, so PrintCopyAsync
                // also raises the copy counter.
                await SaveToFileAsync(data, stevilkaRacuna);
                return true;
            }

            // VAŽNO: Preveri če sploh imamo tiskalnik v nastavitvah
            var portName = await GetPrinterNameAsync();
            // The name is only checked for presence and logged here;
            // ReceiptPrinterService.SendRawAsync is handed the local database rather than this
            // name.
            if (string.IsNullOrEmpty(portName))
            {
                System.Diagnostics.Debug.WriteLine("Tisk: Ni izbranega tiskalnika, shrani v datoteko");
                await SaveToFileAsync(data, stevilkaRacuna);
                return false;
            }

            // VAŽNO: Poskusi tisk samo na konfiguriran tiskalnik. Preview, POS59 in drugi
            // virtualni Windows tiskalniki nikoli ne smejo sprejeti RAW ESC/POS ukazov.
            try
            {
                // The receipt is built before sending, so an error while generating it also falls
                // into the file fallback below.
                var bytes = await GenerateReceiptAsync(data, stevilkaRacuna);
                var success = await ReceiptPrinterService.SendRawAsync(_localDb, bytes, "ePOSTerminal Račun");

                // A false result from the sender is not an exception; it gets the same file
                // fallback as a thrown error but returns false.
                if (!success)
                {
                    System.Diagnostics.Debug.WriteLine("Tisk: Konfiguriran tiskalnik ni dostopen, shrani v datoteko");
                    await SaveToFileAsync(data, stevilkaRacuna);
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine($"Tisk uspešen na {portName}");
                }

                return success;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Tisk napaka: {ex.Message}");
                await SaveToFileAsync(data, stevilkaRacuna);
                return false;
            }
        }
        /// <summary>
        /// Builds the whole receipt as one ESC/POS byte array. The sections appear in this order:
        /// header, receipt details, items, totals, VAT breakdown, payments, Slovenian fiscal block,
        /// and a footer with feed and cut. Column widths follow opts.Columns, and the text language
        /// follows opts.Language.
        /// </summary>
        private async Task<byte[]> GenerateReceiptAsync(RacunData data, string stevilkaRacuna)
        {
            // Login data may be missing; every field then falls back to an empty string, and the
            // company name falls back to "ePOSTerminal".
            var prijava = await _localDb.GetPrijavaAsync();
            var podjetje = prijava?.NazivPodjetja ?? "ePOSTerminal";
            var poslovalnicaNaziv = prijava?.PoslovalnicaNaziv ?? "";
            var naslov = prijava?.NaslovFirme ?? prijava?.PoslovalnicaNaslov ?? "";
            var davcna = prijava?.DavcnaStevilka ?? "";

            // The stored issue date is used when present (for example on a copy); a new receipt
            // without one gets the current time.
            var datumIzdaje = data.DatumIzdaje ?? DateTime.Now;
            // This is empty unless the receipt already carries fiscal data and Slovenian
            // fiscalisation is enabled.
            var fursStevilka = await BuildSlovenijaFursStevilkaAsync(data, stevilkaRacuna, datumIzdaje);
            // Paper width, column count and language all come from stored receipt settings.
            var opts = await EscPosPrintOptions.ForReceiptAsync(_localDb);
            var lang = NormalizePrintLanguage(opts.Language);
            // Decides whether the fiscal block below may be printed; the country comes from the
            // login data.
            var isSlovenia = IsSlovenia(prijava?.DrzavaPodjetja);
            var doc = new EscPosDocument(opts)
                .Begin();

            // The separators span the full paper width, so they match the widths used by the
            // column helpers below.
            var cols = opts.Columns;
            var line1 = new string('=', cols);
            var line2 = new string('-', cols);

            // Glave
            doc.AlignCenter()
                .Line(line1)
                .CenterLine((!string.IsNullOrWhiteSpace(poslovalnicaNaziv) ? poslovalnicaNaziv : podjetje), true, false)
                .CenterLine(data.BlagajnaID > 0 ? $"{ReceiptText(lang, "Register")} {data.BlagajnaID}" : "")
                .Line(line1)
                .AlignLeft();

            // Surovi podatki
            if (!string.IsNullOrWhiteSpace(naslov)) doc.Line(naslov);
            // The header line above prefers the branch name over the company name. Its register
            // line is an empty string when BlagajnaID is 0 or less, and the tax number line is
            // left out when blank.
            if (!string.IsNullOrWhiteSpace(davcna)) doc.Line($"{ReceiptText(lang, "VatId")}: {davcna}");
            doc.Line($"{ReceiptText(lang, "Receipt")}: {stevilkaRacuna}");
            doc.Line($"{ReceiptText(lang, "Date")}: {datumIzdaje:dd.MM.yyyy HH:mm:ss}");
            doc.Line($"{ReceiptText(lang, "Waiter")}: {(!string.IsNullOrWhiteSpace(data.DelavecIme) ? data.DelavecIme : "-")}");
            if (!string.IsNullOrWhiteSpace(data.MizaOznaka)) doc.Line($"{ReceiptText(lang, "Table")}: {data.MizaOznaka}");
            if (!string.IsNullOrWhiteSpace(data.Opomba)) doc.Line($"{ReceiptText(lang, "Note")}: {data.Opomba.Trim()}");

            // The header row uses the same column widths as ReceiptItemLine, so labels sit above
            // their values.
            doc.Line(line2)
                .Line(ReceiptItemsHeader(cols, lang))
                .Line(line2);

            // Postavke + DDV skupine
            var ddvGroups = new Dictionary<decimal, (decimal osnova, decimal ddv)>();
            // A null item list is treated as empty, which makes the totals below fall back to the
            // amounts on RacunData.
            var items = data.Postavke ?? new List<CartItem>();

            foreach (var item in items)
            {
                // Product data on the item, when attached, overrides the item's own name, price
                // and VAT rate.
                var naziv = item.Artikel?.Naziv ?? item.Naziv ?? "";
                var cena = item.Artikel?.ProdajnaCena ?? item.Cena;
                var skupaj = GetSkupajPoPopustu(item);
                var ddv = item.Artikel?.StopnjaDDV ?? item.StopnjaDDV;
                // A rate of zero or below is printed and grouped as 22%.
                if (ddv <= 0) ddv = 22.0m; // Privzeta DDV stopnja

                // Izračunaj osnovu in DDV iz skupaj
                var osnova = Math.Round(skupaj / (1m + ddv / 100m), 2);
                // VAT is extracted from the net total, which already includes VAT. Example: 12.20
                // at 22% gives a base of 12.20 / 1.22 = 10.00 and VAT of 2.20. Only the base is
                // rounded, so base plus VAT always equals the line total exactly.
                var ddvZnesek = skupaj - osnova;

                // Zberi po DDV stopnji
                if (!ddvGroups.ContainsKey(ddv))
                    ddvGroups[ddv] = (0m, 0m);
                // Amounts are summed per rate, so all items at the same rate form one row of the
                // VAT breakdown.
                var prev = ddvGroups[ddv];
                ddvGroups[ddv] = (prev.osnova + osnova, prev.ddv + ddvZnesek);

                // The printed unit price is the undiscounted price, while the amount column shows
                // the discounted line total.
                doc.Line(ReceiptItemLine(cols, item.Kolicina, naziv, cena, ddv, skupaj));
                // The discount line shows the percentage field, but its amount comes from
                // GetPopustZnesek, which prefers an absolute Popust. A line with only an absolute
                // discount therefore shows 0.0% beside the real amount.
                if (GetPopustZnesek(item) > 0)
                    doc.Line($"  * {ReceiptText(lang, "Discount")} {item.PopustProcent:F1}% (-{GetPopustZnesek(item):N2})");
                if (!string.IsNullOrWhiteSpace(item.Opomba))
                    doc.Line($"  * {item.Opomba.Trim()}");
            }

            // SubTotal + Popust + Za placilo
            doc.Line(line2);
            // With items, the totals are summed per item. Without items, the gross is
            // reconstructed as TotalZnesek + Popust. Example: total 18.00 with discount 2.00
            // prints a subtotal of 20.00.
            var bruto = items.Any() ? items.Sum(GetBrutoZnesek) : (data.TotalZnesek + data.Popust);
            var popust = items.Any() ? items.Sum(GetPopustZnesek) : data.Popust;
            var zaPlacilo = items.Any() ? items.Sum(GetSkupajPoPopustu) : data.TotalZnesek;
            // The subtotal and discount lines appear only when there is a discount; otherwise only
            // the bold amount to pay is printed.
            if (popust > 0)
            {
                doc.Line(AmountLine(cols, $"{ReceiptText(lang, "Total")}:", bruto));
                doc.Line(AmountLine(cols, $"{ReceiptText(lang, "Discount")}:", -popust));
            }
            // Bold is switched off right after the line, so only the amount to pay prints in bold.
            doc.BoldOn()
                .Line(AmountLine(cols, ReceiptText(lang, "ToPay").ToUpperInvariant() + ":", zaPlacilo))
                .BoldOff();

            // DDV Specificacija
            doc.Line(line2)
                .Line("")
                .Line(ReceiptText(lang, "VatSpec").ToUpperInvariant() + ":")
                .Line(VatHeader(cols, lang))
                .Line(line2);

            // Rates are sorted in ascending order, so for example 9.5% prints before 22%, whatever
            // order the items came in.
            foreach (var kvp in ddvGroups.OrderBy(x => x.Key))
            {
                var stopnja = kvp.Key;
                var (osnova, ddv) = kvp.Value;

                doc.Line(VatLine(cols, stopnja, osnova, ddv));
            }

            // Each total adds up the already rounded group values, so the total row matches the
            // sum of the printed rows.
            var totalOsnova = ddvGroups.Sum(x => x.Value.osnova);
            var totalDDV = ddvGroups.Sum(x => x.Value.ddv);

            doc.Line(line2)
                .Line(VatTotalLine(cols, totalOsnova, totalDDV, lang))
                .Line(line2);

            // Placila
            if (data.Placila != null && data.Placila.Any())
            {
                // The payment section is printed only when at least one payment exists, and so is
                // the change line that goes with it.
                doc.Line("")
                    .Line(ReceiptText(lang, "PaymentMethod").ToUpperInvariant() + ":");

                foreach (var p in data.Placila)
                {
                    // The display name comes from the payment method name, then the generic name,
                    // then the ID: 1 is cash, 2 is card and anything else is other. The result is
                    // translated only when it matches a known cash/card/other word.
                    var value = !string.IsNullOrWhiteSpace(p.NacinPlacilaNaziv) ? p.NacinPlacilaNaziv :
                                (!string.IsNullOrWhiteSpace(p.Naziv) ? p.Naziv : p.NacinPlacilaID switch { 1 => "Gotovina", 2 => "Kartica", _ => "Drugo" });
                    var naziv = TranslatePaymentName(lang, value);

                    doc.Line(PaymentLine(cols, naziv, p.Znesek));
                }

                // Change is the amount paid minus the amount to pay. Example: 20.00 paid on 17.30
                // prints 2.70; an exact or short payment prints no change line.
                var vraceno = data.Placila.Sum(p => p.Znesek) - zaPlacilo;
                if (vraceno > 0)
                    doc.Line(PaymentLine(cols, ReceiptText(lang, "Change") + ":", vraceno));

                doc.Line(line2);
            }

            // Slovenska fiskalizacija (ZOI / EOR / QR)
            if (isSlovenia && (!string.IsNullOrWhiteSpace(data.ZOI) || !string.IsNullOrWhiteSpace(data.EOR) || !string.IsNullOrWhiteSpace(data.QRVsebina)))
            {
                // This block prints only for a Slovenian company with at least one of ZOI, EOR or
                // QR content present.
                doc.Line($"{ReceiptText(lang, "Fiscal").ToUpperInvariant()}:");
                if (!string.IsNullOrWhiteSpace(fursStevilka)) doc.Line($"FURS st.: {fursStevilka}");
                if (!string.IsNullOrWhiteSpace(data.ZOI)) doc.Line($"ZOI: {data.ZOI}");
                // The EOR line is always printed in this block; without an EOR it shows the
                // translated "waiting for FURS" text.
                doc.Line($"EOR: {(!string.IsNullOrWhiteSpace(data.EOR) ? data.EOR : ReceiptText(lang, "WaitFurs"))}");
                // The QR module size is 3 on 58 mm paper and 5 on any other width.
                if (!string.IsNullOrWhiteSpace(data.QRVsebina))
                    doc.QrCode(data.QRVsebina, opts.PaperWidth == EscPosPaperWidth.Mm58 ? (byte)3 : (byte)5);
                // The status is shown only while the EOR is missing; once an EOR exists, the
                // status line is left out.
                if (!string.IsNullOrWhiteSpace(data.FursStatus) && string.IsNullOrWhiteSpace(data.EOR)) doc.Line($"FURS: {data.FursStatus}");
            }

            // The footer is centred, then four blank lines are fed before the cut command.
            doc.AlignCenter()
                .Line(ReceiptText(lang, "ThankYou").ToUpperInvariant())
                .Line("www.pos-vendor.example")
                .Feed(4)
                .Cut();

            // The document is turned into bytes only at the end, so the whole receipt is sent as a
            // single job.
            return doc.ToArray();
        }

        /// <summary>
        /// The compact layout below 48 columns adds up to 4+12+6+4+6 = 32 characters; the wide
        /// layout adds up to 5+21+8+6+8 = 48. Only the last column is right-aligned in the header.
        /// </summary>
        private static string ReceiptItemsHeader(int columns, string lang)
        {
            if (columns < 48)
                return Fit(ReceiptText(lang, "QtyShort"), 4) + Fit(ReceiptText(lang, "Name"), 12) + Fit(ReceiptText(lang, "Price"), 6) + Fit(ReceiptText(lang, "Vat"), 4) + Fit(ReceiptText(lang, "Amount"), 6, true);
            return Fit(ReceiptText(lang, "QtyShort"), 5) + Fit(ReceiptText(lang, "Name"), 21) + Fit(ReceiptText(lang, "Price"), 8) + Fit(ReceiptText(lang, "VatPercent"), 6) + Fit(ReceiptText(lang, "Amount"), 8, true);
        }

        /// <summary>
        /// Uses the same widths as ReceiptItemsHeader. Quantity drops trailing zeros (2.50 prints
        /// as "2.5"). On narrow paper the VAT rate is a whole number and the price is
        /// right-aligned; on wide paper the rate has one decimal.
        /// </summary>
        private static string ReceiptItemLine(int columns, decimal kolicina, string naziv, decimal cena, decimal ddv, decimal znesek)
        {
            if (columns < 48)
                return Fit($"{kolicina:0.##}", 4) +
                       Fit(naziv, 12) +
                       Fit($"{cena:N2}", 6, true) +
                       Fit($"{ddv:N0}", 4, true) +
                       Fit($"{znesek:N2}", 6, true);

            return Fit($"{kolicina:0.##}", 5) +
                   Fit(naziv, 21) +
                   Fit($"{cena:N2}", 8) +
                   Fit($"{ddv:N1}", 6) +
                   Fit($"{znesek:N2}", 8, true);
        }

        /// <summary>
        /// The label gets 13 or 15 characters and the amount with " EUR" fills the rest,
        /// right-aligned, so the line spans exactly the column count.
        /// </summary>
        private static string AmountLine(int columns, string label, decimal amount)
        {
            if (columns < 48)
                return Fit(label, 13) + Fit($"{amount:N2} EUR", columns - 13, true);
            return Fit(label, 15) + Fit($"{amount:N2} EUR", columns - 15, true);
        }

        /// <summary>
        /// In the compact layout the rate column also uses the "Vat" label, so that heading appears
        /// twice; the wide layout uses "Rate" instead.
        /// </summary>
        private static string VatHeader(int columns, string lang)
        {
            if (columns < 48)
                return Fit(ReceiptText(lang, "Vat"), 7) + Fit(ReceiptText(lang, "Base"), 9) + Fit(ReceiptText(lang, "Vat"), 8) + Fit(ReceiptText(lang, "Total"), 8, true);
            return Fit(ReceiptText(lang, "Rate"), 10) + Fit(ReceiptText(lang, "Base"), 13) + Fit(ReceiptText(lang, "Vat"), 13) + Fit(ReceiptText(lang, "Total"), 10, true);
        }

        /// <summary>
        /// The rate has one decimal and a percent sign, and the last column is base plus VAT. The
        /// widths match VatHeader: 7+9+8+8 compact, 10+13+13+10 wide.
        /// </summary>
        private static string VatLine(int columns, decimal stopnja, decimal osnova, decimal ddv)
        {
            if (columns < 48)
                return Fit($"{stopnja:N1}%", 7) + Fit($"{osnova:N2}", 9) + Fit($"{ddv:N2}", 8) + Fit($"{(osnova + ddv):N2}", 8, true);
            return Fit($"{stopnja:N1}%", 10) + Fit($"{osnova:N2}", 13) + Fit($"{ddv:N2}", 13) + Fit($"{(osnova + ddv):N2}", 10, true);
        }

        /// <summary>
        /// The compact layout uses the short total label because only 7 characters are available;
        /// the wide layout uses the full upper-case label.
        /// </summary>
        private static string VatTotalLine(int columns, decimal osnova, decimal ddv, string lang)
        {
            if (columns < 48)
                return Fit(ReceiptText(lang, "TotalShort") + ":", 7) + Fit($"{osnova:N2}", 9) + Fit($"{ddv:N2}", 8) + Fit($"{(osnova + ddv):N2}", 8, true);
            return Fit(ReceiptText(lang, "Total").ToUpperInvariant() + ":", 10) + Fit($"{osnova:N2}", 13) + Fit($"{ddv:N2}", 13) + Fit($"{(osnova + ddv):N2}", 10, true);
        }

        /// <summary>
        /// The two-space indent is subtracted from the remaining width (16 = 2 + 14, 22 = 2 + 20),
        /// so the line still ends at the paper edge.
        /// </summary>
        private static string PaymentLine(int columns, string label, decimal amount)
        {
            if (columns < 48)
                return "  " + Fit(label, 14) + Fit($"{amount:N2} EUR", columns - 16, true);
            return "  " + Fit(label, 20) + Fit($"{amount:N2} EUR", columns - 22, true);
        }
        /// <summary>
        /// Keeps only the primary language subtag. Example: "mk-MK" or "MK_mk" becomes "mk". Null
        /// or any language other than sl, mk and sq becomes "sl".
        /// </summary>
        private static string NormalizePrintLanguage(string? language)
        {
            // Split on either '-' or '_' always yields at least one element, so [0] is safe even
            // for an empty string.
            var lang = (language ?? "sl").Split('-', '_')[0].Trim().ToLowerInvariant();
            return lang is "sl" or "mk" or "sq" ? lang : "sl";
        }

        /// <summary>
        /// Looks up a receipt label by key and language. Unknown languages get the Slovene text,
        /// and unknown keys are returned unchanged, so a mistyped key prints as itself.
        /// </summary>
        private static string ReceiptText(string lang, string key)
        {
            lang = NormalizePrintLanguage(lang);
            // Each entry pairs a key with its Macedonian, Albanian and Slovene text; Slovene is
            // the fallback for every key.
            return key switch
            {
                "Register" => lang switch { "mk" => "Каса", "sq" => "Arka", _ => "Blagajna" },
                "VatId" => lang switch { "mk" => "ДДВ број", "sq" => "Nr. TVSH", _ => "ID za DDV" },
                "Receipt" => lang switch { "mk" => "Сметка", "sq" => "Fatura", _ => "Račun" },
                "Date" => lang switch { "mk" => "Датум", "sq" => "Data", _ => "Datum" },
                "Waiter" => lang switch { "mk" => "Келнер", "sq" => "Kamarier", _ => "Natakar" },
                "Table" => lang switch { "mk" => "Маса", "sq" => "Tavolina", _ => "Miza" },
                "Note" => lang switch { "mk" => "Забелешка", "sq" => "Shenim", _ => "Opomba" },
                "QtyShort" => lang switch { "mk" => "Кол", "sq" => "Sas.", _ => "Kol" },
                "Name" => lang switch { "mk" => "Назив", "sq" => "Artikull", _ => "Naziv" },
                "Price" => lang switch { "mk" => "Цена", "sq" => "Cmimi", _ => "Cena" },
                "Vat" => lang switch { "mk" => "ДДВ", "sq" => "TVSH", _ => "DDV" },
                "VatPercent" => lang switch { "mk" => "ДДВ%", "sq" => "TVSH%", _ => "DDV%" },
                "Amount" => lang switch { "mk" => "Износ", "sq" => "Shuma", _ => "Znesek" },
                "Discount" => lang switch { "mk" => "Попуст", "sq" => "Zbritje", _ => "Popust" },
                "Total" => lang switch { "mk" => "Вкупно", "sq" => "Gjithsej", _ => "Skupaj" },
                "TotalShort" => lang switch { "mk" => "Вкуп.", "sq" => "Gjith.", _ => "Skup." },
                "ToPay" => lang switch { "mk" => "За плаќање", "sq" => "Per pagese", _ => "Za plačilo" },
                "VatSpec" => lang switch { "mk" => "ДДВ спецификација", "sq" => "Specifikimi TVSH", _ => "DDV specifikacija" },
                "Rate" => lang switch { "mk" => "Стапка", "sq" => "Norma", _ => "Stopnja" },
                "Base" => lang switch { "mk" => "Основа", "sq" => "Baza", _ => "Osnova" },
                "PaymentMethod" => lang switch { "mk" => "Начин на плаќање", "sq" => "Menyra e pageses", _ => "Način plačila" },
                "PaymentCash" => lang switch { "mk" => "Готовина", "sq" => "Para ne dore", _ => "Gotovina" },
                "PaymentCard" => lang switch { "mk" => "Картичка", "sq" => "Kartice", _ => "Kartica" },
                "PaymentOther" => lang switch { "mk" => "Друго", "sq" => "Tjeter", _ => "Drugo" },
                "Change" => lang switch { "mk" => "За враќање", "sq" => "Kusuri", _ => "Vračilo" },
                "Fiscal" => lang switch { "mk" => "Фискализација", "sq" => "Fiskalizimi", _ => "Fiskalizacija" },
                "WaitFurs" => lang switch { "mk" => "ЧЕКА FURS", "sq" => "PRET FURS", _ => "ČAKA FURS" },
                "ThankYou" => lang switch { "mk" => "Ви благодариме за посетата!", "sq" => "Faleminderit per viziten!", _ => "Hvala za obisk!" },
                _ => key
            };
        }

        /// <summary>
        /// Known cash, card and other spellings, in any letter case and with surrounding spaces,
        /// are replaced by the label for the receipt's language; any other name is printed as
        /// given.
        /// </summary>
        private static string TranslatePaymentName(string lang, string? value)
        {
            // Null becomes an empty string, which matches none of the known names and comes back
            // as "".
            var normalized = (value ?? "").Trim().ToLowerInvariant();
            if (normalized is "gotovina" or "cash" or "kes") return ReceiptText(lang, "PaymentCash");
            if (normalized is "kartica" or "card" or "kartice") return ReceiptText(lang, "PaymentCard");
            if (normalized is "drugo" or "other") return ReceiptText(lang, "PaymentOther");
            return value ?? "";
        }

        /// <summary>
        /// Pads or truncates text to exactly width characters, padding on the right or left as
        /// chosen. Too-long text keeps width-1 characters plus a ".". Example: "Cappuccino" at
        /// width 6 becomes "Cappu.". At width 1 the first character is kept with no dot; at width 0
        /// the result is empty.
        /// </summary>
        private static string Fit(string? text, int width, bool alignRight = false)
        {
            text ??= "";
            if (text.Length > width)
                text = width > 1 ? text.Substring(0, Math.Max(1, width - 1)) + "." : text.Substring(0, width);
            // Right alignment is used for amounts so that decimal points line up down a column.
            return alignRight ? text.PadLeft(width) : text.PadRight(width);
        }

        // ESCPOS helper metode
        private void WriteLine(MemoryStream ms, EPSON e, string text)
        {
            // The emitter returns the encoded text and line feed as bytes, and these are appended
            // to the stream as they are.
            var bytes = e.PrintLine(text);
            ms.Write(bytes, 0, bytes.Length);
        }

        private void WriteCenteredLine(MemoryStream ms, EPSON e, string text)
        {
            var align = e.LeftAlign();
            ms.Write(align, 0, align.Length);
            WriteLine(ms, e, text);
        }

        /// <summary>
        /// Writes a plain-text version of the receipt under the app data folder and never throws:
        /// errors are only logged. Labels come from Tr (the app localisation) rather than
        /// ReceiptText, so the file follows the app language instead of the printer language.
        /// </summary>
        private async Task SaveToFileAsync(RacunData data, string stevilkaRacuna)
        {
            try
            {
                // ── TESTNI TISK V TXT DATOTEKO ─────────────────────────
                var folder = System.IO.Path.Combine(
                    FileSystem.AppDataDirectory, "ePOSTerminal_Racuni");
                // The folder is created on first use.
                if (!System.IO.Directory.Exists(folder))
                    System.IO.Directory.CreateDirectory(folder);

                // A second-precision timestamp in the name keeps repeated saves of the same
                // receipt number, such as copies, as separate files.
                var filename = $"Racun_{stevilkaRacuna}_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
                var filepath = System.IO.Path.Combine(folder, filename);

                // Formatirana vsebina žetona
                var fursStevilka = await BuildSlovenijaFursStevilkaAsync(data, stevilkaRacuna, data.DatumIzdaje ?? DateTime.Now);
                // The fiscal number and country are looked up the same way as for the printed
                // receipt, so the file shows the same fiscal block.
                var isSlovenia = IsSlovenia((await _localDb.GetPrijavaAsync())?.DrzavaPodjetja);
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("==================================");
                sb.AppendLine("        ePOSTerminal");
                sb.AppendLine($"{Tr("Racun.Date")}: {data.DatumIzdaje ?? DateTime.Now:dd.MM.yyyy HH:mm}");
                sb.AppendLine("==================================");
                sb.AppendLine($"{Tr("Racun.Number")}: {stevilkaRacuna}");
                if (!string.IsNullOrWhiteSpace(fursStevilka))
                    sb.AppendLine($"FURS st.: {fursStevilka}");
                sb.AppendLine($"{Tr("Racun.Waiter")}: {data.DelavecIme}");
                if (!string.IsNullOrEmpty(data.MizaOznaka))
                    sb.AppendLine($"{Tr("Racun.Table")}: {data.MizaOznaka}");
                if (!string.IsNullOrWhiteSpace(data.Opomba))
                    sb.AppendLine($"{Tr("POS.Note")}: {data.Opomba.Trim()}");
                sb.AppendLine("----------------------------------");

                // Null items are skipped. The totals below then use the RacunData amounts; an
                // empty list instead sums to 0.
                if (data.Postavke != null)
                {
                    foreach (var item in data.Postavke)
                    {
                        var naziv = item.Artikel?.Naziv ?? item.Naziv;
                        var cena = item.Artikel?.ProdajnaCena ?? item.Cena;
                        // The name is left-aligned in 20 characters without truncation; the
                        // quantity is rounded to a whole number, so 1.5 shows as 2.
                        sb.AppendLine($"{naziv,-20} {item.Kolicina,3:F0}x {cena,5:F2} = {GetSkupajPoPopustu(item),6:F2}");

                        // Unlike the printed receipt, this line depends on the percentage field,
                        // so an absolute-only discount is not listed per item.
                        if (item.PopustProcent > 0)
                            sb.AppendLine($"  {Tr("Racun.Discount")}: {item.PopustProcent:F1}% (-{GetPopustZnesek(item):F2})");

                        if (!string.IsNullOrEmpty(item.Opomba))
                            sb.AppendLine($"  └─ {item.Opomba}");
                    }
                }

                sb.AppendLine("==================================");
                // Totals come from the same item helpers as the printed receipt, so the file and
                // the print agree when items exist.
                var bruto = data.Postavke?.Sum(GetBrutoZnesek) ?? (data.TotalZnesek + data.Popust);
                var popust = data.Postavke?.Sum(GetPopustZnesek) ?? data.Popust;
                var skupaj = data.Postavke?.Sum(GetSkupajPoPopustu) ?? data.TotalZnesek;

                sb.AppendLine($"{Tr("Racun.Total")}: {bruto,27:F2} EUR");
                // The discount and the amount to pay are listed only when there is a discount;
                // otherwise the Total line is the final amount.
                if (popust > 0)
                {
                    sb.AppendLine($"{Tr("Racun.Discount")}: {-popust,28:F2} EUR");
                    sb.AppendLine($"{Tr("Racun.ToPay")}: {skupaj,22:F2} EUR");
                }

                // Only the payment method name field is written, with no fallback to the generic
                // name or ID; an empty list prints just the heading.
                if (data.Placila != null)
                {
                    sb.AppendLine($"{Tr("Racun.Payment")}:");
                    foreach (var p in data.Placila)
                        sb.AppendLine($"{p.NacinPlacilaNaziv}: {p.Znesek,27:F2} EUR");
                }

                // Uses the same condition and EOR placeholder as the printed fiscal block, but
                // without the QR code.
                if (isSlovenia && (!string.IsNullOrWhiteSpace(data.ZOI) || !string.IsNullOrWhiteSpace(data.EOR) || !string.IsNullOrWhiteSpace(data.QRVsebina)))
                {
                    sb.AppendLine("----------------------------------");
                    sb.AppendLine($"{Tr("Racun.Fiscal")}:");
                    if (!string.IsNullOrWhiteSpace(fursStevilka)) sb.AppendLine($"FURS st.: {fursStevilka}");
                    if (!string.IsNullOrWhiteSpace(data.ZOI)) sb.AppendLine($"ZOI: {data.ZOI}");
                    sb.AppendLine($"EOR: {(!string.IsNullOrWhiteSpace(data.EOR) ? data.EOR : "CAKA FURS")}");
                    if (!string.IsNullOrWhiteSpace(data.FursStatus) && string.IsNullOrWhiteSpace(data.EOR)) sb.AppendLine($"FURS: {data.FursStatus}");
                }

                sb.AppendLine("==================================");
                sb.AppendLine($"        {Tr("Racun.ThankYou")}");

                // UTF-8 keeps the Slovene characters and box-drawing marks readable.
                await System.IO.File.WriteAllTextAsync(filepath, sb.ToString(), System.Text.Encoding.UTF8);

                System.Diagnostics.Debug.WriteLine($"Testni račun shranjen: {filepath}");
                System.Diagnostics.Debug.WriteLine($"Vsebina:\n{sb}");
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so callers treat the file fallback as done whatever
                // the outcome.
                System.Diagnostics.Debug.WriteLine($"Save to file error: {ex.Message}");
            }
        }

        // ═══════════════════════════════════════════════════════════
        //  KLJUČNI KLIC:  CREATE POSRACUN
        //  Flow: lokalno naročilo ─> lokalni račun ─> backend API ─> tisk
        // ═══════════════════════════════════════════════════════════
        public async Task<RacunResult> CreateAndSendRacunAsync(RacunData data)
        {
            // Records the receipt locally, then tries to sync it, then prints. The outcome is
            // Success true once local storage finished, even if the API sync failed (ErrorMessage
            // is set then). Print results never change the outcome. Any exception before the sync
            // step, such as a missing worker or a failed local save, gives Success false.
            var result = new RacunResult();
            // A number supplied by the caller is kept, for example when retrying; otherwise the
            // local store issues the next number for this branch and register.
            var stevilkaRacuna = data.StevilkaRacuna ?? await _localDb.GetNextStevilkaRacunaAsync(data.PoslovalnicaID, data.BlagajnaID);
            result.StevilkaRacuna = stevilkaRacuna;

            try
            {
                // The resolved worker is written back into data, so the order, the receipt rows
                // and the API payload all carry the same ID.
                data.DelavecID = await ResolveDelavecIdAsync(data.DelavecID);
                // Stops before anything is saved, so a receipt without a worker leaves no local
                // rows behind.
                if (data.DelavecID is null or <= 0)
                    throw new InvalidOperationException("DelavecID je obvezen za izdajo računa.");

                // Runs before anything is stored, so the ZOI and QR already exist when the receipt
                // row is built and when the receipt is printed.
                var fiscal = await TryFiscalizeSloveniaAsync(data, stevilkaRacuna);
                // The fiscal values are copied into data only for the printed receipt; the stored
                // receipt row reads them from fiscal directly.
                if (fiscal?.Required == true)
                {
                    data.ZOI = fiscal.ZOI ?? "";
                    data.EOR = fiscal.EOR ?? "";
                    data.QRVsebina = fiscal.QRVsebina ?? "";
                    data.FursStatus = fiscal.FursStatus ?? "";
                }

                // 1) Če storitev / miza ima vezan order, najdi in označi "Placano"
                int narociloLocalId = 0;
                NarociloLokalno? narocilo = null;
                if (data.MizaID.HasValue)
                {
                    // Only the first order for this table that is neither flagged paid nor in the
                    // paid status is closed by this receipt.
                    var allNarocila = await _localDb.GetAllNarocilaAsync();
                    // Without a table ID no lookup happens, so every receipt without a table
                    // creates a new order.
                    narocilo = allNarocila.FirstOrDefault(n =>
                        n.MizaID == data.MizaID && !n.JePlacano && n.Status != "Placano");
                }

                if (narocilo != null)
                {
                    narociloLocalId = narocilo.LocalID;
                    narocilo.Status = "Placano";
                    narocilo.JePlacano = true;
                    // The order is flagged unsynced, so its changed status and amounts are picked
                    // up by a later sync.
                    narocilo.JeSinhronizirano = false;
                    narocilo.DelavecID = data.DelavecID;
                    narocilo.DelavecIme = data.DelavecIme;
                    narocilo.ZnesekSkupaj = data.TotalZnesek;
                    narocilo.ZnesekPopust = data.Popust;
                    // The amount paid is the sum of the payments, falling back to the receipt
                    // total when there is no payment list.
                    narocilo.ZnesekPlacilo = data.Placila?.Sum(p => p.Znesek) ?? data.TotalZnesek;
                    if (!string.IsNullOrWhiteSpace(data.Opomba)) narocilo.Opomba = data.Opomba;
                    narocilo.DatumSpremembe = DateTime.Now;
                    await _localDb.SaveNarociloAsync(narocilo);
                }
                else
                {
                    // Kreiraj nov order
                    narocilo = new NarociloLokalno
                    {
                        PoslovalnicaID = data.PoslovalnicaID,
                        BlagajnaID = data.BlagajnaID,
                        DelavecID = data.DelavecID,
                        DelavecIme = data.DelavecIme,
                        MizaID = data.MizaID,
                        MizaOznaka = data.MizaOznaka,
                        Status = "Placano",
                        ZnesekSkupaj = data.TotalZnesek,
                        ZnesekPopust = data.Popust,
                        ZnesekPlacilo = data.Placila?.Sum(p => p.Znesek) ?? data.TotalZnesek,
                        JePlacano = true,
                        JeSinhronizirano = false,
                        DatumKreiranja = DateTime.Now
                    };
                    // The new order's local ID comes back from the save and links the order items
                    // stored next.
                    narociloLocalId = await _localDb.SaveNarociloAsync(narocilo);
                }

                // Shrani order postavke (za analitiko)
                if (data.Postavke != null)
                {
                    // Order items carry the discount percentage only and are saved against the
                    // order's local ID from either branch above.
                    var narociloPostavke = data.Postavke.Select((c, i) => new NarociloPostavkaLokalno
                    {
                        NarociloLocalID = narociloLocalId,
                        ArtikelID = c.Artikel?.ArtikelID ?? c.ArtikelID,
                        ArtikelNaziv = c.Artikel?.Naziv ?? c.Naziv,
                        Kolicina = c.Kolicina,
                        Cena = c.Artikel?.ProdajnaCena ?? c.Cena,
                        Popust = c.PopustProcent,
                        StopnjaDDV = c.Artikel?.StopnjaDDV ?? c.StopnjaDDV,
                        Status = "Placano",
                        Opomba = c.Opomba ?? ""
                    }).ToList();
                    // This runs before the receipt is saved, so a failure here throws to the outer
                    // catch and no receipt row is written.
                    await _localDb.SaveNarociloPostavkeAsync(narociloLocalId, narociloPostavke);
                }
                // ═══════════════════════════════════════════════════
                // 2) Shrani PosRačun v **local SQLite** (offline-first)
                // ═══════════════════════════════════════════════════
                var racun = new PosRacunLokalno
                {
                    PoslovalnicaID = data.PoslovalnicaID,
                    BlagajnaID = data.BlagajnaID,
                    StevilkaRacuna = stevilkaRacuna,
                    Status = "Placano",
                    DatumIzdaje = DateTime.Now,
                    StrankaID = data.StrankaID,
                    MizaID = data.MizaID,
                    MizaOznaka = data.MizaOznaka,
                    DelavecID = data.DelavecID,
                    DelavecIme = data.DelavecIme,
                    ZnesekSkupaj = data.TotalZnesek,
                    Popust = data.Popust,
                    PlaciloZnesek = data.Placila?.Sum(p => p.Znesek) ?? data.TotalZnesek,
                    JeFiskaliziran = fiscal?.Success == true && !string.IsNullOrWhiteSpace(fiscal.EOR),
                    ZOI = fiscal?.ZOI ?? "",
                    EOR = fiscal?.EOR ?? "",
                    QRVsebina = fiscal?.QRVsebina ?? "",
                    FursStatus = fiscal?.FursStatus ?? "",
                    FursNapaka = fiscal?.FursNapaka ?? "",
                    FursOkolje = fiscal?.FursOkolje ?? "",
                    FursNaknadno = fiscal?.Naknadno ?? false,
                    Opomba = data.Opomba ?? "",
                    JeSinhronizirano = false,
                    Kopije = 0
                };
                // The returned local ID is required by the item and payment rows saved next; the
                // issue time recorded here is the current time, not data.DatumIzdaje.
                int racunLocalId = await _localDb.SavePosRacunAsync(racun);

                // Postavke računa
                var postavke = data.Postavke?.Select((c, i) => new PosRacunPostavkaLokalno
                {
                    PosRacunLocalID = racunLocalId,
                    ArtikelID = c.ArtikelID,
                    ArtikelNaziv = c.Artikel?.Naziv ?? c.Naziv,
                    Kolicina = c.Kolicina,
                    Cena = c.Artikel?.ProdajnaCena ?? c.Cena,
                    Popust = c.PopustProcent,
                    StopnjaDDV = c.Artikel?.StopnjaDDV ?? c.StopnjaDDV,
                    ZnesekSkupaj = c.Skupaj,
                    Opomba = c.Opomba ?? "",
                    ZaporednaSt = i + 1
                }).ToList() ?? new List<PosRacunPostavkaLokalno>();
                // Items are numbered from 1 in cart order. The article ID is taken from the cart
                // item itself, not from attached product data as in the order items.
                await _localDb.SavePosRacunPostavkeAsync(racunLocalId, postavke);

                // Placila računa
                var placila = data.Placila?.Select(p => new PosRacunPlaciloLokalno
                {
                    PosRacunLocalID = racunLocalId,
                    NacinPlacilaID = p.NacinPlacilaID,
                    NacinPlacilaNaziv = !string.IsNullOrWhiteSpace(p.NacinPlacilaNaziv) ? p.NacinPlacilaNaziv : p.Naziv,
                    Znesek = p.Znesek,
                    ReferencnaStevilka = p.ReferencnaStevilka ?? "",
                    DatumPlacila = DateTime.Now
                }).ToList() ?? new List<PosRacunPlaciloLokalno>();
                // The payment method name falls back to the generic name, which is what
                // PrintCopyAsync later reads back.
                await _localDb.SavePosRacunPlacilaAsync(racunLocalId, placila);

                // ═══════════════════════════════════════════════════
                // 3) Pokliči backend API (kreiranje računa + status naročila)
                // ═══════════════════════════════════════════════════
                try
                {
                    // The sync step has its own try, so API or network errors never undo the local
                    // rows already saved.
                    var prijava = await _localDb.GetPrijavaAsync();
                    // Without a stored token the API is skipped completely: the receipt stays
                    // unsynced and no error message is set.
                    if (prijava?.Token != null)
                    {
                        // The token is set on the shared client right before use, so it matches
                        // the current login.
                        _apiService.SetAuthToken(prijava.Token);

                        var dto = new CreatePosRacunDto
                        {
                            StevilkaRacuna = stevilkaRacuna,
                            PoslovalnicaID = data.PoslovalnicaID,
                            BlagajnaID = data.BlagajnaID,
                            DatumIzdaje = DateTime.Now,
                            ZnesekSkupaj = data.TotalZnesek,
                            PlaciloZnesek = data.Placila?.Sum(p => p.Znesek) ?? data.TotalZnesek,
                            Popust = data.Popust,
                            Status = "Placano",
                            MizaID = data.MizaID,
                            DelavecID = data.DelavecID,
                            StrankaID = data.StrankaID,
                            Opomba = data.Opomba ?? "",
                            JeFiskaliziran = racun.JeFiskaliziran,
                            ZOI = racun.ZOI ?? "",
                            EOR = racun.EOR ?? "",
                            QRVsebina = racun.QRVsebina ?? "",
                            FursStatus = racun.FursStatus ?? "",
                            FursNapaka = racun.FursNapaka ?? "",
                            FursOkolje = racun.FursOkolje ?? "",
                            FursNaknadno = racun.FursNaknadno,
                            Postavke = data.Postavke?.Select(p => new PosRacunPostavkaDto
                            {
                                ArtikelID = p.ArtikelID,
                                Naziv = p.Artikel?.Naziv ?? p.Naziv,
                                Kolicina = p.Kolicina,
                                Cena = p.Artikel?.ProdajnaCena ?? p.Cena,
                                DDV = p.Artikel?.StopnjaDDV ?? p.StopnjaDDV,
                                Popust = p.PopustProcent,
                                ZnesekSkupaj = p.Skupaj,
                                Opomba = p.Opomba ?? ""
                            }).ToList() ?? new List<PosRacunPostavkaDto>(),
                            Placila = data.Placila?.Select(p => new PosRacunPlaciloDto
                            {
                                NacinPlacilaID = p.NacinPlacilaID,
                                Znesek = p.Znesek,
                                ReferencnaStevilka = p.ReferencnaStevilka ?? ""
                            }).ToList() ?? new List<PosRacunPlaciloDto>()
                        };

                        // The payload repeats the local receipt, including the fiscal fields from
                        // the saved row.
                        var apiResult = await _apiService.CreatePosRacunAsync(dto);

                        // The response counts as success when its flag is set or its status code
                        // is 2xx.
                        if (IsApiSuccess(apiResult))
                        {
                            // The local row is linked to the server ID and number; 0 is stored
                            // when the response has no data.
                            await _localDb.UpdatePosRacunSyncAsync(
                                racunLocalId,
                                apiResult.Data?.PosRacunID ?? 0,
                                apiResult.Data?.StevilkaRacuna ?? stevilkaRacuna);
                            result.PosRacunID = apiResult.Data?.PosRacunID;
                        }
                        else
                        {
                            // The error text is added to the receipt note and saved, so the failed
                            // attempt can be seen on the stored receipt.
                            racun.JeSinhronizirano = false;
                            racun.Opomba = AppendSyncNote(racun.Opomba, apiResult.ErrorMessage);
                            await _localDb.SavePosRacunAsync(racun);
                            result.ErrorMessage = apiResult.ErrorMessage;
                        }

                        // označi Narocilo kot Placano na backendu
                        if (narocilo.NarociloID.HasValue)
                        {
                            // The order status is sent only when the order already has a server
                            // ID; otherwise its local unsynced flag is what carries the change.
                            var narociloResult = await _apiService.UpdateNarociloStatusAsync(narocilo.NarociloID.Value, "Placano");
                            narocilo.Status = "Placano";
                            narocilo.JePlacano = true;
                            narocilo.DatumSpremembe = DateTime.Now;
                            // On success the local order is linked to the server record; on
                            // failure it is saved as unsynced for a later retry.
                            if (IsApiSuccess(narociloResult))
                                await _localDb.UpdateNarociloSyncAsync(narocilo.LocalID, narocilo.NarociloID.Value, narocilo.StevilkaNarocila, narocilo.Status);
                            else
                            {
                                narocilo.JeSinhronizirano = false;
                                await _localDb.SaveNarociloAsync(narocilo);
                            }
                        }


                    }
                }
                catch (Exception syncEx)
                {
                    // Reached on a thrown exception, such as a network failure, rather than an
                    // error response.
                    System.Diagnostics.Debug.WriteLine($"API sync napaka (Created Racun, offline fallback): {syncEx.Message}");
                    // Račun je že shranjen lokalno → offline-first, sync pozneje (če ga backend še nima)
                    if (result.PosRacunID == null)
                    {
                        // The note is added only when the receipt was not yet accepted, so an
                        // exception during the order-status call does not mark an accepted receipt
                        // as failed.
                        racun.JeSinhronizirano = false;
                        racun.Opomba = AppendSyncNote(racun.Opomba, syncEx.Message);
                        await _localDb.SavePosRacunAsync(racun);
                    }
                    // The error message is returned even when the receipt itself synced, since the
                    // order update may have thrown.
                    result.ErrorMessage = syncEx.Message;
                }
                // Printing happens last and respects the auto-print setting; its true/false result
                // is not passed on to the caller.
                await PrintRacunAsync(data, stevilkaRacuna);
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Reached when the worker check or a local save throws; the receipt number is
                // still returned in the result.
                result.Success = false;
                result.ErrorMessage = ex.Message;
                System.Diagnostics.Debug.WriteLine($"CreateAndSendRacunAsync error: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// A positive ID from the caller is used as it is. Otherwise the stored current worker
        /// setting is parsed. A missing, non-numeric, zero or negative value gives null, which
        /// makes the caller reject the receipt.
        /// </summary>
        private async Task<int?> ResolveDelavecIdAsync(int? delavecId)
        {
            if (delavecId.HasValue && delavecId.Value > 0)
                return delavecId;

            var raw = await _localDb.GetNastavitevAsync("CurrentDelavecID", "");
            return int.TryParse(raw, out var storedId) && storedId > 0
                ? storedId
                : null;
        }

        /// <summary>
        /// Returns null when no fiscal data applies: no login, a company outside Slovenia, or the
        /// setting disabled or unreadable. Otherwise it builds a ZOI and QR payload locally, with
        /// an empty EOR, Success false and status "CakaNaFurs". Any exception returns a response
        /// marked Naknadno that carries the error message and no ZOI.
        /// </summary>
        private async Task<FursPotrdiRacunResponse?> TryFiscalizeSloveniaAsync(RacunData data, string stevilkaRacuna)
        {
            try
            {
                var prijava = await _localDb.GetPrijavaAsync();
                // No login data also means no fiscal data here, unlike
                // BuildSlovenijaFursStevilkaAsync, which continues without login data.
                if (prijava == null || !IsSlovenia(prijava.DrzavaPodjetja))
                    return null;

                // An unparsable value counts as disabled, the same as "False".
                if (!bool.TryParse(await _localDb.GetNastavitevAsync("FursSlovenijaAktivno", "False"), out var fursAktivno) || !fursAktivno)
                    return null;

                // FURS fiscal invoice may be created offline by the app, but it must be
                // sent/confirmed to FURS by the backend later and before tax liability.
                var okolje = await _localDb.GetNastavitevAsync("FursSlovenijaOkolje", "Test") ?? "Test";
                // The tax number setting falls back to the company tax number from the login;
                // either way only its digits are kept.
                var davcna = NormalizeTaxNumber(await _localDb.GetNastavitevAsync("FursSlovenijaDavcna", prijava.DavcnaStevilka ?? ""));
                // The premises and device IDs default to the branch and register IDs, so an
                // unconfigured register still gets IDs.
                var prostor = NormalizeFursId(await _localDb.GetNastavitevAsync("FursSlovenijaPoslovniProstor", data.PoslovalnicaID.ToString()));
                var naprava = NormalizeFursId(await _localDb.GetNastavitevAsync("FursSlovenijaNaprava", data.BlagajnaID.ToString()));
                // The ZOI and QR use this moment, which can differ slightly from the issue time
                // stored on the receipt row.
                var datum = DateTime.Now;
                // The hashed amount is the sum of the payments, or the receipt total when there is
                // no payment list, so overpayment changes the ZOI.
                var znesek = data.Placila?.Sum(p => p.Znesek) ?? data.TotalZnesek;
                // The QR payload embeds this ZOI, so both must be built from the same inputs.
                var zoi = BuildLocalZoi(davcna, datum, stevilkaRacuna, prostor, naprava, znesek);
                var qr = BuildFursQr(davcna, datum, stevilkaRacuna, prostor, naprava, zoi);
                // Required is true, so the caller copies these values into data for the printed
                // receipt. Success false keeps JeFiskaliziran false on the stored receipt.
                return new FursPotrdiRacunResponse
                {
                    Required = true,
                    Success = false,
                    Naknadno = true,
                    ZOI = zoi,
                    EOR = "",
                    QRVsebina = qr,
                    FursStatus = "CakaNaFurs",
                    FursNapaka = "",
                    FursOkolje = okolje
                };
            }
            catch (Exception ex)
            {
                // Still Required, so the caller copies the empty fields into data and the receipt
                // prints with no fiscal block.
                return new FursPotrdiRacunResponse
                {
                    Required = true,
                    Success = false,
                    Naknadno = true,
                    FursStatus = "Naknadno",
                    FursNapaka = ex.Message
                };
            }
        }

        /// <summary>
        /// Matching ignores case and surrounding spaces. Example: " SI " and "Slovenia" match,
        /// while null or "HR" do not.
        /// </summary>
        private static bool IsSlovenia(string? drzava)
        {
            var value = (drzava ?? "").Trim().ToLowerInvariant();
            return value == "si" || value == "svn" || value == "sl" || value == "slovenija" || value == "slovenia";
        }

        /// <summary>
        /// Keeps only the digits. Example: "SI 1234-5678" becomes "12345678".
        /// </summary>
        private static string NormalizeTaxNumber(string? value) =>
            new string((value ?? "").Where(char.IsDigit).ToArray());

        /// <summary>
        /// Keeps letters and digits in upper case. Example: "pp 01" becomes "PP01". A null or empty
        /// result becomes "1".
        /// </summary>
        private static string NormalizeFursId(string? value)
        {
            var normalized = new string((value ?? "").Trim().Where(char.IsLetterOrDigit).ToArray());
            // Substituting "1" for an empty result keeps the FURS number and QR payload free of
            // empty segments.
            return string.IsNullOrWhiteSpace(normalized) ? "1" : normalized.ToUpperInvariant();
        }

        /// <summary>
        /// Deterministic: the same inputs to the second and the same amount to two decimals always
        /// give the same value. The result is the SHA-256 of the pipe-joined fields as 64
        /// lower-case hex characters.
        /// </summary>
        private static string BuildLocalZoi(string davcna, DateTime datum, string stevilkaRacuna, string poslovniProstor, string naprava, decimal znesek)
        {
            // Local, offline-created fiscal invoice number. FURS requires confirmation
            // by the backend/API before the invoice can be treated as fiscalized.
            var seed = $"{davcna}|{datum:yyyy-MM-ddTHH:mm:ss}|{stevilkaRacuna}|{poslovniProstor}|{naprava}|{znesek:0.00}";
            // The seed is UTF-8 encoded, so a receipt number containing non-ASCII characters
            // hashes reproducibly.
            var hash = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(seed));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>
        /// Fields are pipe-separated after a fixed prefix. The middle field joins premises, device
        /// and receipt number with dashes, for example "P1-2-R42".
        /// </summary>
        private static string BuildFursQr(string davcna, DateTime datum, string stevilkaRacuna, string poslovniProstor, string naprava, string zoi)
        {
            // Compact internal FURS payload for the thermal receipt QR.
            return $"SI-FURS|{davcna}|{datum:yyyyMMddHHmmss}|{poslovniProstor}-{naprava}-{stevilkaRacuna}|{zoi}";
        }

        /// <summary>
        /// Builds the "premises-device-sequence" number shown as "FURS st." on receipts and text
        /// files. It is empty when the receipt has neither ZOI nor QR, when the company is not
        /// Slovenian, when fiscalisation is off, or on any error. Example: premises "P1", device
        /// "2" and receipt "R-0042" give "P1-2-42".
        /// </summary>
        private async Task<string> BuildSlovenijaFursStevilkaAsync(RacunData data, string stevilkaRacuna, DateTime datumIzdaje)
        {
            // Receipts that were never fiscalised, such as copies of older ones, get no number
            // without touching the database.
            if (data == null || (string.IsNullOrWhiteSpace(data.ZOI) && string.IsNullOrWhiteSpace(data.QRVsebina)))
                return "";

            try
            {
                var prijava = await _localDb.GetPrijavaAsync();
                // Missing login data does not block the number; only a login from a non-Slovenian
                // company does.
                if (prijava != null && !IsSlovenia(prijava.DrzavaPodjetja))
                    return "";

                // Checked again here, so receipts print no FURS number once the setting is
                // switched off, even when they carry fiscal data.
                if (!bool.TryParse(await _localDb.GetNastavitevAsync("FursSlovenijaAktivno", "False"), out var fursAktivno) || !fursAktivno)
                    return "";

                var prostor = NormalizeFursId(await _localDb.GetNastavitevAsync("FursSlovenijaPoslovniProstor", data.PoslovalnicaID.ToString()));
                var naprava = NormalizeFursId(await _localDb.GetNastavitevAsync("FursSlovenijaNaprava", data.BlagajnaID.ToString()));
                // The issue date lets a trailing year segment be recognised and skipped.
                var zaporedna = ExtractInvoiceSequence(stevilkaRacuna, datumIzdaje);

                // ExtractInvoiceSequence always returns at least "0" for a non-blank receipt
                // number, so the empty branch is taken only for a blank one.
                return string.IsNullOrWhiteSpace(zaporedna) ? "" : $"{prostor}-{naprava}-{zaporedna}";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Takes the running number out of a receipt number. Segments split on '-', '/' or space
        /// are kept only if they contain a digit. A last segment equal to the issue year is
        /// dropped, and the digits of the new last segment are returned without leading zeros.
        /// Example: "R-0042-" followed by the issue year gives "42".
        /// </summary>
        private static string ExtractInvoiceSequence(string invoiceNumber, DateTime issueDate)
        {
            if (string.IsNullOrWhiteSpace(invoiceNumber)) return "";

            // Removing empty entries means repeated separators, as in "R--12", do not create blank
            // segments.
            var parts = invoiceNumber
                .Split(new[] { '-', '/', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(p => p.Any(char.IsDigit))
                .ToList();

            // A number without digits is kept whole; its digits then come out empty and the result
            // is "0".
            if (parts.Count == 0)
                parts.Add(invoiceNumber);

            var yearText = issueDate.Year.ToString();
            // The year is dropped only when more than one segment exists, so a receipt numbered
            // just like the year keeps it.
            if (parts.Count > 1 && OnlyDigits(parts[^1]) == yearText)
                parts.RemoveAt(parts.Count - 1);

            // "0007" becomes "7", while an all-zero sequence becomes "" and is then returned as
            // "0".
            var sequence = OnlyDigits(parts.LastOrDefault() ?? invoiceNumber).TrimStart('0');
            return string.IsNullOrWhiteSpace(sequence) ? "0" : sequence;
        }

        private static string OnlyDigits(string? value) =>
            new string((value ?? "").Where(char.IsDigit).ToArray());

        /// <summary>
        /// A null response counts as a failure; the success flag or any status code from 200 to 299
        /// counts as success.
        /// </summary>
        private static bool IsApiSuccess<T>(ApiResponse<T>? response)
        {
            if (response == null) return false;
            return response.Success || (response.StatusCode >= 200 && response.StatusCode < 300);
        }

        /// <summary>
        /// Adds a timestamped line with the sync error to a note. A blank error leaves the note
        /// unchanged, and null becomes "". The same text within the same minute is not added twice.
        /// </summary>
        private static string AppendSyncNote(string? opomba, string? error)
        {
            if (string.IsNullOrWhiteSpace(error)) return opomba ?? "";
            var note = $"API sync napaka {DateTime.Now:dd.MM.yyyy HH:mm}: {error}";
            if (string.IsNullOrWhiteSpace(opomba)) return note;
            // The check compares the full note line, including its minute, so a repeat error in a
            // later minute is still added.
            return opomba.Contains(note, StringComparison.OrdinalIgnoreCase) ? opomba : $"{opomba}\n{note}";
        }

        // ── PrintCopy (kopija računa) ─────────────────────────────
        public async Task<bool> PrintCopyAsync(int posRacunLocalId)
        {
            // An unknown local ID returns false with nothing printed or changed.
            var racun = await _localDb.GetPosRacunAsync(posRacunLocalId);
            if (racun == null) return false;

            // Items and payments are read by the same local ID that was used when they were saved
            // in CreateAndSendRacunAsync.
            var postavke = await _localDb.GetPosRacunPostavkeAsync(posRacunLocalId);
            var placila = await _localDb.GetPosRacunPlacilaAsync(posRacunLocalId);

            // Sync error lines and earlier copy notes are removed from the note before printing,
            // so the copy shows only the original note. The stored number, date and fiscal fields
            // are reused, so the copy matches the original receipt. Items are rebuilt from the
            // stored price, rate and discount percentage.
            var data = new RacunData
            {
                PoslovalnicaID = racun.PoslovalnicaID,
                BlagajnaID = racun.BlagajnaID,
                MizaID = racun.MizaID,
                MizaOznaka = racun.MizaOznaka,
                DelavecID = racun.DelavecID,
                DelavecIme = racun.DelavecIme,
                TotalZnesek = racun.ZnesekSkupaj,
                Popust = racun.Popust,
                StrankaID = racun.StrankaID,
                Opomba = string.Join("\n", (racun.Opomba ?? "").Split('\n').Where(l => !l.StartsWith("API sync napaka") && !l.StartsWith("Kopija tiskana"))),
                StevilkaRacuna = racun.StevilkaRacuna,
                DatumIzdaje = racun.DatumIzdaje,
                ZOI = racun.ZOI ?? "",
                EOR = racun.EOR ?? "",
                QRVsebina = racun.QRVsebina ?? "",
                FursStatus = racun.FursStatus ?? "",
                Postavke = postavke.Select(p => new CartItem
                {
                    ArtikelID = p.ArtikelID,
                    Naziv = p.ArtikelNaziv,
                    Kolicina = p.Kolicina,
                    Cena = p.Cena,
                    StopnjaDDV = p.StopnjaDDV,
                    PopustProcent = p.Popust,
                    Opomba = p.Opomba ?? ""
                }).ToList(),
                Placila = placila.Select(p => new PlaciloItem
                {
                    NacinPlacilaID = p.NacinPlacilaID,
                    NacinPlacilaNaziv = p.NacinPlacilaNaziv,
                    Naziv = p.NacinPlacilaNaziv,
                    ReferencnaStevilka = p.ReferencnaStevilka ?? "",
                    Znesek = p.Znesek
                }).ToList()
            };

            // Ponovni tisk računa -> azuriraj stevilko kopij v bazi
            if (await PrintRacunAsync(data, racun.StevilkaRacuna, forcePrint: true))
            {
                // The counter and the note change only when PrintRacunAsync returns true, which
                // includes test-mode file output. A failed print leaves the stored receipt
                // untouched.
                racun.Kopije++;
                // The timestamped copy line is added to the stored note, and the next copy will
                // strip it again before printing.
                racun.Opomba = string.IsNullOrWhiteSpace(racun.Opomba)
                    ? $"Kopija tiskana {DateTime.Now:dd.MM.yyyy HH:mm}"
                    : racun.Opomba + "\nKopija tiskana " + DateTime.Now.ToString("dd.MM.yyyy HH:mm");
                await _localDb.SavePosRacunAsync(racun);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks up app-wide localised text by key. Only the text-file output uses it; the printed
        /// receipt uses ReceiptText.
        /// </summary>
        internal static string Tr(string key) => LocalizationService.GetString(key);
    }
}
