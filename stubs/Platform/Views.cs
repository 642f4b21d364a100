// Stand-in for Microsoft.Maui.Controls' views (Label, Button, Entry, Editor, Picker, date/time pickers,
// CheckBox, Switch, Image, CollectionView, ListView, templates): values held, user-visible events fire
// when the host changes them.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
    /// <summary>Keyboard kinds (in Microsoft.Maui, as in MAUI Core).</summary>
    public class Keyboard
    {
        private readonly string _name;
        private Keyboard(string name) { _name = name; }
        public static Keyboard Default { get; } = new(nameof(Default));
        public static Keyboard Text { get; } = new(nameof(Text));
        public static Keyboard Numeric { get; } = new(nameof(Numeric));
        public static Keyboard Email { get; } = new(nameof(Email));
        public static Keyboard Telephone { get; } = new(nameof(Telephone));
        public static Keyboard Plain { get; } = new(nameof(Plain));
        public static Keyboard Url { get; } = new(nameof(Url));
        public static Keyboard Chat { get; } = new(nameof(Chat));
        public override string ToString() => _name;
    }
}

namespace Microsoft.Maui.Controls
{
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label), null);
        /// <summary>
        /// Only Text is a bindable property in this Label. TextColor, FontSize and the other
        /// members below are plain properties, so a binding cannot target them. In MAUI each of
        /// them is backed by a BindableProperty.
        /// </summary>
        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FormattedString? FormattedText { get; set; }
        public Color? TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public FontAttributes FontAttributes { get; set; }
        public string? FontFamily { get; set; }
        public LineBreakMode LineBreakMode { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public int MaxLines { get; set; } = -1;
        public Thickness Padding { get; set; }
        public TextTransform TextTransform { get; set; }
        public double LineHeight { get; set; } = -1;
    }

    public class FormattedString
    {
        public IList<Span> Spans { get; } = new List<Span>();
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    public class Span
    {
        public string? Text { get; set; }
        public Color? TextColor { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public double FontSize { get; set; }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button), null);
        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color? TextColor { get; set; }
        public Color? BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public int CornerRadius { get; set; } = -1;
        public double FontSize { get; set; } = 14;
        public FontAttributes FontAttributes { get; set; }
        public Thickness Padding { get; set; }
        public LineBreakMode LineBreakMode { get; set; }
        public ImageSource? ImageSource { get; set; }
        /// <summary>
        /// Command is a plain property in this stub, so it cannot be bound. MAUI's Button backs it
        /// with CommandProperty.
        /// </summary>
        public ICommand? Command { get; set; }
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button), null);
        public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event EventHandler? Clicked;
        public event EventHandler? Pressed;
        public event EventHandler? Released;

        /// <summary>What a tap on the button does.</summary>
        public void SendClicked()
        {
            if (!IsEnabled) return;
            Pressed?.Invoke(this, EventArgs.Empty);
            // Here a command whose CanExecute is false is only skipped, and Clicked still fires.
            // In MAUI such a command disables the button, so the tap does nothing.
            if (Command?.CanExecute(CommandParameter) ?? false) Command.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
            Released?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ImageButton : Button
    {
        public ImageSource? Source { get; set; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string? oldTextValue, string? newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string? OldTextValue { get; }
        public string? NewTextValue { get; }
    }

    public abstract class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null,
            propertyChanged: (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string?)o, (string?)n)));
        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string? Placeholder { get; set; }
        public Color? PlaceholderColor { get; set; }
        public Color? TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public FontAttributes FontAttributes { get; set; }
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public bool IsReadOnly { get; set; }
        public int MaxLength { get; set; } = int.MaxValue;
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public event EventHandler<TextChangedEventArgs>? TextChanged;
    }

    public enum ClearButtonVisibility { Never, WhileEditing }
    public enum ReturnType { Default, Done, Go, Next, Search, Send }

    public class Entry : InputView
    {
        public bool IsPassword { get; set; }
        public ClearButtonVisibility ClearButtonVisibility { get; set; }
        public ReturnType ReturnType { get; set; }
        public ICommand? ReturnCommand { get; set; }
        public object? ReturnCommandParameter { get; set; }
        public event EventHandler? Completed;

        /// <summary>What pressing Enter in the entry does.</summary>
        public void SendCompleted()
        {
            if (ReturnCommand?.CanExecute(ReturnCommandParameter) ?? false) ReturnCommand.Execute(ReturnCommandParameter);
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Editor : InputView
    {
        public bool AutoSize { get; set; }
        /// <summary>
        /// Nothing in this stub raises Completed. In MAUI the editor raises it when the user
        /// finishes editing.
        /// </summary>
        public event EventHandler? Completed;
    }

    public class SearchBar : InputView
    {
        /// <summary>
        /// Nothing here raises SearchButtonPressed. MAUI raises it when the search key is pressed.
        /// </summary>
        public event EventHandler? SearchButtonPressed;
    }

    public class Picker : View
    {
        private int _selectedIndex = -1;
        private IList? _itemsSource;
        public string? Title { get; set; }
        public Color? TitleColor { get; set; }
        public Color? TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public FontAttributes FontAttributes { get; set; }
        public IList<string> Items { get; } = new List<string>();
        public BindingBase? ItemDisplayBinding { get; set; }
        public event EventHandler? SelectedIndexChanged;

        public IList? ItemsSource
        {
            get => _itemsSource;
            set { _itemsSource = value; if (_selectedIndex >= Count) SelectedIndex = -1; OnPropertyChanged(); }
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                value = Math.Clamp(value, -1, Count - 1);
                if (_selectedIndex == value) return;
                _selectedIndex = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SelectedItem));
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public object? SelectedItem
        {
            get => _selectedIndex < 0 ? null : _itemsSource != null ? _itemsSource[_selectedIndex] : Items[_selectedIndex];
            set => SelectedIndex = value == null ? -1 : _itemsSource != null ? _itemsSource.IndexOf(value) : Items.IndexOf(value as string ?? "");
        }

        private int Count => _itemsSource?.Count ?? Items.Count;

        /// <summary>The texts the picker shows for its items.</summary>
        public IList<string> DisplayItems()
        {
            if (_itemsSource == null) return Items.ToList();
            var path = (ItemDisplayBinding as Binding)?.Path;
            return _itemsSource.Cast<object?>().Select(i =>
                path != null && Binding.TryEvaluate(i, path, out var v) ? v?.ToString() ?? "" : i?.ToString() ?? "").ToList();
        }
    }

    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate) { OldDate = oldDate; NewDate = newDate; }
        public DateTime OldDate { get; }
        public DateTime NewDate { get; }
    }

    public class DatePicker : View
    {
        private DateTime _date = DateTime.Today;
        public DateTime Date
        {
            get => _date;
            // Date is not clamped to MinimumDate and MaximumDate here. MAUI coerces the date into
            // that range.
            set { if (_date == value) return; var old = _date; _date = value; OnPropertyChanged(); DateSelected?.Invoke(this, new DateChangedEventArgs(old, value)); }
        }
        public DateTime MinimumDate { get; set; } = new(1900, 1, 1);
        public DateTime MaximumDate { get; set; } = new(2100, 12, 31);
        public string? Format { get; set; } = "d";
        public Color? TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public event EventHandler<DateChangedEventArgs>? DateSelected;
    }

    public class TimePicker : View
    {
        public TimeSpan Time { get; set; }
        public string? Format { get; set; } = "t";
        public Color? TextColor { get; set; }
        public double FontSize { get; set; } = 14;
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class CheckBox : View
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set { if (_isChecked == value) return; _isChecked = value; OnPropertyChanged(); CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value)); }
        }
        public Color? Color { get; set; }
        public event EventHandler<CheckedChangedEventArgs>? CheckedChanged;
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class Switch : View
    {
        private bool _isToggled;
        public bool IsToggled
        {
            get => _isToggled;
            set { if (_isToggled == value) return; _isToggled = value; OnPropertyChanged(); Toggled?.Invoke(this, new ToggledEventArgs(value)); }
        }
        public Color? OnColor { get; set; }
        public event EventHandler<ToggledEventArgs>? Toggled;
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
        public Color? Color { get; set; }
    }

    public class BoxView : View
    {
        public Color? Color { get; set; }
        public CornerRadius CornerRadius { get; set; }
    }

    public abstract class ImageSource
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };
        public static implicit operator ImageSource(string file) => FromFile(file);
    }

    public class FileImageSource : ImageSource
    {
        public string? File { get; set; }
        public override string ToString() => File ?? "";
    }

    public class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>>? Stream { get; set; }
    }

    public class Image : View
    {
        public ImageSource? Source { get; set; }
        public Aspect Aspect { get; set; }
    }

    /// <summary>Makes the view for one item of a list.</summary>
    public class DataTemplate
    {
        private readonly Func<object?>? _create;
        public DataTemplate() { }
        public DataTemplate(Func<object?> loadTemplate) { _create = loadTemplate; }
        public DataTemplate(Type type) { _create = () => Activator.CreateInstance(type); }

        /// <summary>Set by the XAML loader: builds the template's content.</summary>
        public Func<object?>? LoadTemplate { get; set; }

        public object? CreateContent() => (_create ?? LoadTemplate)?.Invoke();

        internal object? CreateContent(object? item)
        {
            var template = this is DataTemplateSelector sel ? sel.SelectTemplate(item, null) : this;
            var content = template.CreateContent();
            return content is ViewCell cell ? cell.View : content;
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object? item, BindableObject? container) => OnSelectTemplate(item, container);
        protected abstract DataTemplate OnSelectTemplate(object? item, BindableObject? container);
    }

    public abstract class Cell : Element { }

    public class ViewCell : Cell
    {
        public View? View { get; set; }
    }

    public enum SelectionMode { None, Single, Multiple }
    public enum SeparatorVisibility { Default, None }
    public enum ListViewSelectionMode { None, Single }

    /// <summary>A list of views, one per item; the host shows and taps these rows.</summary>
    public abstract class ItemsView : View
    {
        private IEnumerable? _itemsSource;
        private DataTemplate? _itemTemplate;
        private readonly List<View> _rows = new();

        public IEnumerable? ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (_itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= OnCollectionChanged;
                _itemsSource = value;
                if (value is INotifyCollectionChanged now) now.CollectionChanged += OnCollectionChanged;
                Realize();
                OnPropertyChanged();
            }
        }

        public DataTemplate? ItemTemplate { get => _itemTemplate; set { _itemTemplate = value; Realize(); } }
        public object? Header { get; set; }
        public object? Footer { get; set; }
        public object? EmptyView { get; set; }

        /// <summary>The realized item views, in item order.</summary>
        public IReadOnlyList<View> Rows => _rows;

        private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => Realize();

        private void Realize()
        {
            // Here every change to the items, even a single add, rebuilds every row view, so rows
            // do not keep their identity. MAUI's items views update only the affected items.
            _rows.Clear();
            if (_itemsSource == null) return;
            foreach (var item in _itemsSource)
            {
                var view = _itemTemplate?.CreateContent(item) as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                Adopt(view);
                _rows.Add(view);
            }
        }

        internal override IEnumerable<Element> LogicalChildren => Header is Element h ? _rows.Prepend(h) : _rows;

        /// <summary>What tapping the row of an item does.</summary>
        public abstract void SendItemTapped(object? item);
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(IReadOnlyList<object> previous, IReadOnlyList<object> current) { PreviousSelection = previous; CurrentSelection = current; }
        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public class CollectionView : ItemsView
    {
        private object? _selectedItem;
        public SelectionMode SelectionMode { get; set; }
        public ICommand? SelectionChangedCommand { get; set; }
        public object? SelectionChangedCommandParameter { get; set; }
        public object? ItemsLayout { get; set; }
        public event EventHandler<SelectionChangedEventArgs>? SelectionChanged;

        public object? SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value)) return;
                var previous = _selectedItem == null ? Array.Empty<object>() : new[] { _selectedItem };
                _selectedItem = value;
                OnPropertyChanged();
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(previous, value == null ? Array.Empty<object>() : new[] { value }));
                if (SelectionChangedCommand?.CanExecute(SelectionChangedCommandParameter) ?? false) SelectionChangedCommand.Execute(SelectionChangedCommandParameter);
            }
        }

        public override void SendItemTapped(object? item)
        {
            // In Multiple mode a tap here only replaces SelectedItem. MAUI's CollectionView
            // records multiple selection in SelectedItems instead.
            if (SelectionMode != SelectionMode.None) SelectedItem = item;
        }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object? selectedItem, int index) { SelectedItem = selectedItem; SelectedItemIndex = index; }
        public object? SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object? group, object? item, int index) { Group = group; Item = item; ItemIndex = index; }
        public object? Group { get; }
        public object? Item { get; }
        public int ItemIndex { get; }
    }

    public class ListView : ItemsView
    {
        private object? _selectedItem;
        public bool HasUnevenRows { get; set; }
        public int RowHeight { get; set; } = -1;
        public SeparatorVisibility SeparatorVisibility { get; set; }
        public Color? SeparatorColor { get; set; }
        public ListViewSelectionMode SelectionMode { get; set; } = ListViewSelectionMode.Single;
        public event EventHandler<SelectedItemChangedEventArgs>? ItemSelected;
        public event EventHandler<ItemTappedEventArgs>? ItemTapped;

        public object? SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (Equals(_selectedItem, value)) return;
                _selectedItem = value;
                OnPropertyChanged();
                ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value, IndexOf(value)));
            }
        }

        private int IndexOf(object? item) => ItemsSource?.Cast<object?>().ToList().IndexOf(item) ?? -1;

        public override void SendItemTapped(object? item)
        {
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            // Group is always null in this stub. MAUI passes the tapped item's group when the list
            // is grouped.
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, IndexOf(item)));
        }
    }
}
