/*
 * Formats a double number of seconds with one decimal and an "s" suffix, so 12.34 shows as
 * "12.3s". Any other value yields an empty string, and conversion runs one way only.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace BrimeVik.Converters;

public class SecondsToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not double seconds)
            return string.Empty;
        // The decimal separator follows the current culture, not the culture argument.
        return $"{seconds:0.0}s";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
