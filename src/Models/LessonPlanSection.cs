/*
 * Describes one lesson plan section: its title, topic strings and the flashcard sets attached to
 * it.
 */
using System.Collections.Generic;

namespace BrimeVik.Models;

public class LessonPlanSection
{
    public string Title { get; set; } = string.Empty;
    public List<string> Topics { get; set; } = new();
    public List<LessonPlanFlashcardSet> FlashcardSets { get; set; } = new();
}
