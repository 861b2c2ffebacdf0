/*
 * Backs the Dashboard. Each time the page appears, a first start is sent to first run; otherwise
 * the model status and update checks start without being awaited, the imported-course cards are
 * rebuilt from their stored flashcard sets, and the Canvas feed is read into assignments and
 * per-course summaries. The feed read and the Refresh command share one path guarded by IsBusy, so
 * a refresh that overlaps another is dropped, not queued. Archiving and deleting change the course
 * store and then rebuild the cards, and the navigation commands pass the chosen assignment or
 * course to the next page as a named parameter.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BrimeVik.Helpers;
using BrimeVik.Models;
using BrimeVik.Services;
using BrimeVik.Views;

namespace BrimeVik.ViewModels;

public partial class DashboardViewModel : ObservableObject
{
    /// <summary>
    /// The same constant feeds both the footer label and the mail link, so the two cannot drift
    /// apart.
    /// </summary>
    private const string SupportEmail = "support@brimevik.example";
    private const string DonateUrl = "https://brimevik.example/donate";

    private readonly CanvasCalendarService _calendarService;
    private readonly SettingsService _settingsService;
    private readonly ModelProvisioningService _modelProvisioning;
    private readonly AppUpdateCheckService _updateCheck;
    private readonly BrimeVikCourseService _courseService;
    private readonly FlashcardSetStorageService _flashcardStorage;
    /// <summary>
    /// Set only when the update check finds a newer release; until then the upgrade command does
    /// nothing.
    /// </summary>
    private string? _upgradeUrl;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanRefreshSync))]
    private bool isBusy;

    [ObservableProperty]
    private string? statusMessage;

    [ObservableProperty]
    private bool isUpdateAvailable;

    [ObservableProperty]
    private string? latestVersionLabel;

    [ObservableProperty]
    private string? canvasCoursesEmptyMessage;

    public DashboardViewModel(
        CanvasCalendarService calendarService,
        SettingsService settingsService,
        ModelProvisioningService modelProvisioning,
        ModelStatusService modelStatus,
        AppUpdateCheckService updateCheck,
        BrimeVikCourseService courseService,
        FlashcardSetStorageService flashcardStorage)
    {
        _calendarService = calendarService;
        _settingsService = settingsService;
        _modelProvisioning = modelProvisioning;
        ModelStatus = modelStatus;
        _updateCheck = updateCheck;
        _courseService = courseService;
        _flashcardStorage = flashcardStorage;
    }

    public ModelStatusService ModelStatus { get; }

    public ObservableCollection<Assignment> Assignments { get; } = new();

    public ObservableCollection<CanvasCourseSummary> CanvasCourses { get; } = new();

    /// <summary>Imported courses that are not archived, with their card figures.</summary>
    public ObservableCollection<BrimeVikCourse> BrimeVikCourses { get; } = new();

    /// <summary>
    /// Reads settings directly and raises no change notice of its own, which is why
    /// OnAppearingAsync renotifies it, along with CanRefreshSync and ModelNameDisplay.
    /// </summary>
    public bool IsCanvasConfigured => _settingsService.CanvasIcalUrl != null;

    public bool CanRefreshSync => IsCanvasConfigured && !IsBusy;

    /// <summary>
    /// The time is stored in UTC and shown in local time, as month, day and a 12-hour clock.
    /// </summary>
    public string LastSyncedDisplay => _settingsService.LastSyncedAt is { } at
        ? $"Last synced {at.ToLocalTime():MMM d, h:mm tt}"
        : "Not synced yet";

    public string AppVersionString => $"BrimeVik v{AppInfo.VersionString}";

    public string SupportContactDisplay => $"Support: {SupportEmail}";

    public string ModelNameDisplay => _settingsService.ActiveModelId == null
        ? string.Empty
        : $"Model: {_modelProvisioning.GetActiveModel().DisplayName}";

    /// <summary>Asked before a course is deleted; true means the user confirmed.</summary>
    public event Func<string, Task<bool>>? DeleteCourseConfirmationRequested;

    /// <summary>
    /// Runs each time the Dashboard appears: the first start goes to first run; otherwise the
    /// model status, the update check, the course cards and the Canvas feed are brought up to date.
    /// </summary>
    public async Task OnAppearingAsync()
    {
        // An unset active model sends the user to first run, because both first-run choices set
        // one.
        if (_settingsService.ActiveModelId == null)
        {
            await Shell.Current.GoToAsync("//firstrun");
            return;
        }
        OnPropertyChanged(nameof(ModelNameDisplay));
        OnPropertyChanged(nameof(IsCanvasConfigured));
        OnPropertyChanged(nameof(CanRefreshSync));
        // The model status and the update check are not awaited, so the feed read below starts at
        // once; the update check sets its own properties when it finishes.
        _ = ModelStatus.StartAsync();
        RefreshCourses();
        _ = CheckForUpdateAsync();
        await RefreshAsync();
    }

    private async Task CheckForUpdateAsync()
    {
        var update = await _updateCheck.CheckForUpdateAsync();
        if (update == null)
            return;
        _upgradeUrl = update.Url;
        LatestVersionLabel = $"BrimeVik version {update.Version} is available.";
        IsUpdateAvailable = true;
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        var url = _settingsService.CanvasIcalUrl;
        // With no feed set, the lists are cleared and an empty-state message is shown, even while
        // a read is running, since nothing needs to be read.
        if (url == null)
        {
            Assignments.Clear();
            CanvasCourses.Clear();
            CanvasCoursesEmptyMessage = "Add your Canvas calendar feed in Settings to see your courses.";
            return;
        }
        // If a refresh is already running, this one returns at once; IsBusy also drives
        // CanRefreshSync for the button.
        if (IsBusy)
            return;

        IsBusy = true;
        StatusMessage = null;
        try
        {
            var assignments = await _calendarService.GetAssignmentsAsync(url);
            // The lists are replaced only after the feed has been read, so a failure keeps the
            // last good data and only sets StatusMessage.
            Assignments.Clear();
            foreach (var a in assignments)
                Assignments.Add(a);

            CanvasCourses.Clear();
            // Groups by course name, which is empty for summaries without a bracketed course.
            // Example: three assignments for one course, one of them undated, give a count of 3
            // and the earlier of the two dates, because Min skips the undated one.
            foreach (var group in assignments.GroupBy(a => a.CourseName).OrderBy(g => g.Key))
                CanvasCourses.Add(new CanvasCourseSummary
                {
                    CourseName = group.Key,
                    AssignmentCount = group.Count(),
                    NextDueDate = group.Min(a => a.DueDate),
                });
            CanvasCoursesEmptyMessage = CanvasCourses.Count == 0 ? "No upcoming assignments in your Canvas feed." : null;

            // Stamped only after a successful read; LastSyncedDisplay is renotified because it
            // reads settings.
            _settingsService.LastSyncedAt = DateTime.UtcNow;
            OnPropertyChanged(nameof(LastSyncedDisplay));
        }
        catch (Exception ex)
        {
            StatusMessage = $"Could not read the Canvas feed: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Rebuilds the course cards from the stored courses and their flashcard sets.
    /// </summary>
    public void RefreshCourses()
    {
        BrimeVikCourses.Clear();
        foreach (var course in _courseService.Courses.Where(c => !c.IsArchived))
        {
            var sets = _flashcardStorage.LoadSets(course);
            var attempted = sets.Where(s => s.LastAttempt != null).ToList();
            // The share of sets taken at least once: 3 of 4 sets gives 0.75, and a course with no
            // sets shows 0 rather than dividing by zero.
            course.CompletionProgress = sets.Count == 0 ? 0 : (double)attempted.Count / sets.Count;
            // The attempt with the latest TakenAt across all sets feeds the last-quiz line.
            var last = attempted.MaxBy(s => s.LastAttempt!.TakenAt);
            course.LastQuizDisplay = last == null
                ? "No quizzes taken yet"
                : $"Last quiz: {last.Name}, {last.LastScoreDisplay} on {last.LastTakenDisplay}";
            int notTaken = sets.Count - attempted.Count;
            course.NotTakenDisplay = notTaken == 0 ? "Every set taken" : $"{notTaken} set(s) not taken yet";
            course.StudyButtonText = attempted.Count == 0 ? "Begin Study" : "Continue Study";

            // Ribbons are counted in tier order, and tiers with no sets are left out, so the card
            // lists only ribbons that were earned.
            course.RibbonCounts.Clear();
            foreach (var ribbon in RibbonHelper.TierOrder(small: true))
            {
                int count = attempted.Count(s => s.RibbonImageSource == ribbon);
                if (count > 0)
                    course.RibbonCounts.Add(new RibbonCount(ribbon, count));
            }
            // The stored course objects are updated in place and added again after Clear, so the
            // collection refreshes every card.
            BrimeVikCourses.Add(course);
        }
    }

    [RelayCommand]
    private Task StudyAsync(Assignment assignment) =>
        Shell.Current.GoToAsync(nameof(StudySessionPage), new Dictionary<string, object> { ["Assignment"] = assignment });

    [RelayCommand]
    private Task ChatAsync() => Shell.Current.GoToAsync(nameof(ChatPage));

    [RelayCommand]
    private Task ImportCourseAsync() => Shell.Current.GoToAsync(nameof(ImportCoursePage));

    [RelayCommand]
    private Task OpenCourseAsync(BrimeVikCourse course) =>
        Shell.Current.GoToAsync(nameof(CourseDetailPage), new Dictionary<string, object> { ["BrimeVikCourse"] = course });

    [RelayCommand]
    private void ArchiveCourse(BrimeVikCourse course)
    {
        _courseService.Archive(course);
        RefreshCourses();
    }

    [RelayCommand]
    private async Task DeleteCourseAsync(BrimeVikCourse course)
    {
        // With no handler attached, the course is deleted without asking.
        if (DeleteCourseConfirmationRequested != null && !await DeleteCourseConfirmationRequested(course.Title))
            return;
        _courseService.Delete(course);
        RefreshCourses();
    }

    /// <summary>
    /// Does nothing until an update URL has been found.
    /// </summary>
    [RelayCommand]
    private Task OpenUpgradeAsync() =>
        _upgradeUrl == null ? Task.CompletedTask : Launcher.OpenAsync(new Uri(_upgradeUrl));

    [RelayCommand]
    private Task OpenSupportEmailAsync() => Launcher.OpenAsync(new Uri($"mailto:{SupportEmail}"));

    [RelayCommand]
    private Task OpenDonateAsync() => Launcher.OpenAsync(new Uri(DonateUrl));
}
