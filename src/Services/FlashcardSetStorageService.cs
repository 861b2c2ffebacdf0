using System.IO;
using System.Text.Json;
using BrimeVik.Models;

namespace BrimeVik.Services;

// Each course's flashcard sets (both the ones bundled in with that course's lesson plan AND any user-
// created/custom sets) live in one plain JSON file keyed by the course's own stable Id. Unlike
// BrimeVikCourseService's course list (a single shared file), flashcards are scoped per-course end to
// end: this service's whole API takes a BrimeVikCourse, not just a set - nothing is ever shared
// across courses, and deleting a course can wipe its directly-associated flashcards wholesale.
public class FlashcardSetStorageService
{
    private static readonly string FolderPath = Path.Combine(FileSystem.AppDataDirectory, "flashcards");

    /// <summary>
    /// Any read or parse failure returns an empty list, or null for the saves, which then leave a
    /// file they could not read as it is instead of replacing the sets it holds.
    /// </summary>
    public List<FlashcardSet> LoadSets(BrimeVikCourse course, bool nullOnFailure = false)
    {
        try
        {
            string path = GetPath(course);
            if (!File.Exists(path))
            {
                return new();
            }
            return JsonSerializer.Deserialize<List<FlashcardSet>>(File.ReadAllText(path)) ?? new();
        }
        catch
        {
            return nullOnFailure ? null : new();
        }
    }

    // Saves (or replaces, if the set's id already exists) one flashcard set inside this course's
    // own file. Most-recently-saved sets surface first, same convention as the chat's session list.
    public void SaveSet(BrimeVikCourse course, FlashcardSet set)
    {
        var sets = LoadSets(course, nullOnFailure: true);
        if (sets == null)
        {
            return;
        }
        int existing = sets.FindIndex(s => s.Id == set.Id);
        if (existing >= 0)
        {
            sets[existing] = set;
        }
        else
        {
            // New sets go first, while replaced sets keep their position.
            sets.Insert(0, set);
        }
        WriteSets(course, sets);
    }

    // Records a finished attempt on one set of this course; a set not found in this course's file is ignored.
    public void RecordAttempt(BrimeVikCourse course, FlashcardSet set, int score, int total)
    {
        var sets = LoadSets(course, nullOnFailure: true);
        // Matches by Id only, whatever the set's Source.
        var match = sets?.FirstOrDefault(s => s.Id == set.Id);
        if (match == null)
        {
            return;
        }
        // The attempt is added to the freshly loaded copy, so the caller's set object is not
        // changed.
        match.Attempts.Add(new FlashcardAttempt { Score = score, Total = total, TakenAt = DateTime.Now });
        WriteSets(course, sets);
    }

    // Re-syncs this course's bundled flashcard sets with whatever the (possibly newer) downloaded
    // lesson plan now ships: adds new bundled sets, replaces existing ones, and drops any bundled set
    // the new version no longer includes - while crucially preserving each bundled set's own accumulated
    // Attempts history (earlier scores) across that replacement, and leaving this course's own
    // user-created sets completely untouched.
    public void SyncBundledSets(BrimeVikCourse course, List<FlashcardSet> newBundledSets)
    {
        var existing = LoadSets(course, nullOnFailure: true);
        if (existing == null)
        {
            return;
        }
        var newIds = newBundledSets.Select(s => s.Id).ToHashSet();

        // drop bundled sets this course's latest lesson plan version no longer includes at all
        existing.RemoveAll(s => s.Source == FlashcardSetSource.Bundled && !newIds.Contains(s.Id));

        foreach (var incoming in newBundledSets)
        {
            int match = existing.FindIndex(s => s.Source == FlashcardSetSource.Bundled && s.Id == incoming.Id);
            if (match >= 0)
            {
                // Carries the stored Attempts over and discards whatever the incoming set held.
                // New bundled sets are appended at the end, unlike SaveSet, which puts them first.
                incoming.Attempts = existing[match].Attempts;
                existing[match] = incoming;
            }
            else
            {
                existing.Add(incoming);
            }
        }

        WriteSets(course, existing);
    }

    public void DeleteAllSets(BrimeVikCourse course)
    {
        try
        {
            string path = GetPath(course);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
            // non-critical: a failed cleanup just leaves a stale file behind
        }
    }

    private void WriteSets(BrimeVikCourse course, List<FlashcardSet> sets)
    {
        try
        {
            // Needed before the first write. It does nothing if the folder exists.
            Directory.CreateDirectory(FolderPath);
            File.WriteAllText(GetPath(course), JsonSerializer.Serialize(sets));
        }
        catch
        {
            // non-critical: changes just won't survive a restart
        }
    }

    /// <summary>
    /// The file name comes from the course Id, so sets follow the Id, not the title.
    /// </summary>
    private static string GetPath(BrimeVikCourse course) => Path.Combine(FolderPath, course.Id + ".json");
}
