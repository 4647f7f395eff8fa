/*
 * Returns the boolean opposite in both directions; any value that is not exactly true, including
 * null, becomes true.
 */
using System.Globalization;

namespace FlipTwelve.App.Converters;

/// <summary>true becomes false and back.</summary>
public sealed class InvertedBool : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;
}
