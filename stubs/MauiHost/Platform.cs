// Stand-ins for the platform parts a Windows host gives MAUI: Essentials (preferences, file
// system, app info, launcher) and the UI thread with its dispatcher and timers.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

namespace BrimeVik.MauiHost;

/// <summary>Preferences kept in one JSON file in the app-data folder.</summary>
public sealed class FilePreferences : IPreferences
{
    private readonly string _path;
    private readonly Dictionary<string, JsonElement> _values;

    public FilePreferences(string folder)
    {
        _path = Path.Combine(folder, "preferences.json");
        _values = File.Exists(_path)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(_path)) ?? new()
            : new();
    }

    private static string Key(string key, string? sharedName) => sharedName == null ? key : $"{sharedName}/{key}";

    public bool ContainsKey(string key, string? sharedName = null) { lock (_values) return _values.ContainsKey(Key(key, sharedName)); }

    public void Remove(string key, string? sharedName = null) { lock (_values) { _values.Remove(Key(key, sharedName)); Save(); } }

    /// <summary>
    /// The shared name is ignored here and every key is removed, unlike MAUI's Preferences.Clear,
    /// which clears only the named shared container.
    /// </summary>
    public void Clear(string? sharedName = null) { lock (_values) { _values.Clear(); Save(); } }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        lock (_values) { _values[Key(key, sharedName)] = JsonSerializer.SerializeToElement(value); Save(); }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (_values)
            return _values.TryGetValue(Key(key, sharedName), out var v) ? v.Deserialize<T>()! : defaultValue;
    }

    private void Save() => File.WriteAllText(_path, JsonSerializer.Serialize(_values));
}

/// <summary>The app-data folder given to the host; the package files are the program's own folder.</summary>
public sealed class FolderFileSystem(string appData) : IFileSystem
{
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(appData, "cache")).FullName;
    public string AppDataDirectory { get; } = Directory.CreateDirectory(appData).FullName;
    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>The app's name and version, and a theme the host can switch.</summary>
public sealed class HostAppInfo : IAppInfo
{
    private static readonly Version AppVersion = typeof(BrimeVik.App).Assembly.GetName().Version ?? new Version(1, 0, 0);
    public string PackageName => "com.brimevik.app";
    public string Name => "BrimeVik";
    public string VersionString => AppVersion.ToString(3);
    public Version Version => AppVersion;
    public string BuildString => AppVersion.Build.ToString();
    /// <summary>
    /// Does nothing in this stub, while MAUI's AppInfo.ShowSettingsUI opens the app's settings
    /// page.
    /// </summary>
    public void ShowSettingsUI() { }
    public AppTheme RequestedTheme { get; set; } = AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

/// <summary>Opens nothing: it reports each URI it is asked to open.</summary>
public sealed class PrintingLauncher(Action<string> report) : ILauncher
{
    public List<Uri> Opened { get; } = new();
    /// <summary>
    /// Answers true for any URI, where MAUI's Launcher checks that some app can open it.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) { Opened.Add(uri); report($"LAUNCHER: {uri}"); return Task.FromResult(true); }
    public Task<bool> OpenAsync(OpenFileRequest request) { report($"LAUNCHER: file {request.File?.FullPath}"); return Task.FromResult(true); }
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

/// <summary>
/// One UI thread draining a queue, with a SynchronizationContext on it so awaits come back to it.
/// </summary>
public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;
    private int _busy;

    public UiThread()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    public bool IsUiThread => Thread.CurrentThread == _thread;

    /// <summary>True while work is queued or running.</summary>
    public bool IsBusy => _queue.Count > 0 || Volatile.Read(ref _busy) > 0;

    public event Action<Exception>? Error;

    private void Run()
    {
        SetSynchronizationContext(this);
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            Interlocked.Increment(ref _busy);
            try { action(); }
            catch (Exception ex) { Error?.Invoke(ex); }
            finally { Interlocked.Decrement(ref _busy); }
        }
    }

    public void Enqueue(Action action) => _queue.Add(action);

    /// <summary>Runs a function on the UI thread and waits for its task.</summary>
    public T Invoke<T>(Func<Task<T>> work)
    {
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Enqueue(async () =>
        {
            try { tcs.SetResult(await work()); }
            catch (Exception ex) { tcs.SetException(ex); }
        });
        return tcs.Task.GetAwaiter().GetResult();
    }

    public T Invoke<T>(Func<T> work) => Invoke(() => Task.FromResult(work()));

    public override void Post(SendOrPostCallback d, object? state) => Enqueue(() => d(state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (IsUiThread) d(state);
        else Invoke(() => { d(state); return true; });
    }

    public override SynchronizationContext CreateCopy() => this;

    public bool IsDispatchRequired => !IsUiThread;
    public bool Dispatch(Action action) { Enqueue(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action) { _ = Task.Delay(delay).ContinueWith(_ => Enqueue(action)); return true; }
    public IDispatcherTimer CreateTimer() => new UiTimer(this);
    public IDispatcher? GetForCurrentThread() => this;
}

/// <summary>A timer whose ticks run on the UI thread.</summary>
public sealed class UiTimer(UiThread ui) : IDispatcherTimer
{
    private Timer? _timer;
    public TimeSpan Interval { get; set; } = TimeSpan.FromSeconds(1);
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning => _timer != null;
    public event EventHandler? Tick;

    public void Start()
    {
        Stop();
        _timer = new Timer(_ => ui.Enqueue(() =>
        {
            if (_timer == null) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
    }

    public void Stop()
    {
        _timer?.Dispose();
        _timer = null;
    }
}
