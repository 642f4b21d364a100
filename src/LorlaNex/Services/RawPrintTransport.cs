/*
 * Sends raw byte documents to a printer over TCP or over an Android Bluetooth connection, and
 * lists bonded Bluetooth devices so one can be chosen. SendAsync checks its input and picks the
 * transport from a printer-type string. The Bluetooth path checks runtime permissions, matches the
 * target against bonded devices, then tries a fixed series of RFCOMM socket variants through
 * TrySend until one delivers the data. Every step reports failure through the shared static
 * LastError, which callers read after a false or empty result; both public entry points clear it
 * first, and a successful TrySend clears it again.
 */
using System.Net.Sockets;
using System.Linq;
using Microsoft.Maui.ApplicationModel;

namespace LorlaNex.Services;

public static class RawPrintTransport
{
    /// <summary>
    /// Last failure message, shared by all calls. It is empty after a successful send, and it is
    /// reset at the start of each public call.
    /// </summary>
    public static string LastError { get; private set; } = "";

    public sealed record BluetoothPrinterInfo(string Name, string Address)
    {
        /// <summary>
        /// Uses the bare address when there is no name. For example, name P58 and address
        /// 00:11:22:AA:BB:CC give "P58 (00:11:22:AA:BB:CC)", which SendBluetoothAsync can match
        /// directly or parse back with ExtractBluetoothAddress.
        /// </summary>
        public string DisplayName => string.IsNullOrWhiteSpace(Name)
            ? Address
            : $"{Name} ({Address})";

        /// <summary>
        /// Value to pass as the send target: the address when present, otherwise the name.
        /// </summary>
        public string Target => !string.IsNullOrWhiteSpace(Address)
            ? Address
            : Name;
    }

    /// <summary>
    /// Runs on a worker thread and catches every exception, so any failure returns an empty list
    /// with LastError set. Devices with neither a name nor an address are dropped, and the rest are
    /// sorted by name, then by address.
    /// </summary>
    public static Task<List<BluetoothPrinterInfo>> GetBondedBluetoothPrintersAsync()
    {
        return Task.Run(() =>
        {
            try
            {
                LastError = "";
                // When permissions are missing, a request has just been raised and LastError says
                // so. The caller gets an empty list and must call again after the user answers.
                if (!EnsureBluetoothPermission())
                {
                    return new List<BluetoothPrinterInfo>();
                }

                var adapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
                if (adapter is null || !adapter.IsEnabled)
                {
                    LastError = "Bluetooth ni vklopljen.";
                    return new List<BluetoothPrinterInfo>();
                }

                // If BondedDevices is null, the null-conditional chain yields null and the final
                // ?? returns an empty list.
                return adapter.BondedDevices?
                    .Where(d => d is not null)
                    .Select(d => new BluetoothPrinterInfo(
                        d.Name ?? "",
                        d.Address ?? ""))
                    .Where(d => !string.IsNullOrWhiteSpace(d.Name) || !string.IsNullOrWhiteSpace(d.Address))
                    .OrderBy(d => d.Name)
                    .ThenBy(d => d.Address)
                    .ToList()
                    ?? new List<BluetoothPrinterInfo>();
            }
            catch (Exception ex)
            {
                LastError = "Branje Bluetooth tiskalnikov ni uspelo: " + ex.Message;
                return new List<BluetoothPrinterInfo>();
            }
        });
    }

    /// <summary>
    /// Routes by printer type. Any type containing TCP, in any case, goes to SendTcpAsync;
    /// everything else, including a null type, goes to Bluetooth.
    /// </summary>
    public static async Task<bool> SendAsync(
        string target,
        byte[] data,
        string? tipTiskalnika = null,
        int? port = null)
    {
        LastError = "";

        // When both target and data are missing, the missing-printer message is the one reported.
        if (string.IsNullOrWhiteSpace(target) || data is null || data.Length == 0)
        {
            LastError = string.IsNullOrWhiteSpace(target)
                ? "Tiskalnik ni nastavljen."
                : "Dokument za tisk je prazen.";
            return false;
        }

        if (!string.IsNullOrWhiteSpace(tipTiskalnika)
            && tipTiskalnika.Contains("TCP", StringComparison.OrdinalIgnoreCase))
        {
            // The target is used as a host name for TCP, and the port defaults to 9100 when none
            // is given.
            return await SendTcpAsync(target, port ?? 9100, data);
        }

        return await SendBluetoothAsync(target, data);
    }

    /// <summary>
    /// Connects, writes the whole buffer in one call and flushes; the client and stream are
    /// disposed on exit. Connection or write errors become LastError and a false result.
    /// </summary>
    private static async Task<bool> SendTcpAsync(string host, int port, byte[] data)
    {
        try
        {
            using var client = new TcpClient();
            await client.ConnectAsync(host, port);
            await using var stream = client.GetStream();
            await stream.WriteAsync(data);
            await stream.FlushAsync();
            return true;
        }
        catch (Exception ex)
        {
            LastError = "TCP tiskanje ni uspelo: " + ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Returns true only when every Bluetooth permission needed on the running Android version is
    /// granted. Below Android 6 (M) there are no runtime permissions. From Android 12 (S) it checks
    /// connect and scan; earlier versions check the legacy Bluetooth, admin and fine-location
    /// permissions.
    /// </summary>
    private static bool EnsureBluetoothPermission()
    {
        if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.M)
        {
            return true;
        }

        // Checking and requesting permissions both need an activity, so without one the method
        // fails.
        var activity = Platform.CurrentActivity;
        if (activity is null)
        {
            LastError = "Android activity ni na voljo za Bluetooth dovoljenje.";
            return false;
        }

        var permissions = Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.S
            ? new[]
            {
                Android.Manifest.Permission.BluetoothConnect,
                Android.Manifest.Permission.BluetoothScan
            }
            : new[]
            {
                Android.Manifest.Permission.Bluetooth,
                Android.Manifest.Permission.BluetoothAdmin,
                Android.Manifest.Permission.AccessFineLocation
            };

        var missing = permissions
            .Where(permission => activity.CheckSelfPermission(permission) != Android.Content.PM.Permission.Granted)
            .ToArray();

        if (missing.Length == 0)
        {
            return true;
        }

        // Both callers run this inside Task.Run, so the request is posted to the UI thread and not
        // awaited. The method still returns false now, and printing must be retried after the
        // dialog is answered.
        activity.RunOnUiThread(() => activity.RequestPermissions(missing, 2001));
        LastError = "Bluetooth dovoljenje ni odobreno. Potrdi dovoljenje in poskusi tisk še enkrat.";
        return false;
    }

    /// <summary>
    /// Tries, in order: RFCOMM channel 1 via reflection, insecure SPP, secure SPP, each UUID the
    /// device advertises, then RFCOMM channels 2 and 3. The first success returns true; otherwise
    /// the final message joins the collected failures.
    /// </summary>
    private static async Task<bool> SendBluetoothAsync(string nameOrAddress, byte[] data)
    {
        return await Task.Run(() =>
        {
            try
            {
                if (!EnsureBluetoothPermission())
                {
                    return false;
                }

                var adapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
                if (adapter is null || !adapter.IsEnabled)
                {
                    LastError = "Bluetooth ni vklopljen.";
                    return false;
                }

                // Lets a stored DisplayName such as "P58 (00:11:22:AA:BB:CC)" still resolve by its
                // address. The result is empty when the text holds no valid address.
                var addressCandidate = ExtractBluetoothAddress(nameOrAddress);
                // The first pass matches exactly, ignoring case, on the address, the extracted
                // address, the name or the DisplayName form. Only when it finds nothing does the
                // second pass accept a device whose address or name appears anywhere inside the
                // target text.
                var device = adapter.BondedDevices?.FirstOrDefault(d =>
                    string.Equals(d.Address, nameOrAddress, StringComparison.OrdinalIgnoreCase)
                    || (!string.IsNullOrWhiteSpace(addressCandidate)
                        && string.Equals(d.Address, addressCandidate, StringComparison.OrdinalIgnoreCase))
                    || string.Equals(d.Name, nameOrAddress, StringComparison.OrdinalIgnoreCase)
                    || string.Equals($"{d.Name} ({d.Address})", nameOrAddress, StringComparison.OrdinalIgnoreCase))
                    ?? adapter.BondedDevices?.FirstOrDefault(d =>
                    (!string.IsNullOrWhiteSpace(d.Address)
                        && nameOrAddress.Contains(d.Address, StringComparison.OrdinalIgnoreCase))
                    || (!string.IsNullOrWhiteSpace(d.Name)
                        && nameOrAddress.Contains(d.Name, StringComparison.OrdinalIgnoreCase)));

                // A device that is not bonded can still be reached through a valid extracted
                // address.
                if (device is null
                    && !string.IsNullOrWhiteSpace(addressCandidate)
                    && Android.Bluetooth.BluetoothAdapter.CheckBluetoothAddress(addressCandidate))
                {
                    device = adapter.GetRemoteDevice(addressCandidate);
                }

                if (device is null)
                {
                    LastError = "Bluetooth tiskalnik ni sparjen ali ni najden: " + nameOrAddress;
                    return false;
                }

                // Fixed UUID used by both SPP attempts below.
                var serial = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
                // Cancels any discovery on the adapter before connecting, since an active scan
                // interferes with RFCOMM connects.
                adapter.CancelDiscovery();

                // Each TrySend overwrites LastError, so every failure is copied here before the
                // next attempt.
                var attempts = new List<string>();

                if (TrySend(CreateRfcommChannelSocket(device, 1), data, "Bluetooth RFCOMM kanal 1"))
                {
                    return true;
                }

                attempts.Add(LastError);

                if (TrySend(device.CreateInsecureRfcommSocketToServiceRecord(serial), data, "Bluetooth insecure SPP"))
                {
                    return true;
                }

                attempts.Add(LastError);

                if (TrySend(device.CreateRfcommSocketToServiceRecord(serial), data, "Bluetooth secure SPP"))
                {
                    return true;
                }

                attempts.Add(LastError);

                // An empty UUID list simply skips this stage.
                foreach (var uuid in GetServiceUuids(device))
                {
                    if (TrySend(device.CreateInsecureRfcommSocketToServiceRecord(uuid), data, $"Bluetooth UUID {uuid}"))
                    {
                        return true;
                    }

                    attempts.Add(LastError);
                }

                for (var channel = 2; channel <= 3; channel++)
                {
                    if (TrySend(CreateRfcommChannelSocket(device, channel), data, $"Bluetooth RFCOMM kanal {channel}"))
                    {
                        return true;
                    }

                    attempts.Add(LastError);
                }

                // Blank and repeated messages are dropped before the rest are joined with a bar
                // separator.
                LastError = "Bluetooth tiskanje ni uspelo. "
                    + string.Join(" | ", attempts.Where(e => !string.IsNullOrWhiteSpace(e)).Distinct());
                return false;
            }
            catch (Exception ex)
            {
                LastError = "Bluetooth tiskanje ni uspelo: " + ex.Message;
                return false;
            }
        });
    }

    /// <summary>
    /// Calls the non-public createRfcommSocket(int) through Java reflection to open a socket on a
    /// fixed RFCOMM channel without a service lookup. Returns null if the method is missing or the
    /// call throws; only a throw sets LastError here, and TrySend reports the null socket in both
    /// cases.
    /// </summary>
    private static Android.Bluetooth.BluetoothSocket? CreateRfcommChannelSocket(
        Android.Bluetooth.BluetoothDevice device,
        int channel)
    {
        try
        {
            var method = device.Class?.GetMethod(
                "createRfcommSocket",
                new[] { Java.Lang.Integer.Type });
            return method?.Invoke(device, new Java.Lang.Object[] { new Java.Lang.Integer(channel) })
                as Android.Bluetooth.BluetoothSocket;
        }
        catch (Exception ex)
        {
            LastError = $"Bluetooth RFCOMM kanal {channel} ni uspel: {ex.Message}";
            return null;
        }
    }

    /// <summary>
    /// Returns a valid Bluetooth address, taken from the trimmed value or from the text between its
    /// last parentheses, or empty if there is none. For "P58 (00:11:22:AA:BB:CC)" the candidate is
    /// "00:11:22:AA:BB:CC".
    /// </summary>
    private static string ExtractBluetoothAddress(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "";
        }

        var candidate = value.Trim();
        var open = candidate.LastIndexOf('(');
        var close = candidate.LastIndexOf(')');
        // Only a ')' after the last '(' counts; otherwise the whole trimmed value is checked.
        if (open >= 0 && close > open)
        {
            candidate = candidate.Substring(open + 1, close - open - 1).Trim();
        }

        return Android.Bluetooth.BluetoothAdapter.CheckBluetoothAddress(candidate) ? candidate : "";
    }

    /// <summary>
    /// Returns the device's advertised UUIDs without nulls or duplicates, or an empty sequence. A
    /// read error sets LastError, but sending carries on.
    /// </summary>
    private static IEnumerable<Java.Util.UUID> GetServiceUuids(Android.Bluetooth.BluetoothDevice device)
    {
        try
        {
            return device.GetUuids()?
                .Select(u => u?.Uuid)
                .Where(u => u is not null)
                .Cast<Java.Util.UUID>()
                .Distinct()
                .ToList()
                ?? Enumerable.Empty<Java.Util.UUID>();
        }
        catch (Exception ex)
        {
            LastError = "Branje Bluetooth UUID ni uspelo: " + ex.Message;
            return Enumerable.Empty<Java.Util.UUID>();
        }
    }

    /// <summary>
    /// Connects with an 8-second limit, writes the data in 1024-byte chunks, flushing and pausing
    /// 20 ms after each, then closes the socket. On failure LastError is prefixed with the mode
    /// label.
    /// </summary>
    private static bool TrySend(
        Android.Bluetooth.BluetoothSocket? socket,
        byte[] data,
        string mode)
    {
        if (socket is null)
        {
            LastError = $"{mode}: socket ni ustvarjen.";
            return false;
        }

        try
        {
            using (socket)
            {
                // Connect blocks, so it runs on another task; Wait returns false if it has not
                // finished within 8 seconds.
                var connected = Task.Run(socket.Connect).Wait(TimeSpan.FromSeconds(8));
                if (!connected || socket.OutputStream is null)
                {
                    try { socket.Close(); } catch { }
                    LastError = $"{mode}: povezava s tiskalnikom je potekla.";
                    return false;
                }

                const int chunkSize = 1024;
                // Example: 2500 bytes are written as 1024, 1024 and 452 bytes, with three 20 ms
                // pauses.
                for (var offset = 0; offset < data.Length; offset += chunkSize)
                {
                    var count = Math.Min(chunkSize, data.Length - offset);
                    socket.OutputStream.Write(data, offset, count);
                    socket.OutputStream.Flush();
                    System.Threading.Thread.Sleep(20);
                }

                socket.OutputStream?.Flush();
                socket.OutputStream?.Close();
                socket.Close();
            }

            LastError = "";
            return true;
        }
        catch (Exception ex)
        {
            // Close errors are swallowed so the original message is kept.
            LastError = $"{mode}: {ex.Message}";
            try { socket.Close(); } catch { }
            return false;
        }
    }
}
