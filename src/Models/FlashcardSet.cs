/*
 * Stores a flashcard set with its questions and attempt history. It derives display strings and a
 * ribbon from the most recent attempt, and JSON ignores all of these derived values.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using BrimeVik.Helpers;

namespace BrimeVik.Models;

public class FlashcardSet
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = string.Empty;
    public string SectionTitle { get; set; } = string.Empty;
    public FlashcardSetSource Source { get; set; } = FlashcardSetSource.Generated;
    public List<FlashcardQuestion> Questions { get; set; } = new();
    public List<FlashcardAttempt> Attempts { get; set; } = new();
    public string? GeneratedByModel { get; set; }
    public DateTime CreatedAt { get; set; }

    [JsonIgnore]
    public FlashcardAttempt? LastAttempt => Attempts.Count > 0 ? Attempts[^1] : null;

    [JsonIgnore]
    public string? LastScoreDisplay => LastAttempt is { } la ? $"{la.Score}/{la.Total}" : null;

    /// <summary>
    /// Formatted as month and day in the current culture.
    /// </summary>
    [JsonIgnore]
    public string? LastTakenDisplay => LastAttempt?.TakenAt.ToString("MMM d");

    /// <summary>
    /// A zero total gives no ribbon, avoiding division by zero. For example, 7 of 9 is 77.8%, which
    /// rounds to 78 and gives the small bronze ribbon.
    /// </summary>
    [JsonIgnore]
    public string? RibbonImageSource =>
        LastAttempt is { Total: not 0 } a
            ? RibbonHelper.GetImageSource((int)Math.Round(a.Score * 100.0 / a.Total), true)
            : null;
}

public class FlashcardAttempt
{
    public int Score { get; set; }
    public int Total { get; set; }
    public DateTime TakenAt { get; set; }
}
