namespace LorlaNex.Services;

using LorlaNex.Services;

/// <summary>
/// ESC/POS tiskalni parametri iz lokalnih nastavitev (širina papirja 58/80mm, kodna tabela, jezik).
/// </summary>
public sealed class EscPosPrintOptions
{
    /// <summary>
    /// Širina papirja: 58mm ali 80mm.
    /// </summary>
    public EscPosPaperWidth PaperWidth { get; init; } = EscPosPaperWidth.Mm58;

    /// <summary>
    /// Columns: število znakov v eni vrstici (58mm=32 znakov, 80mm=48 znakov).
    /// </summary>
    public int Columns => PaperWidth == EscPosPaperWidth.Mm80 ? 48 : 32;

    /// <summary>
    /// PrintCodePage: kodna tabela za tiskanje.
    /// </summary>
    public string CodePage { get; init; } = "Auto";

    /// <summary>
    /// Language: jezik izpisa (privzeto sl).
    /// </summary>
    public string Language { get; init; } = "sl";

    /// <summary>
    /// ForReceiptAsync: ustvari EscPosPrintOptions za račune (širina iz RacunPaperWidth).
    /// </summary>
    public static async Task<EscPosPrintOptions> ForReceiptAsync(ILocalDbService localDb)
    {
        var paperWidthString = await localDb.GetNastavitevAsync("RacunPaperWidth", "58mm");
        var codePage = await localDb.GetNastavitevAsync("PrintCodePage", "Auto");
        var jezik = await localDb.GetNastavitevAsync("Jezik", "sl");
        // Language falls back to Jezik, which falls back to sl. With only Jezik set to en, the
        // result is en.
        var language = await localDb.GetNastavitevAsync("Language", jezik);

        return new EscPosPrintOptions
        {
            PaperWidth = paperWidthString.Contains("80", StringComparison.OrdinalIgnoreCase)
                ? EscPosPaperWidth.Mm80
                : EscPosPaperWidth.Mm58,
            CodePage = codePage,
            Language = language
        };
    }

    /// <summary>
    /// ForOrderAsync: ustvari EscPosPrintOptions za naročila.
    /// Uporablja NarociloPaperWidth, če je nastavljen, sicer RacunPaperWidth.
    /// </summary>
    public static async Task<EscPosPrintOptions> ForOrderAsync(ILocalDbService localDb)
    {
        // Read first because it is the default for NarociloPaperWidth. With only RacunPaperWidth
        // set to 80mm, orders also print at 80mm.
        var paperWidthString = await localDb.GetNastavitevAsync("RacunPaperWidth", "58mm");
        var narociloWidth = await localDb.GetNastavitevAsync("NarociloPaperWidth", paperWidthString);
        var codePage = await localDb.GetNastavitevAsync("PrintCodePage", "Auto");
        var jezik = await localDb.GetNastavitevAsync("Jezik", "sl");
        var language = await localDb.GetNastavitevAsync("Language", jezik);

        return new EscPosPrintOptions
        {
            PaperWidth = narociloWidth.Contains("80", StringComparison.OrdinalIgnoreCase)
                ? EscPosPaperWidth.Mm80
                : EscPosPaperWidth.Mm58,
            CodePage = codePage,
            Language = language
        };
    }
}
