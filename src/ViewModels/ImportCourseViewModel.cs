/*
 * Loads the library index and pairs each listing with whether the course store already has it
 * imported, then imports a chosen listing through the course store and marks its row. Loading and
 * importing share IsBusy. An import started while busy is ignored, and any failure becomes
 * ErrorMessage instead of escaping.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BrimeVik.Models;
using BrimeVik.Services;

namespace BrimeVik.ViewModels;

/// <summary>
/// The lesson-plan library's index, each listing marked when it is already on this device.
/// </summary>
public partial class ImportCourseViewModel : ObservableObject
{
    private readonly LessonPlanCatalogService _catalog;
    private readonly BrimeVikCourseService _courseService;

    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    private string? errorMessage;

    [ObservableProperty]
    private string? statusMessage;

    public ImportCourseViewModel(LessonPlanCatalogService catalog, BrimeVikCourseService courseService)
    {
        _catalog = catalog;
        _courseService = courseService;
    }

    public ObservableCollection<CourseListingRow> Listings { get; } = new();

    /// <summary>
    /// Listings is cleared only once the index has arrived, so a failed read keeps the rows already
    /// shown.
    /// </summary>
    public async Task LoadAsync()
    {
        IsBusy = true;
        ErrorMessage = null;
        try
        {
            var index = await _catalog.GetIndexAsync();
            Listings.Clear();
            foreach (var listing in index)
                Listings.Add(new CourseListingRow(listing, _courseService.FindImported(listing) != null));
        }
        catch (Exception ex)
        {
            ErrorMessage = "Could not read the lesson-plan library: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task ImportAsync(CourseListingRow row)
    {
        if (IsBusy)
            return;
        IsBusy = true;
        ErrorMessage = null;
        try
        {
            var course = await _courseService.ImportAsync(row.Listing, _catalog);
            // Records are immutable, so the row is swapped for a copy flagged as imported;
            // assigning the slot raises a replace notice, and the button text switches to Import
            // again.
            Listings[Listings.IndexOf(row)] = row with { IsImported = true };
            StatusMessage = $"Imported {course.Title}.";
        }
        catch (Exception ex)
        {
            ErrorMessage = "Could not import the course: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }
}

/// <summary>One library listing and whether it is already imported.</summary>
public record CourseListingRow(BrimeVikCourseListing Listing, bool IsImported)
{
    public string Course => Listing.Course;
    public string Detail => $"{Listing.Subject} · Grade {Listing.GradeLevel}";
    /// <summary>
    /// Importing again stays possible; the label only tells the user the course is already here.
    /// </summary>
    public string ImportButtonText => IsImported ? "Import again" : "Import";
}
