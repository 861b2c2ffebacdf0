using BrimeVik.Models;
using Microsoft.Maui.Controls;

namespace BrimeVik.Views
{
    public partial class DashboardPage : ContentPage
    {
        // One assignment row: title, course and due date on the left, a study button on the right.
        private DataTemplate CreateAssignmentTemplate()
        {
            // The factory runs once per row, so each row gets its own controls.
            return new DataTemplate(() =>
            {
                var title = new Label { FontAttributes = FontAttributes.Bold };
                Grid.SetRow(title, 0);
                Grid.SetColumn(title, 0);
                title.SetBinding(Label.TextProperty, new Binding("Title"));

                var course = new Label { FontSize = 12 };
                Grid.SetRow(course, 1);
                Grid.SetColumn(course, 0);
                course.SetBinding(Label.TextProperty, new Binding("CourseName"));
                // A dynamic resource so the colour follows later changes to "TextSecondary", such
                // as a theme switch.
                course.SetDynamicResource(Label.TextColorProperty, "TextSecondary");

                var dueDate = new Label
                {
                    FontSize = 12,
                    Margin   = new Thickness(0, 16, 0, 0),
                };
                Grid.SetRow(dueDate, 1);
                // Course and due date share the same cell; the 16 top margin pushes the due date
                // below the 12-point course line, so a larger course font would make them overlap.
                Grid.SetColumn(dueDate, 0);
                dueDate.SetBinding(Label.TextProperty, new Binding("DueDateDisplay"));
                dueDate.SetDynamicResource(Label.TextColorProperty, "TextSecondary");

                var button = new Button { Text = "Study" };
                Grid.SetRow(button, 0);
                // Spanning both rows keeps the button beside the whole text block rather than only
                // the title.
                Grid.SetRowSpan(button, 2);
                Grid.SetColumn(button, 1);
                // The row's own BindingContext is the assignment, so the page-level command is
                // reached through Root's BindingContext instead.
                button.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.StudyCommand", source: Root));
                // "." passes the whole assignment item to StudyCommand, not one of its properties.
                button.SetBinding(Button.CommandParameterProperty, new Binding("."));
                button.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("BindingContext.ModelStatus.CanUseModel", source: Root));

                var grid = new Grid
                {
                    Padding = new Thickness(12),
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto),
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition(GridLength.Auto),
                        new RowDefinition(GridLength.Auto),
                    },
                };
                grid.Children.Add(title);
                grid.Children.Add(course);
                grid.Children.Add(dueDate);
                grid.Children.Add(button);

                return grid;
            });
        }
    }
}
