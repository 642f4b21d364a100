// Stand-in for the phone's screen and fingers: prints what the visible page shows as text and does
// what a user's tap, typing, picking, answering a dialog or pressing back does. The host program and
// the tests drive the app through it; every action runs on the UI loop until the app is idle again.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.StandIn;

public sealed class Screen
{
    private readonly Window _window;
    public Screen(Window window) { _window = window; }

    public Page? Page => _window.VisiblePage;
    public static UiLoop Loop => UiLoop.Current;

    /// <summary>Lets the app finish what it is doing (handlers, appearing, posted work).</summary>
    public Screen Idle(TimeSpan? timeout = null) { Loop.RunUntilIdle(timeout); return this; }

    /// <summary>Runs the UI loop for a while (timers, background work coming back).</summary>
    public Screen Wait(int milliseconds) { Loop.Pump(TimeSpan.FromMilliseconds(milliseconds)); return Idle(); }

    public IReadOnlyList<Dialog> Dialogs => Dialog.Open;

    public string Show()
    {
        var sb = new StringBuilder();
        var page = Page;
        sb.AppendLine($"== {page?.Title} ({page?.GetType().Name}) ==");
        if (page != null) Render(page, sb, 0);
        foreach (var d in Dialog.Open) sb.AppendLine(">> " + d);
        return sb.ToString();
    }

    /// <summary>Taps what TEXT names; "ROW > TEXT" taps it inside the list row whose text contains ROW.</summary>
    public Screen Tap(string text)
    {
        var inRow = text.Split(" > ", 2);
        var target = Find(inRow[^1], e => e is Button || e is CheckBox || Tappable(e) != null || RowOf(e) != null, inRow.Length > 1 ? Row(inRow[0]) : null);
        Run(() =>
        {
            switch (target)
            {
                case Button b: b.SendClicked(); break;
                case CheckBox c: c.IsChecked = !c.IsChecked; break;
                default:
                    if (Tappable(target) is { } tap) tap.SendTapped((View)target);
                    else if (RowOf(target) is var (list, item)) list.SendItemTapped(item);
                    break;
            }
        });
        return this;
    }

    public Screen Type(string field, string text)
    {
        var entry = (InputView)Find(field, e => e is InputView);
        Run(() => entry.Text = text);
        return this;
    }

    /// <summary>Presses Enter in an entry.</summary>
    public Screen Enter(string field)
    {
        var entry = (Entry)Find(field, e => e is Entry);
        Run(entry.SendCompleted);
        return this;
    }

    public Screen Pick(string field, string item)
    {
        var target = Find(field, e => e is Picker or DatePicker or TimePicker);
        Run(() =>
        {
            switch (target)
            {
                case Picker p:
                    var items = p.DisplayItems();
                    var index = items.IndexOf(items.FirstOrDefault(i => i.Equals(item, StringComparison.OrdinalIgnoreCase))
                        ?? items.FirstOrDefault(i => i.Contains(item, StringComparison.OrdinalIgnoreCase))
                        ?? throw new InvalidOperationException($"'{field}' has no item '{item}' ({string.Join(" | ", items)})"));
                    p.SelectedIndex = index;
                    break;
                case DatePicker d: d.Date = DateTime.Parse(item, CultureInfo.GetCultureInfo("sl-SI")); break;
                case TimePicker t: t.Time = TimeSpan.Parse(item, CultureInfo.InvariantCulture); break;
            }
        });
        return this;
    }

    public Screen Answer(string text)
    {
        var dialog = Dialog.Open.FirstOrDefault() ?? throw new InvalidOperationException("No dialog is open.");
        Run(() => dialog.Answer(text));
        return this;
    }

    public Screen Back()
    {
        Run(() =>
        {
            var page = Page;
            if (page == null || page.SendBackButtonPressed()) return;
            if (_window.Modals.Count > 0) _window.PopModal();
            else if (page.Parent is NavigationPage nav) nav.Pop();
        });
        return this;
    }

    private void Run(Action action)
    {
        Loop.Dispatch(action);
        Idle();
    }

    // ---- finding what the user means ----

    private Element Find(string text, Func<Element, bool> kind, Element? within = null)
    {
        var names = FieldNames();
        var candidates = Visible(within ?? Page).Where(kind).ToList();
        Element? Match(Func<string, bool> test) => candidates.FirstOrDefault(e => Texts(e, names).Any(test));
        return Match(t => t.Equals(text, StringComparison.OrdinalIgnoreCase))
            ?? Match(t => t.Contains(text, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"Nothing on '{Page?.Title}' matches '{text}'.\n{Show()}");
    }

    private Element Row(string text) =>
        Visible(Page).FirstOrDefault(e => RowOf(e) != null && RowText(e).Contains(text, StringComparison.OrdinalIgnoreCase))
        ?? throw new InvalidOperationException($"No list row on '{Page?.Title}' contains '{text}'.\n{Show()}");

    private Dictionary<Element, string> FieldNames()
    {
        var map = new Dictionary<Element, string>();
        for (var t = Page?.GetType(); t != null && t != typeof(Page); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (f.GetValue(Page) is Element e) map.TryAdd(e, f.Name);
        return map;
    }

    private static IEnumerable<string> Texts(Element e, Dictionary<Element, string> names)
    {
        if (names.TryGetValue(e, out var n)) yield return n;
        if (e.StyleId != null) yield return e.StyleId;
        var own = e switch
        {
            Button b => b.Text,
            Label l => LabelText(l),
            InputView i => i.Placeholder,
            Picker p => p.Title,
            _ => null
        };
        if (!string.IsNullOrWhiteSpace(own)) yield return own!;
        if (e is View v && (RowOf(v) is { } || Tappable(v) != null) && e is not Button and not Label) yield return RowText(v);
    }

    private static TapGestureRecognizer? Tappable(Element? e) => (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

    private static (ItemsView List, object? Item)? RowOf(Element? e) =>
        e?.Parent is ItemsView list && e is View v && list.Rows.Contains(v) ? (list, v.BindingContext) : null;

    private static string LabelText(Label l) => l.Text ?? l.FormattedText?.ToString() ?? "";

    private static string RowText(Element row) =>
        string.Join("  ", Visible(row).Select(e => e switch { Label l => LabelText(l), Button b => $"[{b.Text}]", _ => "" }).Where(t => t.Length > 0));

    private static IEnumerable<Element> Visible(Element? e)
    {
        if (e == null || e is VisualElement { IsVisible: false }) yield break;
        yield return e;
        foreach (var child in Children(e))
            foreach (var d in Visible(child)) yield return d;
    }

    private static IEnumerable<Element> Children(Element e) => e switch
    {
        Controls.Page => e.LogicalChildren,
        Layout l => l.Children.OfType<Element>(),
        ItemsView i => i.Header is Element h ? i.Rows.Prepend(h) : i.Rows,
        _ => e.LogicalChildren
    };

    // ---- showing the screen as text ----

    private static void Render(Element e, StringBuilder sb, int depth)
    {
        if (e is VisualElement { IsVisible: false }) return;
        var pad = new string(' ', Math.Min(depth, 12));
        var line = e switch
        {
            Button b => $"[{b.Text}]",
            Label l when Tappable(l) != null => $"<{LabelText(l)}>",
            Label l => LabelText(l),
            Entry en => $"{en.Placeholder ?? en.StyleId}: \"{(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}\"",
            InputView iv => $"{iv.Placeholder ?? iv.StyleId}: \"{iv.Text}\"",
            Picker p => $"{p.Title ?? p.StyleId} ▾ {(p.SelectedIndex >= 0 ? p.DisplayItems()[p.SelectedIndex] : "—")}  ({string.Join(" | ", p.DisplayItems())})",
            DatePicker d => $"{d.StyleId} 📅 {d.Date:dd.MM.yyyy}",
            TimePicker t => $"{t.StyleId} 🕒 {t.Time:hh\\:mm}",
            CheckBox c => $"[{(c.IsChecked ? "x" : " ")}] {c.StyleId}",
            Switch s => $"({(s.IsToggled ? "on" : "off")}) {s.StyleId}",
            _ => null
        };
        if (!string.IsNullOrWhiteSpace(line)) sb.AppendLine(pad + line.Trim());
        if (e is ItemsView list)
        {
            if (list.Header is Element h) Render(h, sb, depth + 1);
            var selected = (list as CollectionView)?.SelectedItem ?? (list as ListView)?.SelectedItem;
            foreach (var row in list.Rows)
                sb.AppendLine(pad + (selected != null && Equals(row.BindingContext, selected) ? " ▸ " : " • ") + RowText(row));
            return;
        }
        foreach (var child in Children(e)) Render(child, sb, depth + 1);
    }
}
