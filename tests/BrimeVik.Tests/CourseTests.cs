/*
 * Covers courses imported from the loopback lesson-plan library: reimport keeping attempts and
 * unarchiving, an unreadable library, the dashboard course card with archive and delete, and
 * course detail with generation and a quiz. Import opens the import screen, checks that the
 * catalogue lists World History, imports entry 1 and returns the single course the service then
 * holds. It therefore expects no course to be stored beforehand.
 */
using BrimeVik.Models;
using BrimeVik.Services;
using BrimeVik.ViewModels;

namespace BrimeVik.Tests;

public class CourseTests
{
    private static BrimeVikCourse Import(TestApp app)
    {
        var screen = app.Do("tap Import Course");
        Assert.Contains("World History", screen);
        // Entry 1 of the catalogue is the Biology 9 plan, as the title checked next shows.
        app.Do("tap Import 1");
        return app.Get<BrimeVikCourseService>().Courses.Single();
    }

    [Fact]
    public void ImportingStoresTheCourseAndItsSetsAndReimportKeepsAttemptsAndUnarchives()
    {
        var app = TestApp.Ready();
        var course = Import(app);
        var storage = app.Get<FlashcardSetStorageService>();
        Assert.Equal("Biology 9: Living Systems", course.Title);
        Assert.Equal(new[] { "bio9-cells-1", "bio9-photo-1" }, storage.LoadSets(course).Select(s => s.Id));

        // Records an attempt of 1 out of 2 on the first set before archiving the course.
        storage.RecordAttempt(course, storage.LoadSets(course)[0], 1, 2);
        app.Get<BrimeVikCourseService>().Archive(course);
        Assert.Contains("Imported", app.Do("tap Import again 1"));

        Assert.False(course.IsArchived);
        // The attempt made before the reimport is still there afterwards.
        Assert.Single(storage.LoadSets(course)[0].Attempts);
        // A new service built on the same storage reads the course back from disk.
        var stored = new BrimeVikCourseService(storage).Courses.Single();
        Assert.Equal(2, stored.LessonPlan.Sections.Count);
        Assert.Equal(QuestionType.TextEntry, stored.LessonPlan.Sections[0].FlashcardSets[0].Questions[1].Type);

        // A save leaves a course file that no longer parses as it is.
        var path = Path.Combine(TestApp.AppData, "flashcards", course.Id + ".json");
        // Cutting the file to 100 characters leaves JSON that no longer parses.
        File.WriteAllText(path, File.ReadAllText(path)[..100]);
        var truncated = File.ReadAllText(path);
        storage.SaveSet(course, new FlashcardSet { Name = "Mine" });
        // Saving a set leaves the damaged file byte for byte as it was.
        Assert.Equal(truncated, File.ReadAllText(path));
    }

    [Fact]
    public void ALibraryThatCannotBeReadShowsTheErrorAndChangesNothing()
    {
        var app = TestApp.Ready();
        var library = Environment.GetEnvironmentVariable("BRIMEVIK_LESSON_PLANS_URL");
        // The server has no such folder and answers 404. The variable is process-wide, so the
        // finally block restores it for the other tests.
        Environment.SetEnvironmentVariable("BRIMEVIK_LESSON_PLANS_URL", TestApp.Server.BaseUrl + "nowhere/");
        try
        {
            Assert.Contains("Could not read the lesson-plan library", app.Do("tap Import Course"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("BRIMEVIK_LESSON_PLANS_URL", library);
        }
        Assert.Empty(app.Get<BrimeVikCourseService>().Courses);
    }

    [Fact]
    public void TheCourseCardCountsSetsAndRibbonsAndArchiveAndDeleteRemoveIt()
    {
        var app = TestApp.Ready();
        var course = Import(app);
        var storage = app.Get<FlashcardSetStorageService>();
        // Back on the dashboard, the course card shows an untaken course: two sets, no quiz, Begin
        // Study.
        var screen = app.Do("back");
        Assert.Contains("No quizzes taken yet", screen);
        Assert.Contains("2 set(s) not taken yet", screen);
        Assert.Contains("[Begin Study]", screen);

        // A 2 out of 2 score on the second set.
        storage.RecordAttempt(course, storage.LoadSets(course)[1], 2, 2);
        var vm = app.OnUi(() => (DashboardViewModel)app.Host.CurrentPage!.BindingContext);
        // Recomputes the card on the UI thread. The lambda returns true only because OnUi wants a
        // value.
        app.OnUi(() => { vm.RefreshCourses(); return true; });
        // One of two sets taken gives 0.5, and the full score earns one gold ribbon.
        Assert.Equal(0.5, course.CompletionProgress);
        Assert.Equal(new[] { new RibbonCount("ribbon_gold_sm.png", 1) }, course.RibbonCounts);
        Assert.Equal("Continue Study", course.StudyButtonText);
        Assert.StartsWith("Last quiz: Photosynthesis basics, 2/2", course.LastQuizDisplay);

        // Archiving hides the card but keeps the course in the service.
        Assert.DoesNotContain("Biology 9", app.Do("tap Archive"));
        Assert.Contains(course, app.Get<BrimeVikCourseService>().Courses);

        // Reimporting unarchives the course so its card, and its Delete button, come back.
        app.Do("tap Import Course", "tap Import again 1", "back", "tap Delete");
        Assert.Contains("Biology 9", app.Answer("Cancel"));
        app.Do("tap Delete");
        Assert.DoesNotContain("Biology 9", app.Answer("Delete"));
        Assert.Empty(app.Get<BrimeVikCourseService>().Courses);
        // Deleting also removes the course's flashcard file.
        Assert.False(File.Exists(Path.Combine(TestApp.AppData, "flashcards", course.Id + ".json")));
    }

    [Fact]
    public void CourseDetailGroupsSetsGeneratesASetAndRecordsAQuiz()
    {
        var app = TestApp.Ready();
        var course = Import(app);
        var screen = app.Do("back", "tap Begin Study");
        Assert.Contains("== Biology 9: Living Systems ==", screen);
        Assert.Contains("• Mitochondria", screen);

        app.Do("tap Generate flashcards");
        // Generation runs in the background, so this waits until the new set's name is rendered.
        screen = app.WaitForScreen("Cells #1");
        var vm = app.OnUi(() => (CourseDetailViewModel)app.Host.CurrentPage!.BindingContext);
        // The generated set is listed ahead of the imported Cell basics set in the first section.
        Assert.Equal(new[] { "Cells #1", "Cell basics" }, vm.SectionGroups[0].Sets.Select(s => s.Name));
        Assert.Equal(2, vm.SectionGroups[0].Sets[0].Questions.Count);

        // Checking Nucleus and typing mitochondria answer both questions correctly, which gives
        // the 2/2 and the gold ribbon checked next.
        app.Do("tap Take quiz 2", "check Nucleus", "tap Submit", "tap Next", "type Type mitochondria", "tap Submit", "tap Next");
        Assert.Contains("Gold ribbon!", app.Screen.Render());
        screen = app.Do("back");
        Assert.Contains("2/2", screen);
        Assert.Equal(2, app.Get<FlashcardSetStorageService>().LoadSets(course).Single(s => s.Name == "Cell basics").LastAttempt!.Score);
    }
}
