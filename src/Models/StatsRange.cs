/*
 * Three-value enum choosing a stats period; Daily is 0 and is the default.
 */
namespace BrimeVik.Models;

public enum StatsRange
{
    Daily,
    Weekly,
    Monthly
}
