using BrimeVik.Models;

namespace BrimeVik.Services;

/// <summary>One bucket of averaged response time for a single model.</summary>
public record StatsBucket(DateTime Start, string Label, string ModelId, int Count, double AvgSeconds);

/// <summary>
/// Aggregates assistant-message response times from chat history into time buckets,
/// grouped by model. The label format and bucket size come from the selected
/// <see cref="StatsRange"/>.
/// </summary>
public class PerformanceStatsService
{
    private readonly ChatHistoryService _historyService;

    public PerformanceStatsService(ChatHistoryService historyService)
    {
        _historyService = historyService;
    }

    public List<StatsBucket> GetStats(StatsRange range)
    {
        var (window, bucketSize, labelFormat) = range.GetWindow();
        var now = DateTime.Now;
        var cutoff = now - window;
        var todayMidnight = now.Date;

        // Messages without an elapsed time or model id are dropped. Slots with no messages produce
        // no bucket. Each bucket holds one model and one slot.
        var rows = _historyService.Sessions
            .SelectMany(s => s.Messages)
            .Where(m => m.ElapsedSeconds is not null && m.ModelId is not null && m.Timestamp >= cutoff)
            .Select(m =>
            {
                // Buckets are aligned to today's midnight so they start on fixed clock boundaries
                // regardless of when stats are requested.
                var ticksSinceMidnight = (m.Timestamp - todayMidnight).Ticks;
                // Math.Floor, not integer division, so messages from before today's midnight land
                // in the right bucket. With 1-hour buckets, 23:30 yesterday gives -0.5, floors to
                // -1, and starts at 23:00.
                var index = (long)Math.Floor((double)ticksSinceMidnight / bucketSize.Ticks);
                var bucketStart = todayMidnight + TimeSpan.FromTicks(index * bucketSize.Ticks);
                return (BucketStart: bucketStart, m.ModelId, ElapsedSeconds: m.ElapsedSeconds!.Value);
            })
            .GroupBy(x => (x.BucketStart, x.ModelId))
            .Select(g => new StatsBucket(
                g.Key.BucketStart,
                g.Key.BucketStart.ToString(labelFormat),
                g.Key.ModelId,
                g.Count(),
                g.Average(x => x.ElapsedSeconds)))
            .OrderBy(b => b.Start)
            .ToList();

        return rows;
    }
}
