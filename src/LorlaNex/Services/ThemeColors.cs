/*
 * Holds one named colour theme as hex colour strings for backgrounds, text and accent colours;
 * every property starts as an empty string rather than null.
 */
namespace LorlaNex.Services;

/// <summary>
/// Barvna tema aplikacije (hex barve)
/// </summary>
public class ThemeColors
{
    public string Name { get; set; } = "";
    public string BgMain { get; set; } = "";
    public string BgPanel { get; set; } = "";
    public string BgAccent { get; set; } = "";
    public string BgLight { get; set; } = "";
    public string TextColor { get; set; } = "";
    public string TextGray { get; set; } = "";
    public string Green { get; set; } = "";
    public string Red { get; set; } = "";
    public string Blue { get; set; } = "";
    public string Orange { get; set; } = "";
    public string Gold { get; set; } = "";
}
