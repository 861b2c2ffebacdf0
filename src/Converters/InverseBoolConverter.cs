using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace BrimeVik.Converters;

public class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        // A non-bool value counts as false, so it converts to true.
        => value is not true;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value is not true;
}
