/*
 * XAML value converters that turn bound values into visibility flags or display text; back
 * conversions return the value unchanged, or its truth for visibility.
 */
using System.Globalization;

namespace BrileNix;

/// <summary>Vezava bool → vidnost (IsVisible)</summary>
public class BoolToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Only a boxed true gives true; anything else, null included, gives false.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true;
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is true;
}

/// <summary>Prikaz poljubnega predmeta kot besedilo</summary>
public class ObjectToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value?.ToString() ?? "";
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value;
}

/// <summary>Tip povezave tiskalnika za prikaz (TCP/IP ali Bluetooth)</summary>
public class TipPovezaveConverter : IValueConverter
{
    /// <summary>
    /// Text containing TCP in any case gives TCP/IP, other non-empty text gives Bluetooth, and null
    /// or empty gives a dash.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value?.ToString() is { Length: > 0 } tip
            ? tip.Contains("TCP", StringComparison.OrdinalIgnoreCase) ? "TCP/IP" : "Bluetooth"
            : "-";
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value;
}
