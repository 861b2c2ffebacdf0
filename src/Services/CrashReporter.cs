/*
 * Records an exception by appending a timestamped entry to a crash log, then shows a short alert
 * naming the exception type and message and pointing to the log; each step swallows its own
 * failure.
 */
using Microsoft.Maui.Controls;

namespace BrimeVik.Services;

public static class CrashReporter
{
    public static string LogPath => Path.Combine(FileSystem.AppDataDirectory, "crash.log");

    public static void Report(Exception? exception)
    {
        if (exception == null)
        {
            return;
        }

        // Each entry is an ISO 8601 timestamp, the full exception text with its stack trace, and a
        // blank line that separates it from the next entry.
        string entry = $"{DateTime.Now:O}\n{exception}\n\n";
        try
        {
            File.AppendAllText(LogPath, entry);
        }
        catch
        {
            // non-critical: an unloggable crash is still worth showing the user
        }

        try
        {
            // Dispatch runs the alert on the UI thread, so Report can be called from any thread;
            // without a current application or dispatcher, no alert is shown.
            Application.Current?.Dispatcher?.Dispatch(async () =>
            {
                var page = Application.Current?.Windows.FirstOrDefault()?.Page;
                // With no open window or page, the alert is skipped and only the log entry
                // remains.
                if (page != null)
                {
                    await page.DisplayAlert("Something went wrong",
                        $"BrimeVik ran into an unexpected problem and had to recover.\n\n" +
                        $"Details for reporting this issue:\n{exception.GetType().Name}: {exception.Message}\n\n" +
                        $"Full details were saved to:\n{LogPath}",
                        "OK");
                }
            });
        }
        catch
        {
            // best effort - the process may already be tearing down
        }
    }
}
