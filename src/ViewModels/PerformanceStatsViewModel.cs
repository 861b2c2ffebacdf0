/*
 * Builds a bar chart of reply counts and a line chart of average reply seconds from the stats
 * buckets for the selected range. Both charts are rebuilt on construction and whenever the range
 * changes. They share one list of time slots and one list of models, so their series line up slot
 * for slot.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microcharts;
using SkiaSharp;
using BrimeVik.Models;
using BrimeVik.Services;

namespace BrimeVik.ViewModels;

/// <summary>
/// Queries per model and average response time per model, bucketed by the chosen range.
/// </summary>
public partial class PerformanceStatsViewModel : ObservableObject
{
    /// <summary>
    /// Series colors come from app resources under these keys and repeat after five models: the
    /// seventh model, at index 6, uses ChartSeries2.
    /// </summary>
    private static readonly string[] SeriesColorKeys = { "ChartSeries1", "ChartSeries2", "ChartSeries3", "ChartSeries4", "ChartSeries5" };

    private readonly PerformanceStatsService _statsService;

    [ObservableProperty]
    private StatsRange selectedRange = StatsRange.Daily;

    [ObservableProperty]
    private bool hasData;

    [ObservableProperty]
    private Chart? barChart;

    [ObservableProperty]
    private Chart? lineChart;

    public PerformanceStatsViewModel(PerformanceStatsService statsService)
    {
        _statsService = statsService;
        Rebuild();
    }

    public IReadOnlyList<StatsRange> AvailableRanges { get; } = Enum.GetValues<StatsRange>();

    partial void OnSelectedRangeChanged(StatsRange value) => Rebuild();

    /// <summary>
    /// One series per model over the same time buckets; a bucket where a model had no reply is 0.
    /// </summary>
    private void Rebuild()
    {
        var buckets = _statsService.GetStats(SelectedRange);
        HasData = buckets.Count > 0;
        // A slot is a distinct pair of start and label, sorted by start, so each time bucket
        // appears once even when several models have entries in it.
        var slots = buckets.Select(b => (b.Start, b.Label)).Distinct().OrderBy(s => s.Start).ToList();
        var models = buckets.Select(b => b.ModelId).Distinct().ToList();

        List<ChartSerie> Series(Func<StatsBucket, float> value, string format) => models.Select((model, i) =>
        {
            var color = SeriesColor(i);
            return new ChartSerie
            {
                Name = model,
                Color = color,
                Entries = slots.Select(slot =>
                {
                    var bucket = buckets.FirstOrDefault(b => b.Start == slot.Start && b.ModelId == model);
                    // A model with no bucket at a slot gets 0, which keeps every series as long as
                    // the slot list.
                    float v = bucket == null ? 0 : value(bucket);
                    return new ChartEntry(v) { Label = slot.Label, ValueLabel = v.ToString(format), Color = color };
                }).ToList(),
            };
        }).ToList();

        BarChart = new BarChart { Series = Series(b => b.Count, "0") };
        LineChart = new LineChart { Series = Series(b => (float)b.AvgSeconds, "0.0") };
    }

    /// <summary>
    /// Falls back to gray when no application is running, the key is missing, or the resource is
    /// not a Color.
    /// </summary>
    private static SKColor SeriesColor(int index) =>
        Application.Current?.Resources.TryGetValue(SeriesColorKeys[index % SeriesColorKeys.Length], out var value) == true
            && value is Color color
            ? SKColor.Parse(color.ToArgbHex())
            : SKColors.Gray;
}
