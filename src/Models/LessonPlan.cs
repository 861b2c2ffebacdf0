using System.Collections.Generic;

namespace BrimeVik.Models;

/// <summary>
/// A course's lesson plan as the library publishes it; stored whole inside its BrimeVikCourse.
/// </summary>
public class LessonPlan
{
    public string Course { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public int Version { get; set; }
    public string Summary { get; set; } = string.Empty;
    public List<LessonPlanSection> Sections { get; set; } = new();
}
