/*
 * Builds a byte buffer of ESC/POS printer commands for receipts through a fluent API, where each
 * method appends to one shared MemoryStream and returns the same instance. The constructor picks a
 * text encoding and the matching printer code-page byte from the options. Begin writes a reset and
 * then selects that code page, so it should be called first. Layout helpers wrap, pad and truncate
 * text to Columns before Line encodes it, and ToArray or ToDebugText read out everything written
 * so far.
 */
using System.Text;

namespace LorlaNex.Services;

public sealed class EscPosDocument
{
    private readonly MemoryStream _stream = new();
    private readonly EscPosPrintOptions _options;
    private readonly Encoding _encoding;
    /// <summary>
    /// Sent with ESC t in Begin; ResolveEncoding pairs it with _encoding so the printer's character
    /// table matches the bytes WriteText produces.
    /// </summary>
    private readonly byte _escPosCodePage;

    static EscPosDocument()
    {
        // Code pages 852, 866 and 1251 used by ResolveEncoding are not built into .NET Core, so
        // this provider has to be registered once before any instance calls Encoding.GetEncoding.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    public EscPosDocument(EscPosPrintOptions options)
    {
        _options = options;
        (_encoding, _escPosCodePage) = ResolveEncoding(options);
    }

    public int Columns => _options.Columns;

    public EscPosDocument Begin()
    {
        // ESC @ resets the printer (ToDebugText shows it as [RESET]) and clears earlier modes, so
        // the code-page selection and styles must come after it.
        Raw(0x1B, 0x40);
        Raw(0x1B, 0x74, _escPosCodePage);
        AlignLeft();
        Normal();
        return this;
    }

    public EscPosDocument AlignLeft()
    {
        Raw(0x1B, 0x61, 0x00);
        return this;
    }

    public EscPosDocument AlignCenter()
    {
        Raw(0x1B, 0x61, 0x01);
        return this;
    }

    public EscPosDocument BoldOn()
    {
        Raw(0x1B, 0x45, 0x01);
        return this;
    }

    public EscPosDocument BoldOff()
    {
        Raw(0x1B, 0x45, 0x00);
        return this;
    }

    public EscPosDocument Normal()
    {
        // ESC ! sets all print modes at once; 0x00 clears the size bits set by DoubleWidth,
        // DoubleHeight or DoubleSize.
        Raw(0x1B, 0x21, 0x00);
        return this;
    }

    public EscPosDocument DoubleWidth()
    {
        Raw(0x1B, 0x21, 0x20);
        return this;
    }

    public EscPosDocument DoubleHeight()
    {
        Raw(0x1B, 0x21, 0x10);
        return this;
    }

    public EscPosDocument DoubleSize()
    {
        // 0x30 is DoubleWidth's 0x20 and DoubleHeight's 0x10 combined.
        Raw(0x1B, 0x21, 0x30);
        return this;
    }

    public EscPosDocument Separator(char c = '-')
    {
        // Fills exactly one row; with 32 columns it writes 32 dashes and a line feed.
        Line(new string(c, Columns));
        return this;
    }

    public EscPosDocument Feed(int lines = 1)
    {
        for (var i = 0; i < lines; i++)
            Line("");
        return this;
    }

    public EscPosDocument Cut()
    {
        Raw(0x1D, 0x56, 0x00);
        return this;
    }

    /// <summary>
    /// All text output passes through here: null becomes empty, Sanitize swaps symbols, the text is
    /// encoded with the resolved code page, and one LF (0x0A) ends the row.
    /// </summary>
    public EscPosDocument Line(string? text = "")
    {
        WriteText(Sanitize(text ?? "") );
        Raw(0x0A);
        return this;
    }

    public EscPosDocument CenterLine(string text, bool bold = false, bool doubleSize = false)
    {
        AlignCenter();
        if (bold) BoldOn();
        if (doubleSize) DoubleSize();
        Line(text);
        // Restores normal size, bold off and left alignment whatever flags were passed, so later
        // lines are not affected.
        Normal();
        BoldOff();
        AlignLeft();
        return this;
    }

    public EscPosDocument LeftRight(string left, string right, bool bold = false)
    {
        if (bold) BoldOn();
        // Leaves room for the right text plus one space, but never less than 8. With 32 columns
        // and right "12.50", available = 32 - 5 - 1 = 26, and a 20-character part gets 32 - 20 - 5
        // = 7 spaces so the right text ends at the last column.
        var available = Math.Max(8, Columns - right.Length - 1);
        foreach (var part in Wrap(left, available))
        {
            if (part.Length + right.Length + 1 <= Columns)
                Line(part + new string(' ', Columns - part.Length - right.Length) + right);
            else
                Line(part);
            // Only the first wrapped part carries the right text; continuation lines hold left
            // text alone.
            right = "";
        }
        if (bold) BoldOff();
        return this;
    }

    public EscPosDocument ItemLine(string name, decimal quantity, decimal price, decimal total)
    {
        const int qtyW = 5, priceW = 10;
        // With 32 columns the total field is 32 - 5 - 10 = 17, so the three padded fields fill the
        // row exactly; the name is printed above on its own wrapped lines.
        var totalW = Math.Max(8, Columns - qtyW - priceW);
        foreach (var part in Wrap(name, Columns))
            Line(part);

        var qty = $"{quantity:0.##}x";
        var p = $"{price:0.00}";
        var t = $"{total:0.00}";
        Line(qty.PadRight(qtyW) + p.PadLeft(priceW) + t.PadLeft(totalW));
        return this;
    }

    public EscPosDocument ReceiptItemLine(string name, decimal quantity, decimal price, decimal total)
    {
        // Fixed widths for 48+ column paper and for narrower paper, with the remainder going to
        // the total: 48 columns give 24 + 6 + 8 and a total of 10, 32 columns give 13 + 5 + 6 and
        // a total of 8.
        var nameW = Columns >= 48 ? 24 : 13;
        var qtyW = Columns >= 48 ? 6 : 5;
        var priceW = Columns >= 48 ? 8 : 6;
        var totalW = Columns - nameW - qtyW - priceW;

        var wrapped = Wrap(Sanitize(name ?? ""), nameW).ToList();
        var first = wrapped.Count > 0 ? wrapped[0] : "";
        var qty = $"{quantity:0.##}x";
        var p = $"{price:0.00}";
        var t = $"{total:0.00}";

        // Only the first name part shares the row with the numbers; Fit pads or cuts each field to
        // its width so the columns line up.
        Line(Fit(first, nameW) + Fit(qty, qtyW, alignRight: true) + Fit(p, priceW, alignRight: true) + Fit(t, totalW, alignRight: true));

        foreach (var part in wrapped.Skip(1))
            Line("  " + part);

        return this;
    }


    public EscPosDocument Note(string text)
    {
        const string prefix = "  * ";
        // The first part gets the "  * " prefix, and later parts get the same number of spaces so
        // they align under the text.
        foreach (var (part, i) in Wrap(text, Columns - prefix.Length).Select((p, i) => (p, i)))
            Line((i == 0 ? prefix : new string(' ', prefix.Length)) + part);
        return this;
    }

    public EscPosDocument QrCode(string data, byte size = 4)
    {
        if (string.IsNullOrWhiteSpace(data))
            return this;

        // Encoded as ASCII rather than with the print encoding, so any non-ASCII character left
        // after Sanitize becomes '?'.
        var bytes = Encoding.ASCII.GetBytes(Sanitize(data));
        // The stored length counts the data plus the three bytes 0x31 0x50 0x30 that follow the
        // length field, split into low and high bytes: 300 data bytes give 303, so low = 47 and
        // high = 1.
        var len = bytes.Length + 3;
        var lowerLength = (byte)(len % 256);
        var higherLength = (byte)(len / 256);

        AlignCenter();

        // QR model 2.
        Raw(0x1D, 0x28, 0x6B, 0x04, 0x00, 0x31, 0x41, 0x32, 0x00);
        // Module size.
        Raw(0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x43, Math.Clamp(size, (byte)3, (byte)8));
        // Error correction level M.
        Raw(0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x45, 0x31);
        // Store data.
        Raw(0x1D, 0x28, 0x6B, lowerLength, higherLength, 0x31, 0x50, 0x30);
        _stream.Write(bytes, 0, bytes.Length);
        // Print stored QR.
        Raw(0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x51, 0x30);

        AlignLeft();
        return this;
    }

    public byte[] ToArray() => _stream.ToArray();

    public string ToDebugText()
    {
        // Decodes with the print encoding and replaces only the listed command sequences with
        // bracketed tags; size changes, code-page selection and QR blocks stay as control
        // characters.
        return _encoding.GetString(_stream.ToArray())
            .Replace("\u001B@", "[RESET]\n")
            .Replace("\u001Ba\u0001", "[CENTER]")
            .Replace("\u001Ba\0", "[LEFT]")
            .Replace("\u001BE\u0001", "[BOLD ON]")
            .Replace("\u001BE\0", "[BOLD OFF]")
            .Replace("\u001DV\0", "[CUT]\n");
    }

    private void Raw(params byte[] bytes) => _stream.Write(bytes, 0, bytes.Length);

    private void WriteText(string text)
    {
        var bytes = _encoding.GetBytes(text);
        _stream.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Splits on spaces and packs words greedily into lines of at most width characters. A longer
    /// word flushes the current line and is cut into width-sized chunks, so at width 5 "ab cdefghij
    /// k" gives "ab", "cdefg", "hij", "k". Blank input yields one empty string, so callers still
    /// print a row.
    /// </summary>
    private static IEnumerable<string> Wrap(string text, int width)
    {
        text = Sanitize(text);
        if (string.IsNullOrWhiteSpace(text))
            return new[] { "" };

        var result = new List<string>();
        var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var current = "";
        foreach (var word in words)
        {
            if (word.Length > width)
            {
                if (current.Length > 0)
                {
                    result.Add(current);
                    current = "";
                }
                for (var i = 0; i < word.Length; i += width)
                    result.Add(word.Substring(i, Math.Min(width, word.Length - i)));
                continue;
            }

            if (current.Length == 0)
                current = word;
            else if (current.Length + 1 + word.Length <= width)
                current += " " + word;
            else
            {
                result.Add(current);
                current = word;
            }
        }
        if (current.Length > 0)
            result.Add(current);

        return result.Count == 0 ? new[] { "" } : result;
    }

    /// <summary>
    /// Always returns exactly width characters; longer text is cut to width - 1 and ends with a
    /// dot. For example, "Cappuccino grande" at width 13 becomes "Cappuccino g.", and at width 1
    /// only the first character is kept.
    /// </summary>
    private static string Fit(string text, int width, bool alignRight = false)
    {
        text = Sanitize(text ?? "");
        if (text.Length > width)
            text = width > 1 ? text.Substring(0, Math.Max(1, width - 1)) + "." : text.Substring(0, width);

        return alignRight ? text.PadLeft(width) : text.PadRight(width);
    }

    private static string Sanitize(string text)
    {
        return text
            .Replace("€", "E")
            .Replace("─", "-")
            .Replace("└", "*")
            .Replace("→", ">")
            .Replace("←", "<")
            .Replace("↩", "<")
            .Replace("🖨", " ")
            .Replace("🗑", " ")
            .Replace("💳", " ")
            .Replace("🧾", " ");
    }

    private static (Encoding Encoding, byte EscPosCodePage) ResolveEncoding(EscPosPrintOptions options)
    {
        // A null CodePage counts as Auto. Auto chooses CP1251 when Language starts with "mk" (for
        // example "mk-MK") and CP852 otherwise.
        var cp = options.CodePage ?? "Auto";
        if (cp.Equals("Auto", StringComparison.OrdinalIgnoreCase))
            cp = options.Language.StartsWith("mk", StringComparison.OrdinalIgnoreCase) ? "CP1251" : "CP852";

        // Names are compared case-insensitively, and any unrecognised name falls back to code page
        // 852 with printer table 18.
        return cp.ToUpperInvariant() switch
        {
            "CP1251" or "WINDOWS-1251" or "MAKEDONSKI" => (Encoding.GetEncoding(1251), 73),
            "CP866" or "CYRILLIC" => (Encoding.GetEncoding(866), 17),
            _ => (Encoding.GetEncoding(852), 18)
        };
    }
}
