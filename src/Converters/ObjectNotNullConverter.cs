/*
 * Turns any non-null value into true and null into false, for bindings that should act only once
 * something is set.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace BrimeVik.Converters;

public class ObjectNotNullConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is not null;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
