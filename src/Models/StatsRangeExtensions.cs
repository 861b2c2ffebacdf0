using System;

namespace BrimeVik.Models;

public static class StatsRangeExtensions
{
    /// <summary>
    /// The look-back window and time-bucket width that make the swipe → chart
    /// relationship intuitive: daily looks back 24 hours in 1-hour buckets,
    /// weekly looks back 7 days in 6-hour buckets, monthly looks back 30 days
    /// in 1-day buckets.
    /// </summary>
    public static (TimeSpan Window, TimeSpan BucketWidth, string LabelFormat) GetWindow(this StatsRange range) =>
        range switch
        {
            StatsRange.Daily => (TimeSpan.FromDays(1), TimeSpan.FromHours(1), "h tt"),
            StatsRange.Weekly => (TimeSpan.FromDays(7), TimeSpan.FromHours(6), "M/d h tt"),
            StatsRange.Monthly => (TimeSpan.FromDays(30), TimeSpan.FromDays(1), "M/d"),
            _ => throw new ArgumentOutOfRangeException(nameof(range))
        };
}
