/*
 * Checks the Canvas calendar side of the dashboard and the update check against files served by
 * the loopback server. Feed is the server's calendar.ics. Most tests save it through the Settings
 * screen and then go back to the dashboard, where the feed is read.
 */
using BrimeVik.Services;
using BrimeVik.ViewModels;

namespace BrimeVik.Tests;

public class DashboardTests
{
    private static string Feed => TestApp.Server.BaseUrl + "calendar.ics";

    [Fact]
    public void SettingsSavesAndClearsTheFeedUrl()
    {
        var app = TestApp.Ready();
        var screen = app.Do("tap Settings", $"type FeedUrlEntry {Feed}", "tap Save");
        Assert.Contains("Canvas feed URL saved.", screen);
        Assert.Equal(Feed, app.Get<SettingsService>().CanvasIcalUrl);

        // The entry is set to blank space, which clears the saved URL to null.
        screen = app.Do("type FeedUrlEntry  ", "tap Save");
        Assert.Contains("Canvas feed URL cleared.", screen);
        Assert.Null(app.Get<SettingsService>().CanvasIcalUrl);
    }

    [Fact]
    public async Task TheFeedSplitsTitleAndCourseAndLeavesPastAssignmentsOut()
    {
        // Calls the service directly with its own HttpClient, without the app.
        var assignments = await new CanvasCalendarService(new HttpClient()).GetAssignmentsAsync(Feed);

        Assert.Equal(new[] { "Photosynthesis Lab Report", "Causes of World War I Essay", "Cell Structure Quiz" }, assignments.Select(a => a.Title));
        Assert.Equal("Biology 101", assignments[0].CourseName);
        // The 2099 dates keep these assignments in the future, and the parsed due date keeps UTC
        // kind.
        Assert.Equal(new DateTime(2099, 9, 15, 5, 59, 0, DateTimeKind.Utc), assignments[0].DueDate);
        Assert.Equal(DateTimeKind.Utc, assignments[0].DueDate!.Value.Kind);
        Assert.Equal("event-assignment-101", assignments[0].Id);
        Assert.StartsWith("https://canvas.example.edu/courses/101", assignments[0].Url);
    }

    [Fact]
    public void TheDashboardShowsTheFeedAndStudyOpensASession()
    {
        var app = TestApp.Ready();
        app.Do("tap Settings", $"type FeedUrlEntry {Feed}", "tap Save");
        var screen = app.Do("back");
        // The dashboard reports two assignments and shows no Syllabus item.
        Assert.Contains("2 assignment(s)", screen);
        Assert.Contains("Cell Structure Quiz", screen);
        Assert.DoesNotContain("Syllabus", screen);
        Assert.Contains("Last synced", screen);
        // Reading the feed records the sync time in settings.
        Assert.NotNull(app.Get<SettingsService>().LastSyncedAt);

        app.Do("tap Study");
        // Study opens a quiz of two questions, which appears only after it is prepared.
        Assert.Contains("Question 1 of 2", app.WaitForScreen("Question 1 of 2"));
    }

    [Fact]
    public void AFeedThatCannotBeReadShowsAMessage()
    {
        var app = TestApp.Ready();
        // The server has no nothing.ics and answers 404.
        app.Do("tap Settings", $"type FeedUrlEntry {TestApp.Server.BaseUrl}nothing.ics", "tap Save");
        Assert.Contains("Could not read the Canvas feed", app.Do("back"));
    }

    [Fact]
    public void TheUpdateBannerShowsANewerVersionAndUpgradeOpensIt()
    {
        var app = TestApp.Ready();
        // On start the app reads the default update feed, which offers 9.9.0.
        Assert.Contains("BrimeVik version 9.9.0 is available.", app.Screen.Render());
        app.Do("tap Upgrade");
        // The host's Launcher records each URI opened, so this checks the Upgrade target.
        Assert.Contains(app.Host.Launcher.Opened, u => u.ToString() == "https://brimevik.example/download/9.9.0");
        // The support@ link opens a mailto URI.
        app.Do("tap Donate", "tap support@");
        Assert.Contains(app.Host.Launcher.Opened, u => u.Scheme == "mailto");
    }

    [Fact]
    public async Task NoUpdateForTheSameVersionOrWithinADayOfTheLastCheck()
    {
        var app = TestApp.Ready();
        var settings = app.Get<SettingsService>();
        var check = app.Get<AppUpdateCheckService>();
        // The app already checked at start, so a second check within a day gives null even though
        // the feed still offers 9.9.0.
        Assert.Null(await check.CheckForUpdateAsync());

        // Writes a feed offering exactly the running version into the served data folder.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "stub-server-data", "update-current.json"),
            $"{{\"version\":\"{AppInfo.VersionString}\",\"url\":\"https://brimevik.example/download\"}}");
        var feed = Environment.GetEnvironmentVariable("BRIMEVIK_UPDATE_URL");
        Environment.SetEnvironmentVariable("BRIMEVIK_UPDATE_URL", TestApp.Server.BaseUrl + "update-current.json");
        try
        {
            // Clearing the last check time lifts the one-day limit, so null here comes only from
            // the version being equal.
            settings.LastVersionCheckedAt = null;
            Assert.Null(await check.CheckForUpdateAsync());
        }
        finally
        {
            Environment.SetEnvironmentVariable("BRIMEVIK_UPDATE_URL", feed);
        }
    }
}
