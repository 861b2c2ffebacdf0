/*
 * Builds the dashboard UI in code, binding banners, course lists, assignments and footer to the
 * view model's properties and commands.
 */
using BrimeVik.Controls;
using BrimeVik.Converters;
using BrimeVik.ViewModels;
using Microsoft.Maui.Layouts;

namespace BrimeVik.Views
{
    public partial class DashboardPage : ContentPage
    {
        public DashboardPage(DashboardViewModel vm)
        {
            InitializeComponent();
            // Set after the tree is built, so every binding created there resolves against this
            // view model.
            BindingContext = vm;
        }

        private async void OnSettingsClicked(object? sender, EventArgs e) =>
            await Shell.Current.GoToAsync(nameof(SettingsPage));

        private void InitializeComponent()
        {
            var inverseBoolConverter = new InverseBoolConverter();
            var objectNotNullConverter = new ObjectNotNullConverter();

            Root = this;
            Title = "Dashboard";
            Resources.Add("InverseBoolConverter", inverseBoolConverter);
            Resources.Add("ObjectNotNullConverter", objectNotNullConverter);

            var settingsItem = new ToolbarItem { Text = "Settings" };
            settingsItem.Clicked += OnSettingsClicked;
            ToolbarItems.Add(settingsItem);

            var rootGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection(
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Auto))
            };

            var scroll = new ScrollView();
            Grid.SetRow(scroll, 0);

            var mainStack = new VerticalStackLayout
            {
                Padding = new Thickness(16),
                Spacing = 12
            };

            // Model not downloaded banner
            var modelBanner = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star)),
                Padding = new Thickness(12)
            };
            modelBanner.SetDynamicResource(VisualElement.BackgroundColorProperty, "CardBackground");
            modelBanner.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("ModelStatus.HasStarted", converter: inverseBoolConverter));
            var modelBannerLabel = new Label
            {
                Text = "Study model not downloaded — set up in Settings.",
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(modelBannerLabel, 0);
            modelBanner.Children.Add(modelBannerLabel);
            mainStack.Children.Add(modelBanner);

            // Update banner
            var updateBanner = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
                Padding = new Thickness(12)
            };
            updateBanner.SetDynamicResource(VisualElement.BackgroundColorProperty, "CardBackground");
            updateBanner.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUpdateAvailable"));
            var latestVersionLabel = new Label { VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(latestVersionLabel, 0);
            latestVersionLabel.SetBinding(Label.TextProperty, new Binding("LatestVersionLabel"));
            updateBanner.Children.Add(latestVersionLabel);
            var upgradeButton = new Button { Text = "Upgrade" };
            Grid.SetColumn(upgradeButton, 1);
            upgradeButton.SetBinding(Button.CommandProperty, new Binding("OpenUpgradeCommand"));
            if (Application.Current?.Resources.TryGetValue("ChartSeries1", out var upgradeBackground) == true)
                upgradeButton.SetValue(VisualElement.BackgroundColorProperty, upgradeBackground);
            upgradeButton.SetDynamicResource(Button.TextColorProperty, "TextPrimary");
            updateBanner.Children.Add(upgradeButton);
            mainStack.Children.Add(updateBanner);

            // Sync bar
            var syncBar = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)),
                Padding = new Thickness(12)
            };
            syncBar.SetDynamicResource(VisualElement.BackgroundColorProperty, "CardBackground");
            syncBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCanvasConfigured"));
            var lastSyncedLabel = new Label { VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(lastSyncedLabel, 0);
            lastSyncedLabel.SetBinding(Label.TextProperty, new Binding("LastSyncedDisplay"));
            syncBar.Children.Add(lastSyncedLabel);
            var refreshButton = new Button { Text = "Refresh" };
            Grid.SetColumn(refreshButton, 1);
            refreshButton.SetBinding(Button.CommandProperty, new Binding("RefreshCommand"));
            refreshButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanRefreshSync"));
            syncBar.Children.Add(refreshButton);
            var settingsButton = new Button { Text = "⚙" };
            Grid.SetColumn(settingsButton, 2);
            settingsButton.Clicked += OnSettingsClicked;
            syncBar.Children.Add(settingsButton);
            mainStack.Children.Add(syncBar);

            // Chat card
            var chatCard = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)),
                Padding = new Thickness(12)
            };
            chatCard.SetDynamicResource(VisualElement.BackgroundColorProperty, "CardBackground");
            chatCard.SetBinding(VisualElement.IsVisibleProperty, new Binding("ModelStatus.HasStarted"));
            var chatInfo = new VerticalStackLayout { Spacing = 2 };
            Grid.SetColumn(chatInfo, 0);
            chatInfo.Children.Add(new Label { Text = "Owl Chat", FontAttributes = FontAttributes.Bold });
            var modelStatusLabel = new Label { FontSize = 12 };
            modelStatusLabel.SetBinding(Label.TextProperty, new Binding("ModelStatus.StatusMessage"));
            modelStatusLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            chatInfo.Children.Add(modelStatusLabel);
            chatCard.Children.Add(chatInfo);
            var modelLoadingIndicator = new ActivityIndicator { VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(modelLoadingIndicator, 1);
            modelLoadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty,
                new Binding("ModelStatus.CanUseModel", converter: inverseBoolConverter));
            modelLoadingIndicator.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("ModelStatus.CanUseModel", converter: inverseBoolConverter));
            chatCard.Children.Add(modelLoadingIndicator);
            var askButton = new Button { Text = "Ask Owl" };
            Grid.SetColumn(askButton, 2);
            askButton.SetBinding(Button.CommandProperty, new Binding("ChatCommand"));
            askButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("ModelStatus.CanUseModel"));
            chatCard.Children.Add(askButton);
            mainStack.Children.Add(chatCard);

            // Status message
            var statusLabel = new Label();
            statusLabel.SetBinding(Label.TextProperty, new Binding("StatusMessage"));
            statusLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            statusLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("StatusMessage", converter: objectNotNullConverter));
            mainStack.Children.Add(statusLabel);

            // Canvas courses
            var canvasSection = new VerticalStackLayout { Spacing = 8 };
            canvasSection.Children.Add(new Label
            {
                Text = "Canvas Courses",
                FontAttributes = FontAttributes.Bold,
                FontSize = 16
            });
            var canvasEmptyLabel = new Label();
            canvasEmptyLabel.SetBinding(Label.TextProperty, new Binding("CanvasCoursesEmptyMessage"));
            canvasEmptyLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            canvasEmptyLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("CanvasCoursesEmptyMessage", converter: objectNotNullConverter));
            canvasSection.Children.Add(canvasEmptyLabel);
            var canvasCourses = new FlexLayout
            {
                Direction = FlexDirection.Row,
                Wrap = FlexWrap.Wrap,
                JustifyContent = FlexJustify.Start
            };
            canvasCourses.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("CanvasCourses"));
            var canvasCourseTemplate = new CanvasCourseTemplateLoader { root = this };
            canvasCourses.SetValue(BindableLayout.ItemTemplateProperty,
                new DataTemplate(canvasCourseTemplate.LoadDataTemplate));
            canvasSection.Children.Add(canvasCourses);
            mainStack.Children.Add(canvasSection);

            // Imported courses
            var coursesSection = new VerticalStackLayout { Spacing = 8 };
            var coursesHeader = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto))
            };
            var coursesTitle = new Label
            {
                Text = "BrimeVik Courses",
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(coursesTitle, 0);
            coursesHeader.Children.Add(coursesTitle);
            var importButton = new Button { Text = "Import Course" };
            Grid.SetColumn(importButton, 1);
            importButton.SetBinding(Button.CommandProperty, new Binding("ImportCourseCommand"));
            coursesHeader.Children.Add(importButton);
            coursesSection.Children.Add(coursesHeader);
            var courseCards = new ResponsiveCardLayout();
            courseCards.SetValue(ResponsiveCardLayout.MinItemWidthProperty, 340d);
            courseCards.SetValue(ResponsiveCardLayout.MaxItemWidthProperty, 550d);
            courseCards.SetValue(ResponsiveCardLayout.SpacingProperty, 8d);
            courseCards.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("BrimeVikCourses"));
            var courseCardTemplate = new CourseCardTemplateLoader { root = this };
            courseCards.SetValue(BindableLayout.ItemTemplateProperty,
                new DataTemplate(courseCardTemplate.LoadDataTemplate));
            coursesSection.Children.Add(courseCards);
            mainStack.Children.Add(coursesSection);

            // Assignments
            var assignmentsRefresh = new RefreshView();
            assignmentsRefresh.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsBusy"));
            assignmentsRefresh.SetBinding(RefreshView.CommandProperty, new Binding("RefreshCommand"));
            var assignmentsView = new CollectionView();
            assignmentsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Assignments"));
            var assignmentTemplate = new AssignmentTemplateLoader { root = this };
            assignmentsView.SetValue(ItemsView.ItemTemplateProperty,
                new DataTemplate(assignmentTemplate.LoadDataTemplate));
            assignmentsRefresh.Content = assignmentsView;
            mainStack.Children.Add(assignmentsRefresh);

            scroll.Content = mainStack;
            rootGrid.Children.Add(scroll);

            // Footer
            var footer = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)),
                ColumnSpacing = 12,
                Padding = new Thickness(16, 8)
            };
            Grid.SetRow(footer, 1);
            footer.SetDynamicResource(VisualElement.BackgroundColorProperty, "CardBackground");
            var footerInfo = new FlexLayout
            {
                Direction = FlexDirection.Row,
                Wrap = FlexWrap.Wrap,
                AlignItems = FlexAlignItems.Center,
                JustifyContent = FlexJustify.Start,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(footerInfo, 0);
            var versionLabel = new Label { FontSize = 12, Margin = new Thickness(0, 0, 12, 4) };
            versionLabel.SetBinding(Label.TextProperty, new Binding("AppVersionString"));
            versionLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            footerInfo.Children.Add(versionLabel);
            var supportLabel = new Label { FontSize = 12, Margin = new Thickness(0, 0, 12, 4) };
            supportLabel.SetBinding(Label.TextProperty, new Binding("SupportContactDisplay"));
            supportLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            var supportTap = new TapGestureRecognizer();
            supportTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenSupportEmailCommand"));
            supportLabel.GestureRecognizers.Add(supportTap);
            footerInfo.Children.Add(supportLabel);
            var modelNameLabel = new Label { FontSize = 12, Margin = new Thickness(0, 0, 12, 4) };
            modelNameLabel.SetBinding(Label.TextProperty, new Binding("ModelNameDisplay"));
            modelNameLabel.SetDynamicResource(Label.TextColorProperty, "TextSecondary");
            modelNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ModelStatus.HasStarted"));
            footerInfo.Children.Add(modelNameLabel);
            footer.Children.Add(footerInfo);
            var donateButton = new Button { Text = "Donate", VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(donateButton, 1);
            donateButton.SetBinding(Button.CommandProperty, new Binding("OpenDonateCommand"));
            footer.Children.Add(donateButton);
            rootGrid.Children.Add(footer);

            Content = rootGrid;
        }
    }
}
