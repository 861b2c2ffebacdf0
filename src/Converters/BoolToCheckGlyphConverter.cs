using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace BrimeVik.Converters;

public class BoolToCheckGlyphConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        // A ballot box, checked or not, so the option reads like a checkbox.
        => value is true ? "☑" : "☐";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
