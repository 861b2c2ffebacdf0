using System.Collections.Generic;

namespace BrimeVik.Models;

/// <summary>
/// A flashcard set bundled in a lesson-plan section; its Id stays stable across versions so
/// attempts survive a re-import.
/// </summary>
public class LessonPlanFlashcardSet
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public List<FlashcardQuestion> Questions { get; set; } = new();
}
