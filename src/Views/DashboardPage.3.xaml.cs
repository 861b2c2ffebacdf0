namespace BrimeVik.Views;

using BrimeVik.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

public partial class DashboardPage : ContentPage
{
    /// <summary>
    /// Item template for an assignment: title, course name and due date.
    /// </summary>
    private static DataTemplate CreateAssignmentTemplate() => new DataTemplate(() =>
    {
        // Each row's BindingContext is its Assignment, so these property paths resolve per item.
        var title = new Label();
        title.SetBinding(Label.TextProperty, nameof(Assignment.Title));

        var course = new Label();
        course.SetBinding(Label.TextProperty, nameof(Assignment.CourseName));

        var due = new Label();
        // Binds the preformatted display string, so the label never formats the date itself.
        due.SetBinding(Label.TextProperty, nameof(Assignment.DueDateDisplay));

        var layout = new VerticalStackLayout
        {
            Children = { title, course, due }
        };

        var tap = new TapGestureRecognizer();
        // "." binds the parameter to the row's own BindingContext, so a tap hands over the whole
        // Assignment rather than one of its fields.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        layout.GestureRecognizers.Add(tap);

        return layout;
    });
}
