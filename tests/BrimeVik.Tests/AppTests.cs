/*
 * Checks three app-wide paths: the performance-stats charts built from chat history, the page
 * background resource following the system theme, and a crash going from an unobserved task
 * failure to an alert and the crash log. The stats test writes messages straight into a session
 * from ChatHistoryService, then reads the series data the Microcharts chart classes hold.
 */
using BrimeVik.Services;
using BrimeVik.ViewModels;

namespace BrimeVik.Tests;

public class AppTests
{
    [Fact]
    public void StatsChartQueriesAndResponseTimesPerModelPerBucket()
    {
        var app = TestApp.Ready();
        var history = app.Get<ChatHistoryService>();
        Assert.Contains("No chat history yet", app.Do("tap Settings", "tap Performance Stats"));

        var session = history.CreateSession();
        // The start of the current hour. The first reply lands 50 minutes before it, in the
        // previous hour's bucket, and the other three messages land in the current hour.
        var hour = DateTime.Now.Date.AddHours(DateTime.Now.Hour);
        session.Messages.Add(new("Owl", "a", hour.AddMinutes(-50), 2, "Model A"));
        session.Messages.Add(new("Owl", "b", hour.AddMinutes(1), 4, "Model A"));
        session.Messages.Add(new("Owl", "c", hour.AddMinutes(2), 1, "Model B"));
        // A message with no elapsed time or model gives no series. Only Model A and Model B appear
        // below.
        session.Messages.Add(new("You", "d", hour.AddMinutes(3)));
        var vm = app.Get<PerformanceStatsViewModel>();

        Assert.True(vm.HasData);
        var bars = ((Microcharts.AxisBasedChart)vm.BarChart!).Series.ToList();
        Assert.Equal(new[] { "Model A", "Model B" }, bars.Select(s => s.Name));
        // Model A has one reply in each of the two hourly buckets, so 1 and 1. Model B has a reply
        // only in the current hour, so 0 then 1.
        Assert.Equal(new float?[] { 1, 1 }, bars[0].Entries.Select(e => e.Value));
        Assert.Equal(new float?[] { 0, 1 }, bars[1].Entries.Select(e => e.Value));

        // With daily buckets the line values are response times. Model A's 2 and 4 seconds merge
        // into their mean, 3, when they share a day.
        vm.SelectedRange = Models.StatsRange.Monthly;
        var line = ((Microcharts.AxisBasedChart)vm.LineChart!).Series.First();
        // Model A's two replies share one day's bucket unless the earlier fell before midnight.
        Assert.Equal(hour.Hour == 0 ? new float?[] { 2, 4 } : new float?[] { 3 }, line.Entries.Select(e => e.Value));
    }

    [Fact]
    public void ThemeColoursFollowTheSystemTheme()
    {
        var app = TestApp.Start();
        app.Do("theme dark");
        Assert.Equal(app.Host.App.Resources["PageBackgroundDark"], app.Host.App.Resources["PageBackground"]);
        app.Do("theme light");
        Assert.Equal(app.Host.App.Resources["PageBackgroundLight"], app.Host.App.Resources["PageBackground"]);
    }

    [Fact]
    public void ACrashIsLoggedAndShownInAnAlert()
    {
        var app = TestApp.Start();
        // Sleeping, collecting and waiting for finalizers lets the dropped faulted task be
        // finalized, which is when .NET raises TaskScheduler.UnobservedTaskException.
        Fault();
        Thread.Sleep(200);
        GC.Collect();
        GC.WaitForPendingFinalizers();
        app.WaitFor(() => app.Host.PendingAlert, "alert");
        Assert.Equal("Something went wrong", app.Host.PendingAlert!.Title);
        app.Answer("OK");
        // The exception's message reaches the crash log file.
        Assert.Contains("boom", File.ReadAllText(CrashReporter.LogPath));
    }

    /// <summary>A task whose failure nobody observes, as App's handler expects.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void Fault() => _ = Task.Run(() => throw new InvalidOperationException("boom"));
}
