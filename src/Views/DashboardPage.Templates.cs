/*
 * Builds the dashboard's list rows and cards in code and ties the page's appearance to its view
 * model. OnAppearing attaches the delete-confirmation handler before it awaits the view model's
 * loading, and OnDisappearing detaches it, so the alert can only be requested while the page is
 * shown. Each row or card binds its text to the item in its own binding context. Its buttons reach
 * view-model commands through a binding whose source is the page, and they pass the item as the
 * parameter. The assignment and course-card loaders need root set before LoadDataTemplate runs.
 */
using BrimeVik.Models;
using BrimeVik.ViewModels;
using Microsoft.Maui.Controls;

namespace BrimeVik.Views
{
    public partial class DashboardPage : ContentPage
    {
        /// <summary>
        /// The page itself, so row templates can reach the page's view model.
        /// </summary>
        public DashboardPage Root { get; private set; }

        /// <summary>
        /// This is a hard cast, so a BindingContext of any other type throws. A null context casts
        /// to null and then fails when the lifecycle methods use it, so the view model must be set
        /// before the page appears.
        /// </summary>
        private DashboardViewModel ViewModel => (DashboardViewModel)BindingContext;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed once per appearance and dropped on disappearance, like SettingsPage's
            // model-delete alert.
            ViewModel.DeleteCourseConfirmationRequested += ConfirmDeleteCourse;
            // The handler is attached before this await, so it is already in place while
            // OnAppearingAsync runs. Because the override is async void, the page lifecycle does
            // not wait for loading to finish.
            await ViewModel.OnAppearingAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removing the same method group cancels one matching += from OnAppearing.
            ViewModel.DeleteCourseConfirmationRequested -= ConfirmDeleteCourse;
        }

        /// <summary>
        /// The task resolves true when the user taps Delete and false on Cancel. The course title
        /// is placed in the alert's heading.
        /// </summary>
        private Task<bool> ConfirmDeleteCourse(string title) =>
            DisplayAlert($"Delete {title}?", "Its flashcard sets and scores are removed too.", "Delete", "Cancel");

        // One assignment row: title, course and due date on the left, a study button on the right.
        internal DataTemplate CreateAssignmentTemplate()
        {
            // The factory runs for each realized row, so every row gets its own controls and
            // bindings.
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
                course.SetDynamicResource(Label.TextColorProperty, "TextSecondary");

                // The due date shares row 1, column 0 with the course label. The 16-unit top
                // margin moves it down so it does not draw over the course text.
                var dueDate = new Label
                {
                    FontSize = 12,
                    Margin   = new Thickness(0, 16, 0, 0),
                };
                Grid.SetRow(dueDate, 1);
                Grid.SetColumn(dueDate, 0);
                dueDate.SetBinding(Label.TextProperty, new Binding("DueDateDisplay"));
                dueDate.SetDynamicResource(Label.TextColorProperty, "TextSecondary");

                var button = new Button { Text = "Study" };
                Grid.SetRow(button, 0);
                // Spanning both rows keeps the button beside all three labels. The Auto column
                // sizes to the button, and the Star column gives the labels the remaining width.
                Grid.SetRowSpan(button, 2);
                Grid.SetColumn(button, 1);
                // The row's BindingContext is the assignment item, so the command is read from the
                // page's BindingContext instead. Binding "." then passes that item as the
                // parameter.
                button.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.StudyCommand", source: Root));
                button.SetBinding(Button.CommandParameterProperty, new Binding("."));
                // The Study button is disabled whenever the view model reports that the model
                // cannot be used.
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

    /// <summary>One Canvas course card: its name and the next due date.</summary>
    internal class CanvasCourseTemplateLoader
    {
        public DashboardPage root;

        /// <summary>
        /// Each call returns a new card. The right and bottom margins of 8 space it from
        /// neighbouring cards.
        /// </summary>
        public View LoadDataTemplate()
        {
            var name = new Label { FontAttributes = FontAttributes.Bold };
            name.SetBinding(Label.TextProperty, new Binding(nameof(CanvasCourseSummary.CourseName)));
            var next = new Label { FontSize = 12 };
            next.SetBinding(Label.TextProperty, new Binding(nameof(CanvasCourseSummary.NextDueDisplay)));
            next.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            var card = new VerticalStackLayout { Padding = new Thickness(12), Margin = new Thickness(0, 0, 8, 8), Children = { name, next } };
            card.SetDynamicResource(VisualElement.BackgroundColorProperty, "CardBackground");
            return card;
        }
    }

    /// <summary>One assignment row, built by the page's own assignment template.</summary>
    internal class AssignmentTemplateLoader
    {
        public DashboardPage root;

        /// <summary>
        /// The template is built and its content created at once, giving one fresh assignment row
        /// per call. This throws if root was never set.
        /// </summary>
        public View LoadDataTemplate() => (View)root.CreateAssignmentTemplate().CreateContent();
    }

    /// <summary>
    /// One imported course card: title, subject and grade, progress, last quiz, sets not taken,
    /// ribbon counts, and the study, archive and delete buttons.
    /// </summary>
    internal class CourseCardTemplateLoader
    {
        public DashboardPage root;

        public View LoadDataTemplate()
        {
            var title = new Label { FontAttributes = FontAttributes.Bold, FontSize = 16 };
            title.SetBinding(Label.TextProperty, new Binding(nameof(BrimeVikCourse.Title)));
            var subject = new Label { FontSize = 12 };
            // Subject and grade level are joined into one line, for example Math and 7 become
            // "Math · Grade 7".
            subject.SetBinding(Label.TextProperty, new MultiBinding
            {
                Bindings = { new Binding(nameof(BrimeVikCourse.Subject)), new Binding(nameof(BrimeVikCourse.GradeLevel)) },
                StringFormat = "{0} · Grade {1}",
            });
            subject.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            var progress = new ProgressBar();
            // ProgressBar works on a 0 to 1 range, so CompletionProgress is shown as a fraction,
            // for example 0.4 fills 40% of the bar.
            progress.SetBinding(ProgressBar.ProgressProperty, new Binding(nameof(BrimeVikCourse.CompletionProgress)));
            var lastQuiz = new Label { FontSize = 12 };
            lastQuiz.SetBinding(Label.TextProperty, new Binding(nameof(BrimeVikCourse.LastQuizDisplay)));
            var notTaken = new Label { FontSize = 12 };
            notTaken.SetBinding(Label.TextProperty, new Binding(nameof(BrimeVikCourse.NotTakenDisplay)));
            notTaken.SetDynamicResource(Label.TextColorProperty, "TextSecondary");

            var ribbons = new HorizontalStackLayout { Spacing = 8 };
            // BindableLayout creates one child for each entry in RibbonCounts, using the template
            // below.
            ribbons.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(nameof(BrimeVikCourse.RibbonCounts)));
            BindableLayout.SetItemTemplate(ribbons, new DataTemplate(() =>
            {
                var image = new Image { WidthRequest = 24, HeightRequest = 24 };
                image.SetBinding(Image.SourceProperty, new Binding(nameof(RibbonCount.ImageSource)));
                var count = new Label { VerticalOptions = LayoutOptions.Center };
                // A count of 3 displays as "×3" next to its ribbon image.
                count.SetBinding(Label.TextProperty, new Binding(nameof(RibbonCount.Count), stringFormat: "×{0}"));
                return new HorizontalStackLayout { Spacing = 2, Children = { image, count } };
            }));

            var study = new Button();
            study.SetBinding(Button.TextProperty, new Binding(nameof(BrimeVikCourse.StudyButtonText)));
            // As in the assignment row, the command comes from the page's view model and the
            // course item is the parameter.
            study.SetBinding(Button.CommandProperty, new Binding("BindingContext.OpenCourseCommand", source: root));
            study.SetBinding(Button.CommandParameterProperty, new Binding("."));
            var archive = new Button { Text = "Archive" };
            archive.SetBinding(Button.CommandProperty, new Binding("BindingContext.ArchiveCourseCommand", source: root));
            archive.SetBinding(Button.CommandParameterProperty, new Binding("."));
            var delete = new Button { Text = "Delete" };
            delete.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteCourseCommand", source: root));
            delete.SetBinding(Button.CommandParameterProperty, new Binding("."));

            // The nested horizontal stack keeps the study, archive and delete buttons on one line
            // at the bottom of the card.
            var card = new VerticalStackLayout
            {
                Padding = new Thickness(12),
                Spacing = 6,
                Children = { title, subject, progress, lastQuiz, notTaken, ribbons,
                    new HorizontalStackLayout { Spacing = 8, Children = { study, archive, delete } } },
            };
            card.SetDynamicResource(VisualElement.BackgroundColorProperty, "CardBackground");
            return card;
        }
    }
}
