/*
 * Shows a boolean as GPU when it is true, and as CPU for false, null or any value that is not a
 * bool.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace BrimeVik.Converters;

public class BoolToGpuCpuConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is true ? "GPU" : "CPU";

    /// <summary>
    /// One-way only: binding back throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
