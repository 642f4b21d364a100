/*
 * Checks RawPrintTransport against a loopback TcpListener that acts as the printer. A TCP send
 * must arrive byte for byte. A Bluetooth send must find a bonded printer listed in the
 * EPOSTERMINAL_BT_PRINTERS environment variable and reach the port given there. Failed sends must
 * return false and leave a reason in LastError. The variable is process-wide, so the tests that
 * set it affect what later sends see.
 */
using System.Net;
using System.Net.Sockets;
using LorlaNex.Services;

namespace ePOSTerminal.Tests;

public class RawPrintTransportTests
{
    /// <summary>
    /// Copies until the sender closes the connection, so the returned bytes are one whole send.
    /// </summary>
    private static async Task<byte[]> ReceiveOneAsync(TcpListener listener)
    {
        using var client = await listener.AcceptTcpClientAsync();
        using var ms = new MemoryStream();
        await client.GetStream().CopyToAsync(ms);
        return ms.ToArray();
    }

    [Fact]
    public async Task SendAsync_Tcp_DeliversTheDocumentToThePrinterPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Accepting is started before the send, so the connection is already being awaited.
        var receive = ReceiveOneAsync(listener);
        var doc = new EscPosDocument(new EscPosPrintOptions()).Begin().Line("Test").Cut().ToArray();

        var ok = await RawPrintTransport.SendAsync("127.0.0.1", doc, "TCP/IP", port);

        Assert.True(ok);
        Assert.Equal(doc, await receive.WaitAsync(TimeSpan.FromSeconds(10)));
        listener.Stop();
    }

    [Fact]
    public async Task SendAsync_Bluetooth_FindsTheBondedPrinterByName_TheExactNameFirst()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Entries have the form name|MAC|port and are separated by semicolons. The first entry,
        // Kuhinja, points at a free port with no listener. The send to "Kuhinja BT" therefore
        // succeeds only if the exact name is chosen over a name that is merely its prefix.
        Environment.SetEnvironmentVariable("EPOSTERMINAL_BT_PRINTERS", $"Kuhinja|00:11:22:33:44:66|{TestApp.FreePort()};Kuhinja BT|00:11:22:33:44:55|{port}");
        var receive = ReceiveOneAsync(listener);

        var printers = await RawPrintTransport.GetBondedBluetoothPrintersAsync();
        var ok = await RawPrintTransport.SendAsync("Kuhinja BT", new byte[] { 1, 2, 3 }, "Bluetooth");

        // DisplayName is the name followed by the MAC in parentheses. Index 1 is the second entry
        // in the order of the variable.
        Assert.Equal("Kuhinja BT (00:11:22:33:44:55)", printers[1].DisplayName);
        Assert.True(ok, RawPrintTransport.LastError);
        Assert.Equal(new byte[] { 1, 2, 3 }, await receive.WaitAsync(TimeSpan.FromSeconds(10)));
        listener.Stop();
    }

    [Fact]
    public async Task SendAsync_FailsWithReasonWhenPrinterIsMissingOrRefuses()
    {
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var port = ((IPEndPoint)closed.LocalEndpoint).Port;
        // Stopping the listener leaves a known port that refuses connections.
        closed.Stop();
        Environment.SetEnvironmentVariable("EPOSTERMINAL_BT_PRINTERS", null);

        Assert.False(await RawPrintTransport.SendAsync("127.0.0.1", new byte[] { 1 }, "TCP/IP", port));
        Assert.StartsWith("TCP tiskanje ni uspelo", RawPrintTransport.LastError);
        // An empty target is refused with its own message.
        Assert.False(await RawPrintTransport.SendAsync("", new byte[] { 1 }, "TCP/IP", port));
        Assert.Equal("Tiskalnik ni nastavljen.", RawPrintTransport.LastError);
        Assert.False(await RawPrintTransport.SendAsync("Neznan", new byte[] { 1 }, "Bluetooth"));
        Assert.StartsWith("Bluetooth tiskalnik ni sparjen", RawPrintTransport.LastError);
    }
}
