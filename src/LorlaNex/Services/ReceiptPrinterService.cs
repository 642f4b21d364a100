/*
 * Sends raw receipt bytes using printer settings stored in the local database. The target comes
 * from RacunUsbPort or, if that is blank, from RacunPrinterName. Type and port come from their own
 * settings, and RawPrintTransport does the transfer.
 */
using Newtonsoft.Json;

namespace LorlaNex.Services;

public static class ReceiptPrinterService
{
    public static async Task<string> GetReceiptPrinterNameAsync(ILocalDbService localDb)
    {
        var printerName = await localDb.GetNastavitevAsync("RacunUsbPort", "");
        if (string.IsNullOrWhiteSpace(printerName))
        {
            printerName = await localDb.GetNastavitevAsync("RacunPrinterName", "");
        }

        return printerName;
    }

    public static async Task<bool> SendRawAsync(
        ILocalDbService localDb,
        byte[] data,
        string documentName)
    {
        var printerName = await GetReceiptPrinterNameAsync(localDb);
        if (string.IsNullOrWhiteSpace(printerName) || data.Length == 0)
        {
            return false;
        }

        var printerType = await localDb.GetNastavitevAsync("RacunPrinterTip", "Bluetooth");
        // A missing or non-numeric port becomes null, so the TCP path falls back to its default
        // port.
        int? port = int.TryParse(await localDb.GetNastavitevAsync("RacunPrinterPort", ""), out var parsedPort)
            ? parsedPort
            : null;

        return await RawPrintTransport.SendAsync(printerName, data, printerType, port);
    }
}
