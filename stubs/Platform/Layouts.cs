// Stand-in for Microsoft.Maui.Controls' layouts (Layout, stacks, Grid, FlexLayout, ScrollView,
// ContentView, Border, Frame, BindableLayout): they hold their children in order; nothing is measured.
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui
{
    public enum StackOrientation { Vertical, Horizontal }
}

namespace Microsoft.Maui.Layouts
{
    public enum FlexDirection { Row, RowReverse, Column, ColumnReverse }
    public enum FlexWrap { NoWrap, Wrap, Reverse }
    public enum FlexJustify { Start = 1, Center, End, SpaceBetween, SpaceAround, SpaceEvenly }
    public enum FlexAlignItems { Stretch, Center, Start, End }
    public enum FlexAlignContent { Stretch, Center, Start, End, SpaceBetween, SpaceAround, SpaceEvenly }
}

namespace Microsoft.Maui.Controls
{
    public enum LayoutAlignment { Start, Center, End, Fill }

    public readonly struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }
        public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new(LayoutAlignment.Fill, true);
        public static LayoutOptions Parse(string s) => (LayoutOptions)typeof(LayoutOptions).GetField(s.Trim())!.GetValue(null)!;
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public readonly struct GridLength
    {
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static readonly GridLength Auto = new(1, GridUnitType.Auto);
        public static readonly GridLength Star = new(1, GridUnitType.Star);
        public static implicit operator GridLength(double value) => new(value);
        public static GridLength Parse(string s)
        {
            s = s.Trim();
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return Auto;
            if (s.EndsWith('*')) return new(s.Length == 1 ? 1 : double.Parse(s[..^1], System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star);
            return new(double.Parse(s, System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    public class RowDefinition { public GridLength Height { get; set; } = GridLength.Star; public RowDefinition() { } public RowDefinition(GridLength height) { Height = height; } }
    public class ColumnDefinition { public GridLength Width { get; set; } = GridLength.Star; public ColumnDefinition() { } public ColumnDefinition(GridLength width) { Width = width; } }

    public class RowDefinitionCollection : List<RowDefinition>
    {
        public RowDefinitionCollection() { }
        public RowDefinitionCollection(IEnumerable<RowDefinition> items) : base(items) { }
    }

    public class ColumnDefinitionCollection : List<ColumnDefinition>
    {
        public ColumnDefinitionCollection() { }
        public ColumnDefinitionCollection(IEnumerable<ColumnDefinition> items) : base(items) { }
    }

    /// <summary>Child list that sets each child's parent as it is added.</summary>
    public sealed class ElementList : IList<IView>
    {
        private readonly List<IView> _items = new();
        private readonly Element _owner;
        internal ElementList(Element owner) { _owner = owner; }
        /// <summary>
        /// Replacing a child adopts the new one but leaves the old one's Parent set. MAUI detaches
        /// the replaced child.
        /// </summary>
        public IView this[int index] { get => _items[index]; set { _items[index] = value; _owner.Adopt(value); } }
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public void Add(IView item) { _items.Add(item); _owner.Adopt(item); }
        public void Clear() { foreach (var i in _items) if (i is Element e && e.Parent == _owner) e.Parent = null; _items.Clear(); }
        public bool Contains(IView item) => _items.Contains(item);
        public void CopyTo(IView[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public IEnumerator<IView> GetEnumerator() => _items.GetEnumerator();
        public int IndexOf(IView item) => _items.IndexOf(item);
        public void Insert(int index, IView item) { _items.Insert(index, item); _owner.Adopt(item); }
        /// <summary>
        /// Remove and RemoveAt keep the removed child's Parent, unlike Clear here and unlike MAUI,
        /// which clears the parent of any removed child.
        /// </summary>
        public bool Remove(IView item) => _items.Remove(item);
        public void RemoveAt(int index) => _items.RemoveAt(index);
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    public abstract class Layout : View, IEnumerable<IView>
    {
        protected Layout() { Children = new ElementList(this); }
        public IList<IView> Children { get; }
        public Thickness Padding { get; set; }
        public bool IsClippedToBounds { get; set; }
        public void Add(IView child) => Children.Add(child);
        public void Insert(int index, IView child) => Children.Insert(index, child);
        public bool Remove(IView child) => Children.Remove(child);
        public void Clear() => Children.Clear();
        public int Count => Children.Count;
        public IView this[int index] => Children[index];
        public IEnumerator<IView> GetEnumerator() => Children.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        internal override IEnumerable<Element> LogicalChildren => Children.OfType<Element>();
    }

    public abstract class StackBase : Layout
    {
        public double Spacing { get; set; }
    }

    public class StackLayout : StackBase
    {
        public StackOrientation Orientation { get; set; }
    }

    public class VerticalStackLayout : StackBase { }
    public class HorizontalStackLayout : StackBase { }

    public class Grid : Layout
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1);

        public RowDefinitionCollection RowDefinitions { get; set; } = new();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new();
        public double RowSpacing { get; set; }
        public double ColumnSpacing { get; set; }

        public void Add(IView view, int column = 0, int row = 0)
        {
            if (view is BindableObject b) { SetColumn(b, column); SetRow(b, row); }
            Children.Add(view);
        }

        public static void SetRow(BindableObject view, int value) => view.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject view, int value) => view.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject view, int value) => view.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject view, int value) => view.SetValue(ColumnSpanProperty, value);
        public static int GetRow(BindableObject view) => (int)view.GetValue(RowProperty)!;
        public static int GetColumn(BindableObject view) => (int)view.GetValue(ColumnProperty)!;
        public static int GetRowSpan(BindableObject view) => (int)view.GetValue(RowSpanProperty)!;
        public static int GetColumnSpan(BindableObject view) => (int)view.GetValue(ColumnSpanProperty)!;
    }

    public class FlexLayout : Layout
    {
        public FlexDirection Direction { get; set; }
        public FlexWrap Wrap { get; set; }
        public FlexJustify JustifyContent { get; set; }
        public FlexAlignItems AlignItems { get; set; }
        public FlexAlignContent AlignContent { get; set; }
    }

    public class AbsoluteLayout : Layout { }

    public class ContentView : View
    {
        private View? _content;
        public View? Content { get => _content; set { _content = value; Adopt(value); } }
        public Thickness Padding { get; set; }
        internal override IEnumerable<Element> LogicalChildren => _content == null ? Array.Empty<Element>() : new Element[] { _content };
    }

    public class ScrollView : View
    {
        private View? _content;
        public View? Content { get => _content; set { _content = value; Adopt(value); } }
        public Thickness Padding { get; set; }
        public ScrollOrientation Orientation { get; set; }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
        /// <summary>
        /// Neither overload scrolls: both finish at once and no scroll position changes, whereas
        /// MAUI moves the content and raises Scrolled.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated) => Task.CompletedTask;
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => Task.CompletedTask;
        internal override IEnumerable<Element> LogicalChildren => _content == null ? Array.Empty<Element>() : new Element[] { _content };
    }

    public enum ScrollToPosition { MakeVisible, Start, Center, End }

    public class Border : View
    {
        private View? _content;
        public View? Content { get => _content; set { _content = value; Adopt(value); } }
        public Thickness Padding { get; set; }
        public Brush? Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;
        public Shape? StrokeShape { get; set; }
        internal override IEnumerable<Element> LogicalChildren => _content == null ? Array.Empty<Element>() : new Element[] { _content };
    }

    public class Frame : ContentView
    {
        public Color? BorderColor { get; set; }
        public float CornerRadius { get; set; } = -1;
        public bool HasShadow { get; set; }
    }

    public class RefreshView : ContentView
    {
        /// <summary>
        /// IsRefreshing is a plain flag here. Setting it to true neither raises Refreshing nor runs
        /// Command, and MAUI does both.
        /// </summary>
        public bool IsRefreshing { get; set; }
        public System.Windows.Input.ICommand? Command { get; set; }
        public event EventHandler? Refreshing;
    }

    /// <summary>Items of a layout made from ItemsSource and ItemTemplate: the children are rebuilt whenever they change.</summary>
    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(BindableLayout), null,
            propertyChanged: (b, _, _) => { if (b is Layout l) Refresh(l); });
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(BindableLayout), null,
            propertyChanged: (b, _, _) => { if (b is Layout l) Refresh(l); });

        public static void SetItemsSource(BindableObject b, IEnumerable? value) => b.SetValue(ItemsSourceProperty, value);
        public static IEnumerable? GetItemsSource(BindableObject b) => (IEnumerable?)b.GetValue(ItemsSourceProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate? value) => b.SetValue(ItemTemplateProperty, value);
        public static DataTemplate? GetItemTemplate(BindableObject b) => (DataTemplate?)b.GetValue(ItemTemplateProperty);

        private sealed class Subscription { public INotifyCollectionChanged? Source; public NotifyCollectionChangedEventHandler? Handler; }
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Layout, Subscription> Subscriptions = new();

        private static void Refresh(Layout layout)
        {
            var items = GetItemsSource(layout);
            var template = GetItemTemplate(layout);
            var sub = Subscriptions.GetOrCreateValue(layout);
            if (!ReferenceEquals(sub.Source, items))
            {
                if (sub.Source != null) sub.Source.CollectionChanged -= sub.Handler;
                sub.Source = items as INotifyCollectionChanged;
                sub.Handler ??= (_, _) => Refresh(layout);
                if (sub.Source != null) sub.Source.CollectionChanged += sub.Handler;
            }
            // Any change, even a collection event for a single added or removed item, rebuilds
            // every child from scratch with new views and binding contexts. MAUI's BindableLayout
            // adds, removes or moves only the affected children.
            layout.Clear();
            if (items == null) return;
            foreach (var item in items)
            {
                var view = template?.CreateContent(item) as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                layout.Add(view);
            }
        }
    }
}
