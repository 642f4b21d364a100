// Stand-in for Microsoft.Maui.Controls' element tree (Element, VisualElement, View, resources, styles,
// gestures): properties hold their values, events fire; nothing is drawn.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
    public interface IView { }
    public interface IElement { }
    public interface IApplication { }

    public interface IMauiContext
    {
        IServiceProvider Services { get; }
    }

    public interface IElementHandler
    {
        IMauiContext? MauiContext { get; }
    }

    public readonly struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }
        public double HorizontalThickness => Left + Right;
        public static Thickness Zero => new(0);
        public static implicit operator Thickness(double uniform) => new(uniform);
        public static Thickness Parse(string s)
        {
            var p = s.Split(',').Select(x => double.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            return p.Length switch { 1 => new(p[0]), 2 => new(p[0], p[1]), _ => new(p[0], p[1], p[2], p[3]) };
        }
    }

    public readonly struct CornerRadius
    {
        public CornerRadius(double uniform) { TopLeft = TopRight = BottomLeft = BottomRight = uniform; }
        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }
        public static implicit operator CornerRadius(double uniform) => new(uniform);
    }

    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum TextAlignment { Start, Center, End, Justify }
    public enum Aspect { AspectFit, AspectFill, Fill, Center }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum FlowDirection { MatchParent, LeftToRight, RightToLeft }
    public enum TextTransform { None, Default, Lowercase, Uppercase }
}

namespace Microsoft.Maui.Controls
{
    using Microsoft.Maui.Controls.Shapes;

    public class ElementHandler : IElementHandler
    {
        public IMauiContext? MauiContext { get; init; }
    }

    public abstract class Element : BindableObject, IElement
    {
        private Element? _parent;
        public Element? Parent
        {
            get => _parent;
            set { _parent = value; if (value != null && BindingContext == null && value.BindingContext != null) SetInheritedBindingContext(value.BindingContext); }
        }
        public string? StyleId { get; set; }
        public string? AutomationId { get; set; }
        public string? ClassId { get; set; }

        /// <summary>Every element of a running app has a handler whose context holds the app's services.</summary>
        public IElementHandler? Handler => MauiContext.Root == null ? null : new ElementHandler { MauiContext = MauiContext.Root };

        internal virtual IEnumerable<Element> LogicalChildren => Array.Empty<Element>();
        internal override IEnumerable<BindableObject> LogicalChildrenForContext() => LogicalChildren;

        internal void Adopt(object? child)
        {
            if (child is Element e) e.Parent = this;
        }

        /// <summary>The x:Name scope the XAML loader gives the root of a page or template.</summary>
        internal Dictionary<string, object>? NameScope;

        public object? FindByName(string name)
        {
            for (var e = this; e != null; e = e.Parent)
                if (e.NameScope != null) return e.NameScope.GetValueOrDefault(name);
            return null;
        }
    }

    public class MauiContext : IMauiContext
    {
        public MauiContext(IServiceProvider services) { Services = services; }
        public IServiceProvider Services { get; }
        internal static MauiContext? Root;
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
        public ResourceDictionary() : base(StringComparer.Ordinal) { }
        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public bool TryFind(string key, out object? value)
        {
            if (TryGetValue(key, out var v)) { value = v; return true; }
            // Merged dictionaries are searched in the order they were added, so the first one that
            // holds the key wins. MAUI searches them from the last added to the first.
            foreach (var m in MergedDictionaries) if (m.TryFind(key, out value)) return true;
            value = null;
            return false;
        }

        public void Add(Style style) => this[style.TargetType.FullName!] = style;
    }

    public class Setter
    {
        public BindableProperty? Property { get; set; }
        public string? PropertyName { get; set; }
        public object? Value { get; set; }
    }

    public class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public Style? BasedOn { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void ApplyTo(BindableObject target)
        {
            BasedOn?.ApplyTo(target);
            foreach (var s in Setters)
                BindableObject.SetMember(target, s.Property?.PropertyName ?? s.PropertyName ?? "", s.Value);
        }
    }

    public abstract class VisualElement : Element, IView
    {
        private Style? _style;
        private double _width = -1, _height = -1;

        public Color? BackgroundColor { get; set; }
        public Brush? Background { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public double Opacity { get; set; } = 1;
        public double WidthRequest { get; set; } = -1;
        public double HeightRequest { get; set; } = -1;
        public double MinimumWidthRequest { get; set; } = -1;
        public double MinimumHeightRequest { get; set; } = -1;
        public double MaximumWidthRequest { get; set; } = double.PositiveInfinity;
        public double MaximumHeightRequest { get; set; } = double.PositiveInfinity;
        public double Scale { get; set; } = 1;
        public double TranslationX { get; set; }
        public double TranslationY { get; set; }
        public int ZIndex { get; set; }
        public FlowDirection FlowDirection { get; set; }
        public Shadow? Shadow { get; set; }
        public bool InputTransparent { get; set; }
        public ResourceDictionary Resources { get; set; } = new();
        public double Width => _width;
        public double Height => _height;
        public bool IsFocused { get; private set; }
        public event EventHandler? SizeChanged;
        public event EventHandler<FocusEventArgs>? Focused;
        public event EventHandler<FocusEventArgs>? Unfocused;

        public Style? Style
        {
            get => _style;
            // Setters are written once, when the style is assigned, and they overwrite values
            // already set on the element. MAUI keeps a value set on the element itself over a
            // style setter, and it clears the setters' values when the style is removed; this stub
            // does neither.
            set { _style = value; value?.ApplyTo(this); }
        }

        public INavigation Navigation => FindPage()?.NavigationProxy ?? Controls.Navigation.Detached;

        internal Page? FindPage()
        {
            for (Element? e = this; e != null; e = e.Parent) if (e is Page p) return p;
            return null;
        }

        /// <summary>The host sets the size the element is laid out at.</summary>
        public void Layout(Rect bounds)
        {
            // Only the size is stored and the rectangle's X and Y are dropped, unlike MAUI, which
            // also keeps the element's position from its bounds.
            if (_width == bounds.Width && _height == bounds.Height) return;
            _width = bounds.Width; _height = bounds.Height;
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Focus always succeeds here and raises Focused, even for an element that is not enabled.
        /// In MAUI it returns false when the platform view cannot take focus.
        /// </summary>
        public bool Focus() { IsFocused = true; Focused?.Invoke(this, new FocusEventArgs(this, true)); return true; }
        public void Unfocus() { IsFocused = false; Unfocused?.Invoke(this, new FocusEventArgs(this, false)); }

        /// <summary>
        /// Both animations jump straight to the target value and complete at once with true,
        /// ignoring length and easing. MAUI moves the value over length milliseconds along the
        /// easing curve.
        /// </summary>
        public Task<bool> FadeTo(double opacity, uint length = 250, Easing? easing = null) { Opacity = opacity; return Task.FromResult(true); }
        public Task<bool> ScaleTo(double scale, uint length = 250, Easing? easing = null) { Scale = scale; return Task.FromResult(true); }
    }

    public class Easing
    {
        public static readonly Easing Linear = new();
        public static readonly Easing CubicOut = new();
        public static readonly Easing CubicIn = new();
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement element, bool isFocused) { VisualElement = element; IsFocused = isFocused; }
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
    }

    public abstract class View : VisualElement
    {
        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
    }

    public interface IGestureRecognizer { }

    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public int NumberOfTapsRequired { get; set; } = 1;
        public ICommand? Command { get; set; }
        public object? CommandParameter { get; set; }
        public event EventHandler<TappedEventArgs>? Tapped;

        /// <summary>What a tap on the owning view does.</summary>
        public void SendTapped(View sender)
        {
            // NumberOfTapsRequired is not checked, so each call counts as one complete tap. MAUI
            // fires only after that many taps.
            if (Command?.CanExecute(CommandParameter) ?? false) Command.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object? parameter) { Parameter = parameter; }
        public object? Parameter { get; }
    }

    public class Shadow : Element
    {
        public Brush? Brush { get; set; }
        public Point Offset { get; set; }
        public float Radius { get; set; }
        public float Opacity { get; set; }
    }

    public abstract class Brush
    {
        public static implicit operator Brush(Color color) => new SolidColorBrush(color);
        public static SolidColorBrush Black => new(Colors.Black);
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color? Color { get; set; }
    }

    public class GradientStop
    {
        public GradientStop() { }
        public GradientStop(Color color, float offset) { Color = color; Offset = offset; }
        public Color? Color { get; set; }
        public float Offset { get; set; }
    }

    public class LinearGradientBrush : Brush
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public IList<GradientStop> GradientStops { get; } = new List<GradientStop>();
    }
}

namespace Microsoft.Maui.Controls.Shapes
{
    public abstract class Shape : View
    {
        public Brush? Fill { get; set; }
        public Brush? Stroke { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class RoundRectangle : Shape
    {
        public CornerRadius CornerRadius { get; set; }
    }

    public class Rectangle : Shape { }
    public class Ellipse : Shape { }
}
