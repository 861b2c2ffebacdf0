/*
 * Shows the course import screen and has its view model load asynchronously each time the page
 * appears.
 */
using BrimeVik.ViewModels;

namespace BrimeVik.Views;

public partial class ImportCoursePage : ContentPage
{
    private readonly ImportCourseViewModel _viewModel;

    public ImportCoursePage(ImportCourseViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = _viewModel = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.LoadAsync();
    }
}
