using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace BrimeVik.Converters;

public class ActiveIndicatorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        // The active model gets a check mark; the others an empty string of the same column.
        => value is true ? "✓" : string.Empty;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
