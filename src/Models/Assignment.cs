/*
 * Holds one Canvas assignment and a per-course summary. Each formats an optional due date in local
 * time, or falls back to fixed no-date text or a count alone.
 */
namespace BrimeVik.Models;

/// <summary>A single assignment from a Canvas course.</summary>
public class Assignment
{
    public string Id { get; set; } = string.Empty;
    public string CourseName { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public DateTime? DueDate { get; set; }
    public string? Url { get; set; }
    /// <summary>
    /// The stored time is converted to local before formatting. A null DueDate yields "No due
    /// date".
    /// </summary>
    public string DueDateDisplay => DueDate.HasValue
        ? DueDate.Value.ToLocalTime().ToString("ddd, MMM d 'at' h:mm tt")
        : "No due date";
}

public class CanvasCourseSummary
{
    public string CourseName { get; set; } = string.Empty;
    public int AssignmentCount { get; set; }
    public DateTime? NextDueDate { get; set; }
    public string NextDueDisplay => NextDueDate.HasValue
        ? $"{AssignmentCount} assignment(s) — next due {NextDueDate.Value.ToLocalTime():ddd, MMM d}"
        : $"{AssignmentCount} assignment(s)";
}
