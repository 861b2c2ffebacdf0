/*
 * Reads and writes four settings as strings in the MAUI Preferences store. An empty string stands
 * for unset, so every getter turns it back into null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BrimeVik.Services;

/// <summary>Persists user settings (e.g. Canvas iCal URL) in the MAUI Preferences store.</summary>
public class SettingsService
{
    private const string CanvasIcalUrlKey = "canvas_ical_url";
    private const string LastSyncedAtKey = "canvas_last_synced_at";
    private const string ActiveModelIdKey = "active_model_id";
    private const string LastVersionCheckedAtKey = "last_version_checked_at";

    public string? CanvasIcalUrl
    {
        get { var url = Preferences.Get(CanvasIcalUrlKey, string.Empty); return url is { Length: > 0 } ? url : null; }
        // Null is stored as an empty string, which the getter reads back as null.
        set => Preferences.Set(CanvasIcalUrlKey, value ?? string.Empty);
    }

    public DateTime? LastSyncedAt
    {
        // Parses the round-trip "O" text the setter writes. RoundtripKind keeps the stored Kind
        // (UTC, local or unspecified), so the value comes back as it was saved.
        get { var s = Preferences.Get(LastSyncedAtKey, string.Empty); return s is { Length: > 0 } ? DateTime.Parse(s, null, System.Globalization.DateTimeStyles.RoundtripKind) : null; }
        set => Preferences.Set(LastSyncedAtKey, value?.ToString("O") ?? string.Empty);
    }

    public DateTime? LastVersionCheckedAt
    {
        // Same round-trip storage as LastSyncedAt, under its own key.
        get { var s = Preferences.Get(LastVersionCheckedAtKey, string.Empty); return s is { Length: > 0 } ? DateTime.Parse(s, null, System.Globalization.DateTimeStyles.RoundtripKind) : null; }
        set => Preferences.Set(LastVersionCheckedAtKey, value?.ToString("O") ?? string.Empty);
    }

    public string? ActiveModelId
    {
        get { var id = Preferences.Get(ActiveModelIdKey, string.Empty); return id is { Length: > 0 } ? id : null; }
        set => Preferences.Set(ActiveModelIdKey, value ?? string.Empty);
    }
}
