/*
 * Base page for the POS screens: it hides the navigation bar, restyles its controls, and
 * re-applies theme and translation whenever the language or theme changes while the page is
 * visible. OnAppearing subscribes to the two static service events and OnDisappearing
 * unsubscribes, so only pages on screen react. The alert, prompt and action-sheet wrappers
 * translate every non-blank string through ThemeService.TranslateLiteral before calling the
 * ContentPage versions. ReturnToTableSelectionAsync rewinds the navigation stack to the latest
 * IzberiMizoPage, or pushes a new one from the service container if none exists.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Shapes;
using LorlaNex.Services;

namespace BrileNix.Pages;

public abstract class PosContentPage : ContentPage
{
    protected PosContentPage()
    {
        NavigationPage.SetHasNavigationBar(this, false);
        BackgroundColor = Color.FromArgb("#ECFEFF");
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Removing the handlers before adding them keeps exactly one subscription each, even if
        // OnAppearing runs twice without OnDisappearing in between.
        LocalizationService.OnLanguageChanged -= ApplyThemeAndLocalization;
        ThemeService.OnThemeChanged -= ApplyThemeAndLocalization;
        LocalizationService.OnLanguageChanged += ApplyThemeAndLocalization;
        ThemeService.OnThemeChanged += ApplyThemeAndLocalization;
        NavigationPage.SetHasNavigationBar(this, false);
        ApplyThemeAndLocalization();
        // Runs on every appearance, so the styling must be repeatable; AddIcon's first-character
        // check stops icons from stacking.
        ApplyVibrantUi(Content);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        LocalizationService.OnLanguageChanged -= ApplyThemeAndLocalization;
        ThemeService.OnThemeChanged -= ApplyThemeAndLocalization;
    }

    protected void ApplyThemeAndLocalization()
    {
        // Queued on the UI thread, so the page is updated there even if the event is raised
        // elsewhere, and the update runs after the current call returns.
        MainThread.BeginInvokeOnMainThread(() => ThemeService.ApplyToPage(this, true));
    }

    protected async Task ReturnToTableSelectionAsync()
    {
        List<Page> stack = Navigation.NavigationStack.ToList();
        // LastOrDefault picks the table page nearest the top when the stack holds several.
        Page? tablePage = stack.LastOrDefault(page => page is IzberiMizoPage);

        if (tablePage is not null)
        {
            int tableIndex = stack.IndexOf(tablePage);

            // Removes every page above the table page except this one. For example, [Root, Table,
            // Terminal, this] becomes [Root, Table, this], and the pop below then leaves Table on
            // top.
            foreach (Page page in stack.Skip(tableIndex + 1).Where(page => !ReferenceEquals(page, this)).ToList())
            {
                Navigation.RemovePage(page);
            }

            // Pops only when this page is on top of the stack.
            if (ReferenceEquals(Navigation.NavigationStack.LastOrDefault(), this))
            {
                await Navigation.PopAsync(false);
            }
            return;
        }

        // The null-forgiving accesses require this page to be attached to a handler. The new table
        // page comes from the dependency injection container.
        IzberiMizoPage recoveryTablePage = Handler!.MauiContext!.Services.GetRequiredService<IzberiMizoPage>();
        await Navigation.PushAsync(recoveryTablePage, false);

        // After the push, PosTerminalPage and PlaciloPage instances below the new table page are
        // removed, including this page if it is one of those types. The ToList snapshot allows
        // removal during the loop.
        foreach (Page page in Navigation.NavigationStack
            .Where(page => page is PosTerminalPage or PlaciloPage)
            .ToList())
        {
            if (!ReferenceEquals(page, recoveryTablePage) && Navigation.NavigationStack.Contains(page))
            {
                Navigation.RemovePage(page);
            }
        }
    }

    protected void SetStatus(Label label, string text, bool error = false)
    {
        label.Text = ThemeService.TranslateLiteral(text);
        // Errors show in OrangeRed and normal status text in a fixed light gray.
        label.TextColor = error ? Colors.OrangeRed : Color.FromArgb("#CBD5E1");
    }

    protected Task DisplayAlert(string title, string message, string cancel) => base.DisplayAlert(T(title), T(message), T(cancel));

    protected Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => base.DisplayAlert(T(title), T(message), T(accept), T(cancel));

    protected Task<string?> DisplayPromptAsync(
        string title,
        string message,
        string accept = "OK",
        string cancel = "Cancel",
        string? placeholder = null,
        int maxLength = -1,
        Keyboard? keyboard = null,
        string initialValue = "") => base.DisplayPromptAsync(
            T(title),
            T(message),
            T(accept),
            T(cancel),
            T(placeholder),
            maxLength,
            keyboard,
            initialValue);

    /// <summary>
    /// Each button label is translated in order, so the returned string is the translated text of
    /// the chosen button.
    /// </summary>
    protected Task<string> DisplayActionSheet(string title, string? cancel, string? destruction, params string[] buttons) => base.DisplayActionSheet(
        T(title),
        T(cancel),
        T(destruction),
        buttons.Select(T).ToArray());

    /// <summary>
    /// Null, empty and whitespace values are returned unchanged, so a null placeholder, cancel or
    /// destruction argument stays null.
    /// </summary>
    private static string? T(string? value) => string.IsNullOrWhiteSpace(value) ? value : ThemeService.TranslateLiteral(value);

    protected static Button SmallButton(string text) => new()
    {
        Text = text,
        BackgroundColor = Color.FromArgb("#0EA5E9"),
        TextColor = Colors.White,
        CornerRadius = 10,
        Padding = 0
    };

    private static void ApplyVibrantUi(IView? view)
    {
        if (view is null)
        {
            return;
        }

        if (view is Button button)
        {
            // Math.Max only raises the corner radius and minimum height, keeping larger explicit
            // values. Padding is overwritten unconditionally.
            button.CornerRadius = Math.Max(button.CornerRadius, 12);
            button.FontAttributes |= FontAttributes.Bold;
            button.MinimumHeightRequest = Math.Max(button.MinimumHeightRequest, 46);
            button.Padding = new Thickness(12, 8);
            button.Text = AddIcon(button.Text);
        }

        if (view is Entry entry)
        {
            entry.MinimumHeightRequest = Math.Max(entry.MinimumHeightRequest, 46);
            entry.PlaceholderColor = Color.FromArgb("#64748B");
        }

        if (view is Picker picker)
        {
            picker.MinimumHeightRequest = Math.Max(picker.MinimumHeightRequest, 46);
        }

        // Recursion descends through layouts and the single-content wrappers ScrollView,
        // ContentView and Border. Any other view ends the descent.
        if (view is Layout layout)
        {
            foreach (IView child in layout.Children)
            {
                ApplyVibrantUi(child);
            }
        }
        else if (view is ScrollView scrollView)
        {
            ApplyVibrantUi(scrollView.Content);
        }
        else if (view is ContentView contentView)
        {
            ApplyVibrantUi(contentView.Content);
        }
        else if (view is Border border)
        {
            ApplyVibrantUi(border.Content);
        }
    }

    private static string AddIcon(string text)
    {
        // Text that starts with a character above 255, a symbol or punctuation is left as it is.
        // Every prefix added below starts with a character above 255, so restyling on each
        // appearance never adds a second icon.
        if (string.IsNullOrWhiteSpace(text) || text[0] > 255 || char.IsSymbol(text[0]) || char.IsPunctuation(text[0]))
        {
            return text;
        }

        // Matching is case-insensitive and the first match wins. For example, text containing both
        // "dodaj" and "miza" gets the "＋" prefix.
        string normalized = text.ToLowerInvariant();
        if (normalized.Contains("shrani")) return "💾 " + text;
        if (normalized.Contains("zapri") || normalized.Contains("nazaj")) return "✕ " + text;
        if (normalized.Contains("dodaj")) return "＋ " + text;
        if (normalized.Contains("briši") || normalized.Contains("pobri") || normalized.Contains("počisti")) return "🗑 " + text;
        if (normalized.Contains("osve") || normalized.Contains("nalo")) return "↻ " + text;
        if (normalized.Contains("pla")) return "💳 " + text;
        if (normalized.Contains("naro")) return "🧾 " + text;
        if (normalized.Contains("test")) return "🔌 " + text;
        if (normalized.Contains("sinhr")) return "⇄ " + text;
        if (normalized.Contains("miza")) return "▦ " + text;
        if (normalized.Contains("stranka")) return "👤 " + text;

        return text;
    }
}
