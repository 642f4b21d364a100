/*
 * Looks up UI texts by key in the Strings resource, always reading the invariant-culture entry,
 * then passes each found text through ThemeService.TranslateLiteral; a key with no resource text
 * comes back unchanged as the result.
 */
using System.Globalization;
using Solnevo.Resources;

namespace LorlaNex.Services;

/// <summary>
/// Prevodi besedil aplikacije: slovenska besedila iz Strings.resx, mk in sq prek ThemeService prevodov
/// </summary>
public static class LocalizationService
{
    public static string CurrentLanguage { get; private set; } = "sl";

    public static event Action? OnLanguageChanged;

    public static void SetLanguage(string? code)
    {
        // A null, empty or whitespace code falls back to "sl", and subscribers are notified on
        // every call, even when the language stays the same.
        CurrentLanguage = string.IsNullOrWhiteSpace(code) ? "sl" : code;
        OnLanguageChanged?.Invoke();
    }

    public static string GetString(string key)
    {
        var text = Strings.ResourceManager.GetString(key, CultureInfo.InvariantCulture);
        return string.IsNullOrEmpty(text) ? key : ThemeService.TranslateLiteral(text);
    }

    /// <summary>
    /// The format string is the translated text, so placeholders such as {0} must survive
    /// TranslateLiteral.
    /// </summary>
    public static string GetString(string key, params object[] args) =>
        string.Format(GetString(key), args);
}
