/*
 * Holds a downloaded course and its lesson plan for JSON persistence. It also carries display-only
 * state, such as quiz summaries, progress and ribbon counts, which the UI fills in and
 * serialization skips.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BrimeVik.Models;

public partial class BrimeVikCourse : ObservableObject
{
    /// <summary>
    /// Each new instance gets a fresh GUID string, which deserialization replaces when the JSON
    /// supplies an Id.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Course { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string GradeLevel { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public int Version { get; set; }
    public DateTime DownloadedAt { get; set; }
    public bool IsArchived { get; set; }
    public LessonPlan LessonPlan { get; set; } = new();

    /// <summary>
    /// The toolkit generates public properties with change notification from these fields.
    /// JsonIgnore on each generated property keeps the UI-only values out of saved data.
    /// </summary>
    [ObservableProperty]
    [property: JsonIgnore]
    private string? lastQuizDisplay;

    [ObservableProperty]
    [property: JsonIgnore]
    private double completionProgress;

    [ObservableProperty]
    [property: JsonIgnore]
    private string? notTakenDisplay;

    [ObservableProperty]
    [property: JsonIgnore]
    private string studyButtonText = "Begin Study";

    [JsonIgnore]
    public ObservableCollection<RibbonCount> RibbonCounts { get; } = new();
}
