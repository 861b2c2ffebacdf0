/*
 * Bundles an optional assignment with the questions for one study session.
 */
using System.Collections.Generic;

namespace BrimeVik.Models;

public class StudySession
{
    public Assignment? Assignment { get; set; }
    public List<FlashcardQuestion> Questions { get; set; } = new();
}
