/*
 * Registers six detail pages as Shell routes keyed by their class names, so navigation can push
 * them by name even though they are not part of the shell's visible structure.
 */
using BrimeVik.Views;
using Microsoft.Maui.Controls;

namespace BrimeVik {
    public partial class AppShell : Shell {
        public AppShell() {
            InitializeComponent();

            Routing.RegisterRoute(nameof(SettingsPage), typeof(SettingsPage));
            Routing.RegisterRoute(nameof(StudySessionPage), typeof(StudySessionPage));
            Routing.RegisterRoute(nameof(ChatPage), typeof(ChatPage));
            Routing.RegisterRoute(nameof(PerformanceStatsPage), typeof(PerformanceStatsPage));
            Routing.RegisterRoute(nameof(ImportCoursePage), typeof(ImportCoursePage));
            Routing.RegisterRoute(nameof(CourseDetailPage), typeof(CourseDetailPage));
        }
    }
}
