using System.Text.RegularExpressions;
using BrimeVik.Models;
using Ical.Net;

namespace BrimeVik.Services;

/// <summary>
/// Reads a Canvas calendar feed (iCal) and turns its events into assignments.
/// </summary>
public class CanvasCalendarService
{
    /// <summary>
    /// Canvas writes SUMMARY as "Title [Course]"; a summary without brackets is all title.
    /// </summary>
    private static readonly Regex SummaryWithCourse = new(@"^(?<title>.*?)\s*\[(?<course>[^\[\]]+)\]\s*$");

    private readonly HttpClient _httpClient;

    public CanvasCalendarService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Upcoming assignments only (due now or later, or with no due date), soonest first and
    /// undated last. Due dates are UTC, as Assignment.DueDateDisplay expects.
    /// </summary>
    public async Task<List<Assignment>> GetAssignmentsAsync(string icalUrl, CancellationToken ct = default)
    {
        var ics = await _httpClient.GetStringAsync(icalUrl, ct);
        var calendar = Calendar.Load(ics)
            ?? throw new InvalidOperationException("The calendar feed could not be read.");
        var now = DateTime.UtcNow;

        return calendar.Events
            .Select(e =>
            {
                var summary = e.Summary ?? string.Empty;
                var match = SummaryWithCourse.Match(summary);
                return new Assignment
                {
                    Id = e.Uid ?? string.Empty,
                    Title = match.Success ? match.Groups["title"].Value : summary.Trim(),
                    CourseName = match.Success ? match.Groups["course"].Value.Trim() : string.Empty,
                    Description = e.Description ?? string.Empty,
                    Url = e.Url?.ToString(),
                    DueDate = e.DtStart?.AsUtc,
                };
            })
            .Where(a => a.DueDate == null || a.DueDate >= now)
            .OrderBy(a => a.DueDate ?? DateTime.MaxValue)
            .ToList();
    }
}
