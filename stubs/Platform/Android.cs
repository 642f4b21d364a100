// Stand-in for the Android and Java APIs that RawPrintTransport calls (Bluetooth adapter, bonded
// devices, RFCOMM sockets, permissions). Bonded printers come from EPOSTERMINAL_BT_PRINTERS
// ("Name|MAC|port;..."); an RFCOMM socket to a printer is a loopback TCP connection to its port.
using System.Net.Sockets;

namespace Java.Lang
{
    public class Object
    {
        public Class Class => new(GetType());
    }

    public sealed class Integer : Object
    {
        public Integer(int value) { Value = value; }
        public int Value { get; }
        public static Class Type { get; } = new(typeof(int));
    }

    public sealed class Class : Object
    {
        private readonly System.Type _type;
        internal Class(System.Type type) { _type = type; }

        /// <summary>Only BluetoothDevice.createRfcommSocket(int) is known.</summary>
        public Reflect.Method? GetMethod(string name, params Class[] parameterTypes) =>
            _type == typeof(Android.Bluetooth.BluetoothDevice) && name == "createRfcommSocket" ? new Reflect.Method(name) : null;
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        private readonly string _name;
        internal Method(string name) { _name = name; }

        public Java.Lang.Object? Invoke(Java.Lang.Object? receiver, params Java.Lang.Object[] args) =>
            receiver is Android.Bluetooth.BluetoothDevice device && args.Length == 1 && args[0] is Java.Lang.Integer channel
                ? device.CreateRfcommSocket(channel.Value)
                : throw new InvalidOperationException("No such method: " + _name);
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid _value;
        private UUID(Guid value) { _value = value; }
        public static UUID FromString(string value) => new(Guid.Parse(value));
        public override string ToString() => _value.ToString();
        public override bool Equals(object? obj) => obj is UUID u && u._value == _value;
        public override int GetHashCode() => _value.GetHashCode();
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { M = 23, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always API 33 in this stub; on a device it is the running Android version.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public sealed class ParcelUuid : Java.Lang.Object
    {
        public ParcelUuid(Java.Util.UUID uuid) { Uuid = uuid; }
        public Java.Util.UUID Uuid { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
}

namespace Android.App
{
    /// <summary>The app's activity; the stand-in grants every permission.</summary>
    public class Activity : Java.Lang.Object
    {
        /// <summary>
        /// Always Granted in this stub; Android reports the permission's actual state.
        /// </summary>
        public Content.PM.Permission CheckSelfPermission(string permission) => Content.PM.Permission.Granted;
        /// <summary>
        /// Does nothing here: no dialog is shown and no result callback follows, unlike Android.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) { }
        public void RunOnUiThread(Action action) => Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(action);
    }
}

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        /// <summary>
        /// Never null here; Android gives null on a device without Bluetooth.
        /// </summary>
        public static BluetoothAdapter? DefaultAdapter { get; } = new();

        /// <summary>
        /// Always true here; Android reports whether the adapter is switched on.
        /// </summary>
        public bool IsEnabled => true;

        /// <summary>The paired printers named by EPOSTERMINAL_BT_PRINTERS.</summary>
        public ICollection<BluetoothDevice>? BondedDevices =>
            (Environment.GetEnvironmentVariable("EPOSTERMINAL_BT_PRINTERS") ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(entry => entry.Split('|'))
                .Where(p => p.Length == 3 && int.TryParse(p[2], out _))
                .Select(p => new BluetoothDevice(p[0], p[1].ToUpperInvariant(), int.Parse(p[2])))
                .ToList();

        public static bool CheckBluetoothAddress(string? address) =>
            address != null && System.Text.RegularExpressions.Regex.IsMatch(address, "^([0-9A-F]{2}:){5}[0-9A-F]{2}$");

        public bool CancelDiscovery() => true;

        public BluetoothDevice GetRemoteDevice(string address) =>
            BondedDevices?.FirstOrDefault(d => d.Address == address) ?? new BluetoothDevice("", address, 0);
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        private readonly int _port;
        internal BluetoothDevice(string name, string address, int port) { Name = name; Address = address; _port = port; }

        public string? Name { get; }
        public string? Address { get; }

        public Android.OS.ParcelUuid[]? GetUuids() => new[] { new Android.OS.ParcelUuid(Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB")) };
        /// <summary>
        /// The UUID is ignored; every socket of a device reaches the same port.
        /// </summary>
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new(_port);
        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new(_port);
        internal BluetoothSocket CreateRfcommSocket(int channel) => new(_port);
    }

    /// <summary>An RFCOMM connection: here a TCP connection to 127.0.0.1 at the printer's port.</summary>
    public sealed class BluetoothSocket : Java.Lang.Object, IDisposable
    {
        private readonly int _port;
        private TcpClient? _client;
        internal BluetoothSocket(int port) { _port = port; }

        public Stream? OutputStream { get; private set; }

        public void Connect()
        {
            if (_port <= 0) throw new IOException("read failed, socket might closed or timeout");
            _client = new TcpClient();
            _client.Connect(System.Net.IPAddress.Loopback, _port);
            OutputStream = _client.GetStream();
        }

        public void Close() { OutputStream?.Dispose(); _client?.Dispose(); }
        public void Dispose() => Close();
    }
}
