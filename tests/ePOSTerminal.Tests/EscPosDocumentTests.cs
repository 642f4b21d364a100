/*
 * Checks the raw bytes EscPosDocument builds. This covers the reset and code-page selection,
 * encoding with replacement of characters the code page lacks, the commands around centred lines,
 * the QR code sequence, column width by paper, line wrapping and the cut. It also checks how
 * receipt and order print options are read from saved settings.
 */
using System.Text;
using LorlaNex.Services;

namespace ePOSTerminal.Tests;

public class EscPosDocumentTests
{
    private static byte[] Bytes(params int[] b) => b.Select(x => (byte)x).ToArray();

    /// <summary>
    /// Slides a window over every start position; the needle must not be longer than the haystack.
    /// </summary>
    private static bool Contains(byte[] haystack, byte[] needle) =>
        Enumerable.Range(0, haystack.Length - needle.Length + 1).Any(i => haystack.AsSpan(i, needle.Length).SequenceEqual(needle));

    [Theory]
    [InlineData("sl", "Auto", 18)]
    [InlineData("mk", "Auto", 73)]
    [InlineData("sl", "CP1251", 73)]
    [InlineData("mk", "CP866", 17)]
    public void Begin_ResetsAndSelectsCodePageFromLanguage(string language, string codePage, int escPosTable)
    {
        var bytes = new EscPosDocument(new EscPosPrintOptions { Language = language, CodePage = codePage }).Begin().ToArray();

        // ESC @ resets, ESC t selects the table, ESC a 0 aligns left and ESC ! 0 restores normal
        // print. With Auto the table follows the language, while an explicit CodePage overrides
        // it, as the sl/CP1251 row shows.
        Assert.Equal(Bytes(0x1B, 0x40, 0x1B, 0x74, escPosTable, 0x1B, 0x61, 0x00, 0x1B, 0x21, 0x00), bytes);
    }

    [Fact]
    public void TextIsEncodedInTheCodePageAndSanitised()
    {
        var sl = new EscPosDocument(new EscPosPrintOptions()).Line("Čaj 2€ └─").ToArray();
        var mk = new EscPosDocument(new EscPosPrintOptions { Language = "mk" }).Line("Чај").ToArray();

        // The euro sign becomes "E" and the box-drawing pair becomes "*-" before encoding in code
        // page 852; Macedonian text goes through 1251 instead.
        Assert.Equal(Encoding.GetEncoding(852).GetBytes("Čaj 2E *-\n"), sl);
        Assert.Equal(Encoding.GetEncoding(1251).GetBytes("Чај\n"), mk);
    }

    [Fact]
    public void CenterLine_SetsAlignmentBoldAndSizeThenRestoresThem()
    {
        var bytes = new EscPosDocument(new EscPosPrintOptions()).CenterLine("X", bold: true, doubleSize: true).ToArray();

        // ESC a 1 centres, ESC E 1 turns bold on and ESC ! 0x30 doubles the size; after the text
        // and LF, the three are reset in reverse order.
        Assert.Equal(Bytes(0x1B, 0x61, 0x01, 0x1B, 0x45, 0x01, 0x1B, 0x21, 0x30, 'X', 0x0A, 0x1B, 0x21, 0x00, 0x1B, 0x45, 0x00, 0x1B, 0x61, 0x00), bytes);
    }

    [Fact]
    public void QrCode_StoresDataWithLengthAndPrintsIt_EmptyDataPrintsNothing()
    {
        var bytes = new EscPosDocument(new EscPosPrintOptions()).QrCode("ABC", size: 20).ToArray();

        Assert.True(Contains(bytes, Bytes(0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x43, 8)));           // size clamped to 8
        Assert.True(Contains(bytes, Bytes(0x1D, 0x28, 0x6B, 6, 0, 0x31, 0x50, 0x30, 'A', 'B', 'C'))); // 3 bytes + 3
        Assert.True(Contains(bytes, Bytes(0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x51, 0x30)));
        // Data that is only whitespace produces no bytes at all.
        Assert.Empty(new EscPosDocument(new EscPosPrintOptions()).QrCode(" ").ToArray());
    }

    [Fact]
    public void Columns_FollowPaperWidth_AndLongTextWraps()
    {
        var narrow = new EscPosDocument(new EscPosPrintOptions { PaperWidth = EscPosPaperWidth.Mm58 });
        var wide = new EscPosDocument(new EscPosPrintOptions { PaperWidth = EscPosPaperWidth.Mm80 });
        var text = narrow.LeftRight("Zelo dolg naziv artikla ki ne gre v eno vrstico", "12,00").Cut().ToArray();
        // The cut command ends in a zero byte that decodes as '\0', so it is trimmed before
        // splitting the text into lines.
        var lines = Encoding.GetEncoding(852).GetString(text).TrimEnd('\0').Split('\n');

        Assert.Equal(32, narrow.Columns);
        Assert.Equal(48, wide.Columns);
        // The first line fills all 32 columns with the price right-aligned, and the rest of the
        // long name wraps onto the next lines.
        Assert.Equal(32, lines[0].Length);
        Assert.EndsWith("12,00", lines[0]);
        Assert.Equal(Bytes(0x1D, 0x56, 0x00), text[^3..]);
    }

    [Theory]
    [InlineData(null, null, null, 32, 32, "sl")]          // privzeto 58mm, jezik sl
    [InlineData("80mm", null, null, 48, 48, "mk")]        // naročila kot račun, jezik iz "Jezik"
    [InlineData("80mm", "58mm", "sq", 48, 32, "sq")]      // NarociloPaperWidth za naročila, "Language" pred "Jezik"
    public async Task PrintOptions_ComeFromSettings(string? racun, string? narocilo, string? language, int racunCols, int narociloCols, string jezik)
    {
        using var data = new TempDataFolder();
        if (racun != null) await data.Db.SaveNastavitevAsync("RacunPaperWidth", racun);
        if (narocilo != null) await data.Db.SaveNastavitevAsync("NarociloPaperWidth", narocilo);
        if (language != null) await data.Db.SaveNastavitevAsync("Language", language);
        // Jezik "mk" and CP1251 are saved only in the rows that set a receipt width. In the third
        // row, the saved Language "sq" takes precedence over Jezik.
        if (racun != null) { await data.Db.SaveNastavitevAsync("Jezik", "mk"); await data.Db.SaveNastavitevAsync("PrintCodePage", "CP1251"); }

        var zaRacun = await EscPosPrintOptions.ForReceiptAsync(data.Db);
        var zaNarocilo = await EscPosPrintOptions.ForOrderAsync(data.Db);

        // Without NarociloPaperWidth the order width follows the receipt width, so the second row
        // gives 48 for both.
        Assert.Equal((racunCols, narociloCols), (zaRacun.Columns, zaNarocilo.Columns));
        Assert.Equal((jezik, jezik), (zaRacun.Language, zaNarocilo.Language));
        Assert.Equal(racun != null ? "CP1251" : "Auto", zaNarocilo.CodePage);
    }
}
