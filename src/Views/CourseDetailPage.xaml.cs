/*
 * Shows one course through CourseDetailViewModel. Shell sets BrimeVikCourse from the navigation
 * query, and each appearance loads it into the view model. The view model's quiz request opens
 * StudySessionPage, passing the course and set as navigation parameters.
 */
using BrimeVik.Models;
using BrimeVik.ViewModels;

namespace BrimeVik.Views;

[QueryProperty(nameof(BrimeVikCourse), "BrimeVikCourse")]
public partial class CourseDetailPage : ContentPage
{
    private readonly CourseDetailViewModel _viewModel;

    public BrimeVikCourse BrimeVikCourse { get; set; }

    public CourseDetailPage(CourseDetailViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
        _viewModel.TakeQuizRequested += OnTakeQuizRequested;
    }

    /// <summary>
    /// Reloads on every appearance, so scores from a quiz just taken show on return.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Nothing loads until Shell has set the course from the query.
        if (BrimeVikCourse != null)
            _viewModel.Load(BrimeVikCourse);
    }

    private async void OnTakeQuizRequested(BrimeVikCourse course, FlashcardSet set) =>
        await Shell.Current.GoToAsync(nameof(StudySessionPage), new Dictionary<string, object>
        {
            ["BrimeVikCourse"] = course,
            ["FlashcardSet"] = set,
        });
}
