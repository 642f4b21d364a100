/*
 * Builds a short ESC/POS test receipt from the receipt-printer settings on this page and sends it
 * raw to the chosen printer, showing progress and the result in StatusText.
 */
using Microsoft.Maui.Controls;
using LorlaNex.Services;
using LorlaNex;
using System;
using System.Linq;
using System.Net.Sockets;


namespace BrileNix.Pages;

public partial class NastavitvePage : PosContentPage
{
    private async void TestBluetoothTisk_Click(object sender, EventArgs e)
    {
        var target = GetReceiptPrinterTarget();
        // An empty or whitespace-only target stops here, before any settings are read or a
        // document is built.
        if (string.IsNullOrWhiteSpace(target))
        {
            StatusText.Text = "Najprej izberi Bluetooth tiskalnik ali vpiši IP.";
            return;
        }

        var tip = Selected(RacunPrinterTip, DefaultReceiptPrinterType());
        // Empty or non-numeric port text falls back to 9100.
        var port = int.TryParse(RacunPrinterPort.Text, out var parsed) ? parsed : 9100;
        // A stored "Language" value wins; otherwise "Jezik" is used, and "sl" if neither is set.
        var language = await _localDb.GetNastavitevAsync("Language", await _localDb.GetNastavitevAsync("Jezik", "sl"));
        // Any width text containing "80" selects 80mm paper; anything else, such as "58mm", prints
        // at 58mm.
        var width = Selected(RacunPaperWidth, "58mm");
        var doc = new EscPosDocument(new EscPosPrintOptions
        {
            PaperWidth = width.Contains("80", StringComparison.OrdinalIgnoreCase) ? EscPosPaperWidth.Mm80 : EscPosPaperWidth.Mm58,
            CodePage = Selected(PrintCodePage, "Auto"),
            Language = language
        })
            .Begin()
            .CenterLine("ePOSTerminal", bold: true, doubleSize: true)
            .Separator('-')
            .Line($"Test tiska: {DateTime.Now:dd.MM.yyyy HH:mm:ss}")
            .Line("Povezava: " + tip)
            .Line("Tiskalnik: " + target)
            .Feed(3)
            .Cut();
        StatusText.Text = "Testiram tiskalnik: " + target;
        var ok = await RawPrintTransport.SendAsync(target, doc.ToArray(), tip, port);
        // On failure, the message comes from RawPrintTransport.LastError, read right after the
        // send.
        StatusText.Text = ok ? "Testni tisk je poslan na tiskalnik." : "Tisk ni uspel: " + RawPrintTransport.LastError;
    }
}
