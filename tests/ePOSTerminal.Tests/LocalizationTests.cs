/*
 * Drives the static localization service, whose language and change event are shared by the whole
 * process, and the theme service's literal translation that depends on it. Dispose puts the
 * language back to "sl" so later tests start from it.
 */
using LorlaNex.Services;

namespace ePOSTerminal.Tests;

public class LocalizationTests : IDisposable
{
    public void Dispose() => LocalizationService.SetLanguage("sl");

    [Fact]
    public void SetLanguage_RaisesEventAndTextsFollowTheLanguage()
    {
        var raised = 0;
        Action handler = () => raised++;
        // The handler is removed in finally because a static event keeps it alive across tests.
        LocalizationService.OnLanguageChanged += handler;
        try
        {
            // The event fires on every SetLanguage call, even for the language already set, so
            // three calls count 3.
            LocalizationService.SetLanguage("sl");
            var sl = LocalizationService.GetString("Login.Button");
            LocalizationService.SetLanguage("mk");
            var mk = LocalizationService.GetString("Login.Button");
            LocalizationService.SetLanguage("sq");
            var sq = LocalizationService.GetString("Login.Button");

            Assert.Equal(3, raised);
            Assert.Equal("sq", LocalizationService.CurrentLanguage);
            Assert.Equal(new[] { "Prijava", "Најава", "Hyrje" }, new[] { sl, mk, sq });
        }
        finally { LocalizationService.OnLanguageChanged -= handler; }
    }

    [Fact]
    public void GetString_UnknownKeyReturnsItself_ArgumentsAreFormatted()
    {
        LocalizationService.SetLanguage("sl");

        // A key with no text comes back as the key itself; extra arguments fill the template's
        // placeholders.
        Assert.Equal("Ne.Obstaja", LocalizationService.GetString("Ne.Obstaja"));
        Assert.Equal("Offline: 3", LocalizationService.GetString("Menu.Footer.OfflineCount", 3));
    }

    [Theory]
    [InlineData("mk", "💾 Shrani", "💾 Зачувај")]
    [InlineData("sq", "Geslo", "Fjalëkalimi")]
    [InlineData("sq", "Besedilo brez prevoda", "Besedilo brez prevoda")]
    [InlineData("sl", "Geslo", "Geslo")]
    public void TranslateLiteral_UsesTheLanguagesTranslationAndKeepsTheIcon(string language, string text, string expected)
    {
        LocalizationService.SetLanguage(language);

        Assert.Equal(expected, ThemeService.TranslateLiteral(text));
    }
}
