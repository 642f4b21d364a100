/*
 * Stands in for network printers with loopback TCP listeners and reads back what PrintService
 * sends to each; the Bluetooth printer is mapped through an environment variable to one of those
 * listeners. Place 1 prints on two TCP printers and place 2 on the Bluetooth one, so the tests
 * check per-printer slips and per-printer error reporting.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using LorlaNex.Models.LocalCache;
using LorlaNex.Services;

namespace ePOSTerminal.Tests;

public class PrintServiceTests : IDisposable
{
    private readonly TempDataFolder _data = new();
    private readonly List<TcpListener> _printers = new();

    public void Dispose()
    {
        _printers.ForEach(p => p.Stop());
        // The variable is process-wide, so it is cleared to keep later tests from seeing it.
        Environment.SetEnvironmentVariable("EPOSTERMINAL_BT_PRINTERS", null);
        _data.Dispose();
    }

    private int NewPrinter()
    {
        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _printers.Add(listener);
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private static async Task<string> ReceiveSlipAsync(TcpListener printer)
    {
        using var client = await printer.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10));
        using var ms = new MemoryStream();
        // Reads until the service closes the connection, so a slip is complete only once the
        // sender disconnects; the accept waits at most 10 seconds.
        await client.GetStream().CopyToAsync(ms);
        // The bytes are decoded with code page 852.
        return Encoding.GetEncoding(852).GetString(ms.ToArray());
    }

    /// <summary>Kuhinja (1) na dveh TCP tiskalnikih, šank (2) na Bluetooth tiskalniku.</summary>
    private async Task SetUpPlacesAsync(int kuhinjaA, int kuhinjaB, int sankBt)
    {
        var db = _data.Db;
        // Maps the name that printer 12 carries in UsbPort to the third listener's port.
        Environment.SetEnvironmentVariable("EPOSTERMINAL_BT_PRINTERS", $"Sank BT|00:11:22:33:44:55|{sankBt}");
        await db.SaveProizvodnaMestaAsync(new() { new() { ProizvodnoMestoID = 1, Naziv = "Kuhinja" }, new() { ProizvodnoMestoID = 2, Naziv = "Šank" } });
        await db.SaveTiskalnikiAsync(new()
        {
            new() { TiskalnikID = 10, Naziv = "Kuhinja A", TipTiskalnika = "TCP/IP", IpNaslov = "127.0.0.1", Port = kuhinjaA, JeAktiven = true },
            new() { TiskalnikID = 11, Naziv = "Kuhinja B", TipTiskalnika = "TCP/IP", IpNaslov = "127.0.0.1", Port = kuhinjaB, JeAktiven = true },
            new() { TiskalnikID = 12, Naziv = "Sank BT", TipTiskalnika = "Bluetooth", UsbPort = "Sank BT", JeAktiven = true }
        });
        await db.SaveProizvodnoMestoTiskalnikAsync(1, 10, true);
        await db.SaveProizvodnoMestoTiskalnikAsync(1, 11);
        await db.SaveProizvodnoMestoTiskalnikAsync(2, 12, true);
        // Article 7 belongs to place 2, and a line whose place is 0 is routed by its article.
        await db.SaveArtikliAsync(new() { new() { ArtikelID = 7, Naziv = "Pivo", ProizvodnoMestoID = 2 } });
    }

    [Fact]
    public async Task PrintNarocilo_EachLinkedPrinterGetsOneSlipWithItsPlacesLines()
    {
        int a = NewPrinter(), b = NewPrinter(), bt = NewPrinter();
        await SetUpPlacesAsync(a, b, bt);
        // All receives start before printing, in the order a, b, bt, so text[0] and text[1] come
        // from the kitchen printers and text[2] from the Bluetooth one.
        var slips = _printers.Select(ReceiveSlipAsync).ToList();
        var narocilo = new NarociloLokalno { MizaOznaka = "M5", DelavecIme = "Ana", StevilkaNarocila = "A-1" };
        var postavke = new List<NarociloPostavkaLokalno>
        {
            new() { ArtikelID = 3, ArtikelNaziv = "Burger", Kolicina = 2, Opomba = "brez čebule", ProizvodnoMestoID = 1 },
            new() { ArtikelID = 4, ArtikelNaziv = "Juha", Kolicina = 1, ProizvodnoMestoID = 1 },
            new() { ArtikelID = 7, ArtikelNaziv = "Pivo", Kolicina = 3, ProizvodnoMestoID = 0 }   // mesto artikla
        };

        var result = await new PrintService(_data.Db).PrintNarociloAsync(narocilo, postavke);

        Assert.True(result.Success, result.Message);
        // One slip per printer: two for the kitchen and one for the bar.
        Assert.Equal(3, result.Poslano);
        var text = await Task.WhenAll(slips);
        foreach (var kuhinja in text[..2])
        {
            Assert.Contains("Kuhinja", kuhinja);
            Assert.Contains("Miza: M5", kuhinja);
            Assert.Contains("Natakar: Ana", kuhinja);
            Assert.Contains("2 x Burger", kuhinja);
            Assert.Contains("* brez čebule", kuhinja);
            Assert.Contains("1 x Juha", kuhinja);
            Assert.DoesNotContain("Pivo", kuhinja);
            // Every kitchen slip ends with the same control trailer.
            Assert.EndsWith("\u001DV\0", kuhinja);
        }
        Assert.Contains("3 x Pivo", text[2]);
        Assert.DoesNotContain("Burger", text[2]);
    }

    [Fact]
    public async Task PrintStorno_RefusingPrinterIsReported_OthersStillPrint()
    {
        var closed = NewPrinter();
        int b = NewPrinter(), bt = NewPrinter();
        // Stopping the first listener makes its port refuse the connection.
        _printers[0].Stop();
        await SetUpPlacesAsync(closed, b, bt);
        var slip = ReceiveSlipAsync(_printers[1]);

        var result = await new PrintService(_data.Db).PrintStornoArtikelAsync("M5", "Ana", "Burger", 1, 3, 1);

        // One refusal fails the whole result even though the other kitchen printer got its slip,
        // and the error starts with the failing printer's name.
        Assert.False(result.Success);
        Assert.Equal(1, result.Poslano);
        Assert.StartsWith("Kuhinja A: TCP tiskanje ni uspelo", Assert.Single(result.Napake));
        var text = await slip;
        Assert.Contains("STORNIRANO", text);
        Assert.Contains("-1 x Burger", text);

        // With 99 as the last argument nothing matches a linked printer, so no slip is sent and
        // one error is reported.
        var brezTiskalnika = await new PrintService(_data.Db).PrintNovArtikelAsync("M5", "Ana", "Kava", 1, 99);
        Assert.Equal(0, brezTiskalnika.Poslano);
        Assert.Contains("ni povezanega tiskalnika", Assert.Single(brezTiskalnika.Napake));
    }
}
