// Stand-in for a network ESC/POS printer (receipt or kitchen printer on TCP port 9100).
// Listens on 127.0.0.1:<port> (argument 1, default 9100); every connection is one print job:
// the text the printer would print goes to stdout (ESC/POS commands read: init, code page ESC t n,
// alignment, bold, size, QR code shown as [QR: data], cut shown as a cut mark) and the raw bytes
// are appended to a file (argument 2, default printer-<port>.bin in the current folder).
// The Bluetooth stand-in's EPOSTERMINAL_BT_PRINTERS ports can point at it too.
using System.Net;
using System.Net.Sockets;
using System.Text;

// Each connection is read on its own task until the client closes; one lock serialises job
// numbering, file append and console output so jobs don't interleave.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

var port = args.Length > 0 ? int.Parse(args[0]) : 9100;
var file = args.Length > 1 ? args[1] : Path.Combine(Environment.CurrentDirectory, $"printer-{port}.bin");
var gate = new object();
var job = 0;

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"ESC/POS tiskalnik posluša na 127.0.0.1:{port}, surovi podatki: {file}");

while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(async () =>
    {
        using (client)
        {
            using var ms = new MemoryStream();
            await client.GetStream().CopyToAsync(ms);
            var data = ms.ToArray();
            lock (gate)
            {
                job++;
                using (var f = new FileStream(file, FileMode.Append)) f.Write(data);
                Console.WriteLine($"===== posel {job}: {data.Length} B, {DateTime.Now:HH:mm:ss} =====");
                Console.Write(EscPosText.Decode(data));
                Console.Out.Flush();
            }
        }
    });
}

static class EscPosText
{
    const int Width = 48;

    public static string Decode(byte[] d)
    {
        var output = new StringBuilder();
        var line = new List<byte>();
        var encoding = Encoding.GetEncoding(437);
        int align = 0;
        bool bold = false, big = false, lineBold = false, lineBig = false;
        byte[] qr = Array.Empty<byte>();

        void Flush()
        {
            var text = encoding.GetString(line.ToArray());
            if (lineBold && text.Length > 0) text = $"**{text}**";
            if (lineBig && text.Length > 0) text = "# " + text;
            if (align == 1) text = text.PadLeft((Width + text.Length) / 2);
            else if (align == 2) text = text.PadLeft(Width);
            output.AppendLine(text.TrimEnd());
            line.Clear();
            lineBold = lineBig = false;
        }

        for (var i = 0; i < d.Length; i++)
        {
            var b = d[i];
            byte Arg(int k) => i + k < d.Length ? d[i + k] : (byte)0;

            if (b == 0x0A) { Flush(); continue; }
            if (b == 0x0D) continue;
            if (b == 0x1B)
            {
                switch ((char)Arg(1))
                {
                    case '@': encoding = Encoding.GetEncoding(437); align = 0; bold = big = false; i += 1; break;
                    case 't': encoding = CodePage(Arg(2)); i += 2; break;
                    case 'a': align = Arg(2) % 48; i += 2; break;
                    case 'E': bold = (Arg(2) & 1) == 1; i += 2; break;
                    case '!': bold = (Arg(2) & 0x08) != 0; big = (Arg(2) & 0x30) != 0; i += 2; break;
                    case 'd': for (var n = 0; n < Arg(2); n++) Flush(); i += 2; break;
                    // Other ESC and GS commands are taken to have one argument byte; real ones
                    // vary, so longer ones may leave bytes that print as text.
                    default: i += 2; break;
                }
                continue;
            }
            if (b == 0x1D)
            {
                switch ((char)Arg(1))
                {
                    case '!': big = Arg(2) != 0; i += 2; break;
                    case 'V':
                        if (line.Count > 0) Flush();
                        output.AppendLine(new string('-', 20) + " ✂ " + new string('-', 20));
                        i += Arg(2) >= 65 ? 3 : 2;
                        break;
                    case '(' when Arg(2) == 'k':
                        var len = Arg(3) + Arg(4) * 256;
                        if (Arg(6) == 0x50) qr = d.Skip(i + 8).Take(len - 3).ToArray();
                        if (Arg(6) == 0x51) output.AppendLine($"[QR: {Encoding.ASCII.GetString(qr)}]");
                        i += 4 + len;
                        break;
                    default: i += 2; break;
                }
                continue;
            }
            if (b < 0x20) continue;
            // Bold and size apply to the whole line as set at its first character, while a real
            // printer changes them mid-line.
            if (line.Count == 0) { lineBold = bold; lineBig = big; }
            line.Add(b);
        }

        if (line.Count > 0) Flush();
        return output.ToString();
    }

    static Encoding CodePage(byte n) => n switch
    {
        17 => Encoding.GetEncoding(866),
        18 => Encoding.GetEncoding(852),
        73 => Encoding.GetEncoding(1251),
        _ => Encoding.GetEncoding(437)
    };
}
