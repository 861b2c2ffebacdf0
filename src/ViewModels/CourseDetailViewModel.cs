/*
 * Backs a course detail screen. Load takes a course, reads its stored flashcard sets and sorts
 * them into per-section groups. GenerateFlashcardsForSectionAsync asks the tutor service for
 * questions on one section, saves them as a new set, puts that set at the front of FlashcardSets
 * and rebuilds the groups. While generating, a timer updates the elapsed seconds shown in
 * StatusText. Changes in the shared model status service are passed on as change notifications,
 * and TakeQuiz hands the chosen set out through an event. Both commands do nothing until Load has
 * set Course.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BrimeVik.Helpers;
using BrimeVik.Models;
using BrimeVik.Services;
using System.Collections.ObjectModel;

namespace BrimeVik.ViewModels;

public partial class CourseDetailViewModel : ObservableObject
{
    private readonly LocalTutorService _tutorService;
    private readonly FlashcardSetStorageService _flashcardStorage;
    private readonly ModelProvisioningService _modelProvisioning;
    private readonly ModelStatusService _modelStatus;

    [ObservableProperty]
    private BrimeVikCourse course;
    /// <summary>
    /// CanGenerateFlashcards, StatusText and IsWorking are computed properties, so bindings only
    /// refresh them when the attributes raise notifications for them on every IsBusy change.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanGenerateFlashcards))]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(IsWorking))]
    private bool isBusy;
    [ObservableProperty]
    private string loadError;

    // Seconds elapsed while the current section's flashcards are being generated. Stops updating
    // the moment generation finishes (or fails).
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    private double generatingSeconds;

    // Which section is currently being generated for. Null when not busy.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    private string generatingSectionTitle;

    /// <summary>
    /// Ticks every 100 ms, but only between Start and Stop in the generate command.
    /// </summary>
    private readonly System.Timers.Timer _generatingTimer;
    private DateTime _generatingStartedAt;

    public ModelStatusService ModelStatus => _modelStatus;
    public bool CanGenerateFlashcards => !IsBusy && _modelStatus.CanUseModel;
    public bool IsWorking => !_modelStatus.CanUseModel || IsBusy;

    /// <summary>
    /// Busy status wins over the model's own message; "Ready" shows only when idle and the model is
    /// usable.
    /// </summary>
    public string StatusText =>
        IsBusy ? $"Generating flashcards for \"{GeneratingSectionTitle}\"… {GeneratingSeconds:0.0}s"
        : !_modelStatus.CanUseModel ? _modelStatus.StatusMessage
        : "Ready";

    public CourseDetailViewModel(
        LocalTutorService tutorService,
        FlashcardSetStorageService flashcardStorage,
        ModelProvisioningService modelProvisioning,
        ModelStatusService modelStatus)
    {
        _tutorService = tutorService;
        _flashcardStorage = flashcardStorage;
        _modelProvisioning = modelProvisioning;
        _modelStatus = modelStatus;

        _generatingTimer = new System.Timers.Timer(100);
        // Elapsed is raised off the UI thread, so the bound property is set on the main thread.
        // The result is rounded to tenths, so 2.347 s shows as 2.3.
        _generatingTimer.Elapsed += (_, _) => MainThread.BeginInvokeOnMainThread(() =>
        {
            GeneratingSeconds = Math.Round((DateTime.Now - _generatingStartedAt).TotalSeconds, 1);
        });
        
        // The derived properties read _modelStatus, so without this forwarding they would stay
        // stale when the model becomes usable or its message changes.
        _modelStatus.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(ModelStatusService.State) or nameof(ModelStatusService.StatusMessage))
            {
                OnPropertyChanged(nameof(CanGenerateFlashcards));
                OnPropertyChanged(nameof(StatusText));
                OnPropertyChanged(nameof(IsWorking));
            }
        };
    }

    public ObservableCollection<FlashcardSet> FlashcardSets { get; } = new();

    // Flashcard sets grouped under their lesson plan section.
    public ObservableCollection<SectionFlashcardGroup> SectionGroups { get; } = new();

    [RelayCommand]
    private async Task GenerateFlashcardsForSectionAsync(LessonPlanSection section)
    {
        // A second tap while a set is generating returns here, so only one generation runs at a
        // time.
        if (Course == null || IsBusy || !_modelStatus.CanUseModel) return;

        IsBusy = true;
        LoadError = null;
        GeneratingSectionTitle = section.Title;
        // The start time is set before the timer starts, so the first tick measures from this
        // point.
        _generatingStartedAt = DateTime.Now;
        GeneratingSeconds = 0;
        _generatingTimer.Start();
        try
        {
            var questions = await _tutorService.GenerateFlashcardsAsync(Course, section);
            var set = new FlashcardSet
            {
                Name = NextSetName(section.Title),
                SectionTitle = section.Title,
                Source = FlashcardSetSource.Generated,
                GeneratedByModel = _modelProvisioning.GetActiveModel().FileName,
                CreatedAt = DateTime.Now,
                Questions = questions,
            };
            _flashcardStorage.SaveSet(Course, set);
            // Newest set goes first. The groups hold their own collections, so they must be
            // rebuilt to show it.
            FlashcardSets.Insert(0, set);
            RebuildSectionGroups();
        }
        catch (Exception ex)
        {
            // On failure nothing is saved or added, and the message is exposed through LoadError.
            LoadError = "Could not generate flashcards: " + ex.Message;
        }
        finally
        {
            // Runs on success and failure alike. GeneratingSeconds keeps its last value, while the
            // title is cleared.
            _generatingTimer.Stop();
            IsBusy = false;
            GeneratingSectionTitle = null;
        }
    }

    // "Introduction #1", "Introduction #2", ... within one section.
    private string NextSetName(string sectionTitle)
    {
        // With sets "Intro #1", "Intro #3" and "Intro #x", the parsed numbers are 1, 3 and 0,
        // giving "Intro #4". With no matches, DefaultIfEmpty yields 0 and the name is "Intro #1".
        var prefix = sectionTitle + " #";
        int max = FlashcardSets
            .Where(s => s.Name.StartsWith(prefix, StringComparison.Ordinal))
            .Select(s => int.TryParse(s.Name.AsSpan(prefix.Length), out var n) ? n : 0)
            .DefaultIfEmpty(0)
            .Max();
        return prefix + (max + 1);
    }

    public event Action<BrimeVikCourse, FlashcardSet> TakeQuizRequested;

    [RelayCommand]
    private void TakeQuiz(FlashcardSet set)
    {
        if (Course != null)
            TakeQuizRequested?.Invoke(Course, set);
    }

    private void RebuildSectionGroups()
    {
        SectionGroups.Clear();
        if (Course == null) return;

        // Sets match sections by exact title and keep their FlashcardSets order. Matched sets are
        // removed, so if two sections share a title, only the first receives the sets.
        var remaining = FlashcardSets.ToList();
        foreach (var section in Course.LessonPlan.Sections)
        {
            var group = new SectionFlashcardGroup(section);
            foreach (var set in remaining.Where(s => s.SectionTitle == section.Title))
                group.Sets.Add(set);
            remaining.RemoveAll(s => s.SectionTitle == section.Title);
            SectionGroups.Add(group);
        }

        // Anything not tied to a known section still gets shown.
        if (remaining.Count > 0)
        {
            // Sets whose title matches no section go into a made-up "Other" section appended last.
            var other = new SectionFlashcardGroup(new LessonPlanSection { Title = "Other" });
            foreach (var set in remaining) other.Sets.Add(set);
            SectionGroups.Add(other);
        }
    }
    public void Load(BrimeVikCourse courseToShow)
    {
        // Replaces any previously loaded sets rather than merging with them.
        Course = courseToShow;
        FlashcardSets.Clear();
        foreach (var set in _flashcardStorage.LoadSets(courseToShow))
            FlashcardSets.Add(set);
        RebuildSectionGroups();
    }
}

public class SectionFlashcardGroup
{
    public SectionFlashcardGroup(LessonPlanSection section)
    {
        Section = section;
    }

    public LessonPlanSection Section { get; }
    public ObservableCollection<FlashcardSet> Sets { get; } = new();

    public bool HasAnyAttempt => Sets.Any(s => s.LastAttempt is not null);

    public int PercentCorrect
    {
        get
        {
            int got = Sets.Sum(s => s.LastAttempt?.Score ?? 0);
            // An unattempted set adds nothing to the score but its full question count to the
            // total. For example, 8/10 on one set plus an untried 5-question set gives 8/15, which
            // is 53. A total of 0 returns 0.
            int total = Sets.Sum(s => s.LastAttempt?.Total ?? s.Questions.Count);
            return total > 0 ? (int)Math.Round(got * 100.0 / total) : 0;
        }
    }

    /// <summary>
    /// Null when no set in the group has an attempt, so no ribbon is shown.
    /// </summary>
    public string RibbonImageSource => HasAnyAttempt
        ? RibbonHelper.GetImageSource(PercentCorrect, small: true)
        : null;
}
