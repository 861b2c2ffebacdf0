namespace BrimeVik.Models;

/// <summary>
/// One entry of the lesson-plan library's index; FileName is relative to the library's base URL.
/// </summary>
public class BrimeVikCourseListing
{
    public string Course { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string GradeLevel { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
}
