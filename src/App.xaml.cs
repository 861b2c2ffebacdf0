/*
 * Sets up the application: it applies the current light or dark palette before building the shell,
 * reapplies it whenever the system theme changes, and sends unhandled and unobserved task
 * exceptions to the crash reporter. ApplyTheme works by copying, for each base key, the concrete
 * color stored under its light or dark key into the resource dictionary. CreateWindow gives every
 * window a title bar with the app name and icon.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace BrimeVik {
    public partial class App : Application {
        public App() {
            InitializeComponent();
            // Applied before MainPage is assigned so the shell is built with the base keys already
            // holding the current theme's colors.
            ApplyTheme(RequestedTheme);
            MainPage = new AppShell();
            RequestedThemeChanged += (_, e) => ApplyTheme(e.RequestedTheme);

            AppDomain.CurrentDomain.UnhandledException +=
                (_, e) => Services.CrashReporter.Report(e.ExceptionObject as Exception);

            TaskScheduler.UnobservedTaskException += (_, e) =>
            {
                Services.CrashReporter.Report(e.Exception);
                // Marks the exception as observed only after it has been reported.
                e.SetObserved();
            };
        }

        protected override Window CreateWindow(IActivationState? activationState) {
            var window = base.CreateWindow(activationState);

            window.TitleBar = new TitleBar {
                Title = "BrimeVik",
                Icon = ImageSource.FromFile("logo_book.png")
            };

            return window;
        }

        private void ApplyTheme(AppTheme theme) {
            // Inline colors can't bind via DynamicResource, so swap the
            // concrete Color objects directly. Consumers bind to stub keys
            // like "PageBackground", which are wired to these themed keys.
            bool isDark = theme == AppTheme.Dark;

            // For example, with Dark, Resources["PageBackground"] receives the object stored under
            // "PageBackgroundDark".
            foreach (var (base_, light, dark) in ThemedColorKeys)
                Resources[base_] = Resources[isDark ? dark : light];
        }

        /// <summary>
        /// Every Light and Dark key listed here must already exist in Resources, since ApplyTheme
        /// reads them by key.
        /// </summary>
        private static readonly (string Base, string Light, string Dark)[] ThemedColorKeys = {
            ("PageBackground",          "PageBackgroundLight",          "PageBackgroundDark"),
            ("TextPrimary",             "TextPrimaryLight",             "TextPrimaryDark"),
            ("TextSecondary",           "TextSecondaryLight",           "TextSecondaryDark"),
            ("CardBackground",          "CardBackgroundLight",          "CardBackgroundDark"),
            ("DisabledBackground",      "DisabledBackgroundLight",      "DisabledBackgroundDark"),
            ("DisabledText",            "DisabledTextLight",            "DisabledTextDark"),
            ("HistoryPanelBackground",  "HistoryPanelBackgroundLight",  "HistoryPanelBackgroundDark"),
            ("DividerColor",            "DividerColorLight",            "DividerColorDark"),
        };
    }
}
