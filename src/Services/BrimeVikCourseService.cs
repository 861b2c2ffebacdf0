using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using BrimeVik.Models;

namespace BrimeVik.Services;

/// <summary>
/// Holds all imported courses in one shared JSON file, rewritten after every change. Flashcards are
/// handed off to FlashcardSetStorageService.
/// </summary>
public class BrimeVikCourseService
{
    private static readonly string StorePath = Path.Combine(FileSystem.AppDataDirectory, "brimevik_courses.json");
    private readonly FlashcardSetStorageService _flashcardStorage;

    public ObservableCollection<BrimeVikCourse> Courses { get; } = new();

    public BrimeVikCourseService(FlashcardSetStorageService flashcardStorage)
    {
        _flashcardStorage = flashcardStorage;
        Load();
    }

    // Downloads (or re-downloads, if this exact course+grade+file is already on this device)
    // this listing's lesson plan, parses it, and saves it as a local course along with
    // its own bundled flashcard sets.
    public async Task<BrimeVikCourse> ImportAsync(BrimeVikCourseListing listing, LessonPlanCatalogService catalog, CancellationToken ct = default)
    {
        // The download runs before any local change, so a network or parse exception leaves
        // Courses and the flashcard files untouched.
        LessonPlan plan = await catalog.GetLessonPlanAsync(listing.FileName, ct);
        // An empty Subject falls back to the course name. Load applies the same rule to stored
        // courses.
        if (string.IsNullOrEmpty(plan.Subject))
        {
            plan.Subject = plan.Course;
        }

        // A course is identified by Course, GradeLevel and FileName. Subject is not part of the
        // match.
        var existing = FindImported(listing);
        // DownloadedAt is set only on first import, and a re-import keeps it.
        var course = existing ?? new BrimeVikCourse
        {
            Course = listing.Course,
            Subject = listing.Subject,
            GradeLevel = listing.GradeLevel,
            FileName = listing.FileName,
            DownloadedAt = DateTime.Now,
        };
        if (existing == null)
        {
            Courses.Add(course);
        }

        // refresh the title in case this course's lesson plan was customized/renamed since last download
        course.Title = plan.Title;
        course.Subject = plan.Subject;
        course.Version = plan.Version;
        course.LessonPlan = plan;
        // Re-importing an archived course brings it back.
        course.IsArchived = false;

        // flatten this plan's own frozen flashcard sets across every section into the per-course
        // storage format the Flashcards page reads from
        var bundledSets = plan.Sections
            .SelectMany(section => section.FlashcardSets.Select(s => new FlashcardSet
            {
                Id = s.Id,
                Name = s.Name,
                SectionTitle = section.Title,
                Source = FlashcardSetSource.Bundled,
                CreatedAt = DateTime.Now,
                Questions = s.Questions,
            }))
            .ToList();
        // The flashcard file is written before the course list, so it is kept even if the list
        // save fails.
        _flashcardStorage.SyncBundledSets(course, bundledSets);

        Save();
        return course;
    }

    public BrimeVikCourse? FindImported(BrimeVikCourseListing listing) =>
        Courses.FirstOrDefault(c => c.Course == listing.Course && c.GradeLevel == listing.GradeLevel && c.FileName == listing.FileName);

    public void Archive(BrimeVikCourse course)
    {
        course.IsArchived = true;
        Save();
    }

    public void Delete(BrimeVikCourse course)
    {
        // Unlike Archive, Delete also removes the course's flashcard file.
        Courses.Remove(course);
        _flashcardStorage.DeleteAllSets(course);
        Save();
    }

    private void Save()
    {
        try
        {
            File.WriteAllText(StorePath, JsonSerializer.Serialize(Courses.ToList()));
        }
        catch
        {
            // non-critical: imported courses just won't survive a restart
        }
    }

    private void Load()
    {
        try
        {
            if (!File.Exists(StorePath))
            {
                return;
            }
            var list = JsonSerializer.Deserialize<List<BrimeVikCourse>>(File.ReadAllText(StorePath));
            if (list == null)
            {
                return;
            }
            foreach (var course in list)
            {
                if (string.IsNullOrEmpty(course.Subject))
                {
                    course.Subject = course.Course;
                }
                Courses.Add(course);
            }
        }
        catch
        {
            // corrupt or unreadable file - start fresh rather than crashing
        }
    }
}
