// Stand-in for Microsoft.Maui.Controls' bindable object system (BindableObject, BindableProperty,
// Binding, converters, commands): values are kept per object, changes raise PropertyChanged and
// bindings copy source values onto target properties.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls;

public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

public sealed class BindableProperty
{
    public string PropertyName { get; }
    public Type ReturnType { get; }
    public Type DeclaringType { get; }
    public object? DefaultValue { get; }
    internal Action<BindableObject, object?, object?>? Changed;

    private BindableProperty(string name, Type returnType, Type declaringType, object? defaultValue, Action<BindableObject, object?, object?>? changed)
    {
        PropertyName = name; ReturnType = returnType; DeclaringType = declaringType; DefaultValue = defaultValue; Changed = changed;
    }

    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

    /// <summary>
    /// defaultBindingMode and validateValue are ignored here; in MAUI the mode is what
    /// BindingMode.Default resolves to, and a value failing validation is rejected.
    /// </summary>
    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object? defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, object? validateValue = null, BindingPropertyChangedDelegate? propertyChanged = null)
        => new(propertyName, returnType, declaringType, defaultValue, propertyChanged == null ? null : (b, o, n) => propertyChanged(b, o!, n!));

    public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object? defaultValue,
        BindingMode defaultBindingMode = BindingMode.OneWay, object? validateValue = null, BindingPropertyChangedDelegate? propertyChanged = null)
        => Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged);

    public override string ToString() => DeclaringType.Name + "." + PropertyName;
}

public abstract class BindableObject : INotifyPropertyChanged
{
    private readonly Dictionary<BindableProperty, object?> _values = new();
    private readonly Dictionary<string, BindingBase> _bindings = new();
    private object? _bindingContext;
    private bool _bindingContextSet;

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? BindingContextChanged;

    public IDispatcher Dispatcher => UiLoop.Current;

    public object? BindingContext
    {
        get => _bindingContext;
        set { _bindingContextSet = value != null; SetInheritedBindingContext(value); }
    }

    internal void SetInheritedBindingContext(object? value)
    {
        if (ReferenceEquals(_bindingContext, value)) return;
        _bindingContext = value;
        ApplyBindings();
        OnBindingContextChanged();
        BindingContextChanged?.Invoke(this, EventArgs.Empty);
        OnPropertyChanged(nameof(BindingContext));
        foreach (var child in LogicalChildrenForContext())
            if (!child._bindingContextSet) child.SetInheritedBindingContext(value);
    }

    internal virtual IEnumerable<BindableObject> LogicalChildrenForContext() => Array.Empty<BindableObject>();

    protected virtual void OnBindingContextChanged() { }

    public object? GetValue(BindableProperty property) =>
        _values.TryGetValue(property, out var v) ? v : property.DefaultValue;

    public void SetValue(BindableProperty property, object? value)
    {
        var old = GetValue(property);
        _values[property] = value;
        if (Equals(old, value)) return;
        property.Changed?.Invoke(this, old, value);
        OnPropertyChanged(property.PropertyName);
    }

    /// <summary>
    /// Removes the value silently; MAUI raises PropertyChanged when the effective value changes.
    /// </summary>
    public void ClearValue(BindableProperty property) => _values.Remove(property);

    public void SetBinding(BindableProperty targetProperty, BindingBase binding) => SetBinding(targetProperty.PropertyName, binding, targetProperty);

    internal void SetBinding(string targetProperty, BindingBase binding, BindableProperty? attached = null)
    {
        binding.TargetProperty = targetProperty;
        binding.Attached = attached;
        _bindings[targetProperty] = binding;
        binding.Apply(this);
    }

    /// <summary>
    /// Only forgets the binding; its subscription to the source stays, so source changes still
    /// reach the target, unlike MAUI, where removing a binding stops updates.
    /// </summary>
    public void RemoveBinding(BindableProperty property) => _bindings.Remove(property.PropertyName);

    internal void ApplyBindings()
    {
        foreach (var b in _bindings.Values.ToList()) b.Apply(this);
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        if (propertyName != null && _bindings.TryGetValue(propertyName, out var b)) b.PushBack(this);
    }

    /// <summary>Sets a CLR property by name with XAML-style conversion (used by bindings, setters and the XAML loader).</summary>
    internal static void SetMember(object target, string name, object? value, BindableProperty? attached = null)
    {
        if (attached != null && target is BindableObject bo) { bo.SetValue(attached, ValueConverter.Convert(value, attached.ReturnType)); return; }
        var prop = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        if (prop == null || !prop.CanWrite) return;
        prop.SetValue(target, ValueConverter.Convert(value, prop.PropertyType));
    }
}

public abstract class BindingBase
{
    public BindingMode Mode { get; set; }
    public string? StringFormat { get; set; }
    public object? FallbackValue { get; set; }
    public object? TargetNullValue { get; set; }
    internal string TargetProperty = "";
    internal BindableProperty? Attached;
    internal abstract void Apply(BindableObject target);
    internal virtual void PushBack(BindableObject target) { }
}

public class Binding : BindingBase
{
    private INotifyPropertyChanged? _observed;
    private bool _applying;

    public Binding() { }
    public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter? converter = null, object? converterParameter = null, string? stringFormat = null, object? source = null)
    {
        Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
    }

    public string Path { get; set; } = ".";
    public IValueConverter? Converter { get; set; }
    public object? ConverterParameter { get; set; }
    public object? Source { get; set; }

    private object? SourceObject(BindableObject target) => Source is RelativeBindingSource rel ? rel.Resolve(target) : Source ?? target.BindingContext;

    internal override void Apply(BindableObject target)
    {
        var source = SourceObject(target);
        Observe(target, source);
        if (source == null) return;
        // FallbackValue is never used here: an unresolved source or path leaves the target as it
        // was, whereas MAUI applies FallbackValue or the property's default.
        if (!TryEvaluate(source, Path, out var value)) return; // a path that isn't there stays empty
        var targetType = target.GetType().GetProperty(TargetProperty)?.PropertyType ?? Attached?.ReturnType ?? typeof(object);
        if (Converter != null) value = Converter.Convert(value, targetType, ConverterParameter, CultureInfo.CurrentCulture);
        if (value == null && TargetNullValue != null) value = TargetNullValue;
        if (StringFormat != null) value = string.Format(CultureInfo.CurrentCulture, StringFormat, value);
        _applying = true;
        try { BindableObject.SetMember(target, TargetProperty, value, Attached); }
        finally { _applying = false; }
    }

    private void Observe(BindableObject target, object? source)
    {
        var owner = source;
        var dot = Path.LastIndexOf('.');
        if (source != null && dot > 0) TryEvaluate(source, Path[..dot], out owner);
        if (ReferenceEquals(_observed, owner)) return;
        if (_observed != null) _observed.PropertyChanged -= _handler;
        _observed = owner as INotifyPropertyChanged;
        _handler = (_, e) => { if (e.PropertyName == null || Path.EndsWith(e.PropertyName)) Apply(target); };
        if (_observed != null && !ReferenceEquals(_observed, target)) _observed.PropertyChanged += _handler;
        else _observed = null;
    }
    private PropertyChangedEventHandler? _handler;

    internal override void PushBack(BindableObject target)
    {
        // BindingMode.Default never pushes back here; in MAUI it takes the property's default
        // mode, which is two-way for some properties such as Entry.Text.
        if (_applying || Mode is not (BindingMode.TwoWay or BindingMode.OneWayToSource)) return;
        var source = SourceObject(target);
        if (source == null || Path == "." || Path.Contains('[')) return;
        var dot = Path.LastIndexOf('.');
        var owner = source;
        if (dot > 0 && !TryEvaluate(source, Path[..dot], out owner)) return;
        // The target value is written back without the converter's ConvertBack, which MAUI calls
        // for two-way bindings.
        var value = target.GetType().GetProperty(TargetProperty)?.GetValue(target);
        if (owner != null) BindableObject.SetMember(owner, Path[(dot + 1)..], value);
    }

    internal static bool TryEvaluate(object? source, string path, out object? value)
    {
        value = source;
        if (string.IsNullOrEmpty(path) || path == ".") return true;
        foreach (var rawPart in path.Split('.'))
        {
            if (value == null) return true;
            var part = rawPart;
            string? index = null;
            var br = part.IndexOf('[');
            if (br >= 0) { index = part[(br + 1)..part.IndexOf(']')]; part = part[..br]; }
            if (part.Length > 0)
            {
                var prop = value.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                if (prop == null) return false;
                value = prop.GetValue(value);
            }
            if (index != null && value != null)
            {
                if (value is IList list && int.TryParse(index, out var i)) value = i < list.Count ? list[i] : null;
                else if (value is IDictionary dict) value = dict[index];
            }
        }
        return true;
    }
}

public class RelativeBindingSource
{
    public RelativeBindingSource(RelativeBindingSourceMode mode, Type? ancestorType = null) { Mode = mode; AncestorType = ancestorType; }
    public RelativeBindingSourceMode Mode { get; }
    public Type? AncestorType { get; }

    internal object? Resolve(BindableObject target)
    {
        if (Mode == RelativeBindingSourceMode.Self) return target;
        for (var e = (target as Element)?.Parent; e != null; e = e.Parent)
            if (AncestorType != null && AncestorType.IsInstanceOfType(e)) return Mode == RelativeBindingSourceMode.FindAncestorBindingContext ? e.BindingContext : e;
        return null;
    }
}

public enum RelativeBindingSourceMode { Self, FindAncestor, FindAncestorBindingContext }

public interface IValueConverter
{
    object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);
    object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture);
}

public class Command : ICommand
{
    private readonly Action<object?> _execute;
    private readonly Func<object?, bool>? _canExecute;
    public Command(Action execute) : this(_ => execute()) { }
    public Command(Action<object?> execute, Func<object?, bool>? canExecute = null) { _execute = execute; _canExecute = canExecute; }
    public event EventHandler? CanExecuteChanged;
    public bool CanExecute(object? parameter) => _canExecute?.Invoke(parameter) ?? true;
    public void Execute(object? parameter) => _execute(parameter);
    public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

/// <summary>XAML-style conversion of strings and values to property types.</summary>
public static class ValueConverter
{
    public static object? Convert(object? value, Type type)
    {
        if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        if (type.IsInstanceOfType(value)) return value;
        var t = Nullable.GetUnderlyingType(type) ?? type;
        if (t == typeof(string)) return value is IFormattable f ? f.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
        if (value is string s)
        {
            s = s.Trim();
            if (t.IsEnum) return Enum.Parse(t, s.Replace("|", ",").Replace(" ", ""), true);
            if (t == typeof(bool)) return bool.Parse(s);
            if (t == typeof(Graphics.Color)) return s.StartsWith('#') ? Graphics.Color.FromArgb(s) : NamedColor(s);
            if (t == typeof(Brush)) return new SolidColorBrush((Graphics.Color)Convert(s, typeof(Graphics.Color))!);
            if (t == typeof(Thickness)) return Thickness.Parse(s);
            // Only the first of comma-separated values is read, giving one uniform radius; MAUI
            // reads up to four corners.
            if (t == typeof(CornerRadius)) return new CornerRadius(double.Parse(s.Split(',')[0], CultureInfo.InvariantCulture));
            if (t == typeof(GridLength)) return GridLength.Parse(s);
            if (t == typeof(LayoutOptions)) return LayoutOptions.Parse(s);
            if (t == typeof(RowDefinitionCollection)) return new RowDefinitionCollection(s.Split(',').Select(x => new RowDefinition { Height = GridLength.Parse(x) }));
            if (t == typeof(ColumnDefinitionCollection)) return new ColumnDefinitionCollection(s.Split(',').Select(x => new ColumnDefinition { Width = GridLength.Parse(x) }));
            if (t == typeof(Keyboard)) return typeof(Keyboard).GetProperty(s)?.GetValue(null) ?? Keyboard.Default;
            if (t == typeof(ImageSource)) return ImageSource.FromFile(s);
            if (t == typeof(TimeSpan)) return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            if (t == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.InvariantCulture);
            if (t == typeof(Type)) return null;
            if (t == typeof(object)) return s;
            // Every shape string gives a RoundRectangle with default corners; MAUI parses the
            // named shape and its arguments.
            if (t == typeof(Shapes.Shape)) return new Shapes.RoundRectangle();
        }
        if (t == typeof(Brush) && value is Graphics.Color c) return new SolidColorBrush(c);
        if (t == typeof(Thickness) && value is IConvertible) return new Thickness(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
        if (t == typeof(CornerRadius) && value is IConvertible) return new CornerRadius(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
        if (t == typeof(ImageSource) && value is string file) return ImageSource.FromFile(file);
        if (typeof(IConvertible).IsAssignableFrom(t) && value is IConvertible) return System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        return value;
    }

    private static Graphics.Color NamedColor(string name) =>
        typeof(Graphics.Colors).GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)?.GetValue(null) as Graphics.Color
        ?? Graphics.Colors.Transparent;
}
