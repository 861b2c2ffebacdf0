using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using SkiaSharp.Views.Maui.Controls.Hosting;
using BrimeVik.Services;
using BrimeVik.ViewModels;
#if WINDOWS
using BrimeVik.WinUI;
#endif
using BrimeVik.Views;

namespace BrimeVik;

public static class MauiProgram
{
    /// <summary>
    /// Registers services, view models and pages in one container before Build; registrations added
    /// after Build are not seen.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseSkiaSharp();

        // One shared HttpClient for the app's lifetime, so every singleton that takes it reuses
        // the same connection pool.
        builder.Services.AddSingleton<HttpClient>();
        builder.Services.AddSingleton<ModelProvisioningService>();
        builder.Services.AddSingleton<LocalTutorService>();
        builder.Services.AddSingleton<ModelStatusService>();
        builder.Services.AddSingleton<CanvasCalendarService>();
        builder.Services.AddSingleton<SettingsService>();
        builder.Services.AddSingleton<ChatHistoryService>();
        builder.Services.AddSingleton<PerformanceStatsService>();
        builder.Services.AddSingleton<LessonPlanCatalogService>();
        builder.Services.AddSingleton<AppUpdateCheckService>();
        builder.Services.AddSingleton<FlashcardSetStorageService>();
        builder.Services.AddSingleton<BrimeVikCourseService>();

        // View models and pages are transient: each resolution builds a fresh instance, while the
        // services they receive stay singletons shared across pages.
        builder.Services.AddTransient<DashboardViewModel>();
        builder.Services.AddTransient<StudySessionViewModel>();
        builder.Services.AddTransient<SettingsViewModel>();
        builder.Services.AddTransient<FirstRunViewModel>();
        builder.Services.AddTransient<ChatViewModel>();
        builder.Services.AddTransient<PerformanceStatsViewModel>();
        builder.Services.AddTransient<ImportCourseViewModel>();
        builder.Services.AddTransient<CourseDetailViewModel>();

        builder.Services.AddTransient<FirstRunPage>();
        builder.Services.AddTransient<DashboardPage>();
        builder.Services.AddTransient<StudySessionPage>();
        builder.Services.AddTransient<SettingsPage>();
        builder.Services.AddTransient<ChatPage>();
        builder.Services.AddTransient<PerformanceStatsPage>();
        builder.Services.AddTransient<ImportCoursePage>();
        builder.Services.AddTransient<CourseDetailPage>();

#if WINDOWS
        builder.ConfigureLifecycleEvents(events =>
        {
            events.AddWindows(windows =>
            {
                // Runs for every native window created, so each window gets the mouse-wheel fix,
                // not just the first.
                windows.OnWindowCreated(window =>
                {
                    MouseWheelScrollFix.Attach(window);
                });
            });
        });
#endif

        var app = builder.Build();
        // Runs only after Build, because the logger is resolved from the finished container; App
        // must have been registered via UseMauiApp for ILogger<App> to carry its category.
        NativeBackendSelector.Configure(app.Services.GetRequiredService<ILogger<App>>());
        return app;
    }
}
