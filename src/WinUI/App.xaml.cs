/*
 * Starts the Windows app from the shared MAUI setup. Each unhandled exception is marked handled
 * and passed to CrashReporter.
 */
using BrimeVik.Services;

namespace BrimeVik.WinUI;

public partial class App : Microsoft.Maui.MauiWinUIApplication
{
    public App()
    {
        InitializeComponent();
        UnhandledException += (_, e) => { e.Handled = true; CrashReporter.Report(e.Exception); };
    }

    protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
