/*
 * Shows a study session whose course, flashcard set or assignment arrive as navigation query
 * parameters, loading the view model on each appearance and passing it radio-button answers.
 */
using BrimeVik.ViewModels;
using BrimeVik.Models;

namespace BrimeVik.Views;

[QueryProperty(nameof(Assignment), "Assignment")]
[QueryProperty(nameof(BrimeVikCourse), "BrimeVikCourse")]
[QueryProperty(nameof(FlashcardSet), "FlashcardSet")]
public partial class StudySessionPage : ContentPage
{
    private readonly StudySessionViewModel _viewModel;

    public Assignment Assignment { get; set; }

    public BrimeVikCourse BrimeVikCourse { get; set; }

    public FlashcardSet FlashcardSet { get; set; }

    public StudySessionPage(StudySessionViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // A course with a set wins over an assignment; with neither, nothing loads.
        if (BrimeVikCourse != null && FlashcardSet != null)
            _viewModel.LoadFromSet(BrimeVikCourse, FlashcardSet);
        else if (Assignment != null)
            await _viewModel.LoadAsync(Assignment);
    }

    private void OnChoiceCheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Unchecking the previous choice is ignored, so only the newly checked string choice
        // becomes the answer.
        if (e.Value && (sender as RadioButton)?.Content is string choice)
            _viewModel.SelectedOrTypedAnswer = choice;
    }
}
