// Stand-in for the system dialogs MAUI shows for DisplayAlert, DisplayPromptAsync and
// DisplayActionSheet: each open dialog waits until the host (or a test) answers it.
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls;

public sealed class Dialog
{
    public enum DialogKind { Alert, Confirm, Prompt, ActionSheet }

    private static readonly List<Dialog> OpenDialogs = new();
    private readonly TaskCompletionSource<object?> _answer = new();

    public DialogKind Kind { get; private init; }
    public string? Title { get; private init; }
    public string? Message { get; private init; }
    public string? Accept { get; private init; }
    public string? Cancel { get; private init; }
    public string? Destruction { get; private init; }
    public IReadOnlyList<string> Buttons { get; private init; } = Array.Empty<string>();
    public string? Placeholder { get; private init; }
    public string? InitialValue { get; private init; }

    /// <summary>Dialogs waiting for an answer, oldest first.</summary>
    public static IReadOnlyList<Dialog> Open { get { lock (OpenDialogs) return OpenDialogs.ToList(); } }

    internal static void Reset() { lock (OpenDialogs) OpenDialogs.Clear(); }

    /// <summary>Every dialog shown so far (title and message), for the host's log.</summary>
    public static event Action<Dialog>? Shown;

    internal static Task<object?> Show(DialogKind kind, string title, string? message, string? accept, string? cancel, string? destruction,
        string[] buttons, string? placeholder = null, string? initialValue = null)
    {
        var d = new Dialog
        {
            Kind = kind, Title = title, Message = message, Accept = accept, Cancel = cancel, Destruction = destruction,
            Buttons = buttons, Placeholder = placeholder, InitialValue = initialValue
        };
        lock (OpenDialogs) OpenDialogs.Add(d);
        UiLoop.Current.WaitingOnUser++;
        Shown?.Invoke(d);
        return d._answer.Task;
    }

    /// <summary>
    /// Answers the dialog as the user would: an alert closes with any answer; a confirmation is true when the
    /// answer matches its accept button (any other answer is its cancel); an action sheet returns the button the answer names; a prompt returns
    /// exactly the typed text (also an empty one), or null when the answer equals its cancel button.
    /// </summary>
    public void Answer(string text)
    {
        object? result = Kind switch
        {
            DialogKind.Alert => null,
            DialogKind.Confirm => Matches(Accept, text),
            DialogKind.Prompt => string.Equals(Cancel, text, StringComparison.OrdinalIgnoreCase) ? null : text,
            _ => Buttons.Append(Destruction).Append(Cancel).FirstOrDefault(b => b != null && b.Equals(text, StringComparison.OrdinalIgnoreCase))
                 ?? Buttons.Append(Destruction).Append(Cancel).FirstOrDefault(b => Matches(b, text))
                 ?? throw new ArgumentException($"The action sheet has no button '{text}'.")
        };
        lock (OpenDialogs) if (!OpenDialogs.Remove(this)) return;
        UiLoop.Current.WaitingOnUser--;
        _answer.SetResult(result);
    }

    private static bool Matches(string? button, string text) =>
        !string.IsNullOrEmpty(button) && button.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase);

    public override string ToString()
    {
        var parts = new List<string> { $"[{Kind}] {Title}" };
        if (!string.IsNullOrEmpty(Message)) parts.Add(Message);
        if (Kind == DialogKind.Prompt && !string.IsNullOrEmpty(InitialValue)) parts.Add($"({InitialValue})");
        var buttons = Buttons.Append(Destruction).Append(Accept).Append(Cancel).Where(b => !string.IsNullOrEmpty(b));
        parts.Add("buttons: " + string.Join(" | ", buttons));
        return string.Join(" — ", parts);
    }
}
