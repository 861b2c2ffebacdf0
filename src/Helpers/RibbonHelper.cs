/*
 * Maps a percentage score to a ribbon image file name, with an optional small-variant suffix, and
 * lists the tiers from best to worst.
 */
using System.Collections.Generic;

namespace BrimeVik.Helpers;

public static class RibbonHelper
{
    public static string GetImageSource(int percentCorrect, bool small = false)
    {
        string suffix = small ? "_sm" : "";
        // Thresholds are inclusive lower bounds: 90 and up is gold, 85 is silver, 70 is bronze,
        // and anything below 70 is try again.
        if (percentCorrect >= 90) return $"ribbon_gold{suffix}.png";
        if (percentCorrect >= 80) return $"ribbon_silver{suffix}.png";
        if (percentCorrect >= 70) return $"ribbon_bronze{suffix}.png";
        return $"ribbon_try_again{suffix}.png";
    }

    public static IReadOnlyList<string> TierOrder(bool small = false)
    {
        string s = small ? "_sm" : "";
        return new[] { $"ribbon_gold{s}.png", $"ribbon_silver{s}.png", $"ribbon_bronze{s}.png", $"ribbon_try_again{s}.png" };
    }
}
