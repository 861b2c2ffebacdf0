/*
 * Turns a DateTime into a short relative label measured against local now. Non-DateTime values
 * show a placeholder message instead.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace BrimeVik.Converters;

public class TimeAgoConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not DateTime timestamp)
            return "No messages yet";

        // A future timestamp gives a negative span and so reads "just now".
        TimeSpan diff = DateTime.Now - timestamp;

        if (diff < TimeSpan.FromMinutes(1))
            return "just now";
        if (diff < TimeSpan.FromHours(1))
            return $"{(int)diff.TotalMinutes}m ago";
        // Counts are truncated, so 1 h 59 min reads "1h ago".
        if (diff < TimeSpan.FromDays(1))
            return $"{(int)diff.TotalHours}h ago";
        if (diff < TimeSpan.FromDays(7))
            return $"{(int)diff.TotalDays}d ago";

        // A week or older falls back to month and day in the given culture.
        return timestamp.ToString("MMM d", culture);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
