using System.Net.Http.Json;

namespace BrimeVik.Services;

/// <summary>
/// Asks the update feed (BRIMEVIK_UPDATE_URL: JSON with the latest version and its download URL)
/// whether a newer version than this one is out, at most once a day.
/// </summary>
public class AppUpdateCheckService
{
    private static readonly TimeSpan CheckInterval = TimeSpan.FromDays(1);

    private readonly HttpClient _httpClient;
    private readonly SettingsService _settingsService;

    public AppUpdateCheckService(HttpClient httpClient, SettingsService settingsService)
    {
        _httpClient = httpClient;
        _settingsService = settingsService;
    }

    /// <summary>
    /// The newer release, or null when this version is current, the feed is unset or was read
    /// less than a day ago. A feed that cannot be read counts as no update.
    /// </summary>
    public async Task<UpdateInfo?> CheckForUpdateAsync(CancellationToken ct = default)
    {
        var feedUrl = Environment.GetEnvironmentVariable("BRIMEVIK_UPDATE_URL");
        var lastChecked = _settingsService.LastVersionCheckedAt;
        if (string.IsNullOrEmpty(feedUrl) || (lastChecked != null && DateTime.UtcNow - lastChecked < CheckInterval))
            return null;

        try
        {
            var latest = await _httpClient.GetFromJsonAsync<UpdateInfo>(feedUrl, ct);
            _settingsService.LastVersionCheckedAt = DateTime.UtcNow;
            return latest != null
                && Version.TryParse(latest.Version, out var latestVersion)
                && Version.TryParse(AppInfo.VersionString, out var current)
                && latestVersion > current
                ? latest
                : null;
        }
        catch (Exception ex) when (ex is HttpRequestException or System.Text.Json.JsonException or TaskCanceledException)
        {
            return null;
        }
    }
}

/// <summary>The update feed's answer: the latest version and where to get it.</summary>
public record UpdateInfo(string Version, string Url);
