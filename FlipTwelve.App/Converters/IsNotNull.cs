/*
 * Tells whether a bound value is present as a boolean; it works one way only, so converting back
 * throws NotSupportedException.
 */
using System.Globalization;

namespace FlipTwelve.App.Converters;

/// <summary>true when there is a value.</summary>
public sealed class IsNotNull : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
