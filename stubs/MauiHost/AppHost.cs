// Stand-in for the Windows platform host: installs the platform stand-ins, builds the app through
// MauiProgram.CreateMauiApp, opens its window and lets Shell create its pages without native
// handlers. Alerts wait for an answer from the host's input.
using System.Reflection;
using BrimeVik.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;

namespace BrimeVik.MauiHost;

public sealed class AppHost
{
    private const string DisplayAlertKey = "Microsoft.Maui.Controls.DisplayAlert";
    private static readonly PropertyInfo IsPlatformEnabled =
        typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!;

    private static UiThread? _sharedUi;
    private static HostAppInfo? _sharedAppInfo;
    private static AppHost? _current;

    public AppHost(string appDataFolder, Action<string> output)
    {
        Output = output;
        // Essentials and the dispatcher are process-wide in MAUI, so one UI thread serves every
        // app this process starts.
        _current = this;
        if (_sharedUi == null)
        {
            _sharedUi = new UiThread();
            // As the Windows head does: an exception on the UI thread is reported, not fatal.
            _sharedUi.Error += ex =>
            {
                _current?.Output($"ERROR: {ex.GetType().Name}: {ex.Message}");
                CrashReporter.Report(ex);
            };
        }
        Ui = _sharedUi;
        AppInfoStandIn = _sharedAppInfo ??= new HostAppInfo();
        Launcher = new PrintingLauncher(line => Output(line));
        SetInternal(typeof(Preferences), "SetDefault", new FilePreferences(Directory.CreateDirectory(appDataFolder).FullName));
        SetInternal(typeof(FileSystem), "SetCurrent", new FolderFileSystem(appDataFolder));
        SetInternal(typeof(AppInfo), "SetCurrent", AppInfoStandIn);
        SetInternal(typeof(Microsoft.Maui.ApplicationModel.Launcher), "SetDefault", Launcher);
        SetInternal(typeof(MainThread), "SetCustomImplementation", new Func<bool>(() => Ui.IsUiThread), new Action<Action>(Ui.Enqueue));
        DispatcherProvider.SetCurrent(Ui);

        Ui.Invoke(() =>
        {
            MauiApp = MauiProgram.CreateMauiApp();
            App = (Application)MauiApp.Services.GetRequiredService<IApplication>();
            App.DescendantAdded += (_, e) => EnablePlatform(e.Element);
            var context = new MauiContext(new AlertServices(MauiApp.Services, ShowAlert));
            Window = (Window)((IApplication)App).CreateWindow(new ActivationState(context));
            Window.Handler = new StandInHandler(context);
            if (Window.Page is { } root)
            {
                root.Handler = new StandInViewHandler(context);
                EnablePlatform(root);
            }
            if (Window.Page is Shell shell)
            {
                shell.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName is nameof(Shell.CurrentItem) or nameof(Shell.CurrentState))
                        CreateShellContent(shell);
                };
                shell.Navigated += (_, _) => CreateShellContent(shell);
                CreateShellContent(shell);
            }
            ((IWindow)Window).Created();
            ((IWindow)Window).Activated();
            return true;
        });
    }

    public UiThread Ui { get; }
    public MauiApp MauiApp { get; private set; } = null!;
    public Application App { get; private set; } = null!;
    public Window Window { get; private set; } = null!;
    public HostAppInfo AppInfoStandIn { get; }
    public PrintingLauncher Launcher { get; }
    public Action<string> Output { get; set; }

    /// <summary>The alert waiting for its answer, if any.</summary>
    public AlertArguments? PendingAlert { get; private set; }
    private TaskCompletionSource<bool>? _alertAnswer;

    public Page? CurrentPage => Window.Page is Shell shell ? shell.CurrentPage : Window.Page;

    /// <summary>Waits until the UI thread has been idle for a moment, or the time runs out.</summary>
    public void Settle(TimeSpan max)
    {
        var until = DateTime.UtcNow + max;
        int idle = 0;
        while (DateTime.UtcNow < until && idle < 5)
        {
            Thread.Sleep(40);
            idle = Ui.IsBusy ? 0 : idle + 1;
        }
    }

    /// <summary>
    /// Answers the pending alert with a button's text; anything but the accept button cancels.
    /// </summary>
    public void AnswerAlert(string answer)
    {
        var alert = PendingAlert;
        PendingAlert = null;
        _alertAnswer?.TrySetResult(alert?.Accept != null && string.Equals(answer.Trim(), alert.Accept, StringComparison.OrdinalIgnoreCase));
    }

    public void SwitchTheme(AppTheme theme)
    {
        AppInfoStandIn.RequestedTheme = theme;
        Ui.Invoke(() => { ((IApplication)App).ThemeChanged(); return true; });
    }

    /// <summary>
    /// In place of the native dialog MAUI shows on Windows, the alert is only written to Output,
    /// and its task completes only when AnswerAlert sets the result; nothing resolves it on its
    /// own.
    /// </summary>
    private Task<bool> ShowAlert(Page page, AlertArguments alert)
    {
        PendingAlert = alert;
        _alertAnswer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var buttons = string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"[{b}]"));
        Output($"ALERT: {alert.Title}\n  {alert.Message?.Replace("\n", "\n  ")}\n  {buttons}  (answer with a button's text)");
        return _alertAnswer.Task;
    }

    private static void CreateShellContent(Shell shell)
    {
        if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
            content.GetOrCreateContent();
    }

    private static void EnablePlatform(Element element)
    {
        if (element is Page page)
            IsPlatformEnabled.SetValue(page, true);
    }

    private static void SetInternal(Type type, string method, params object[] args) =>
        type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, args);

    /// <summary>A handler that draws nothing but carries the MauiContext pages and alerts need.</summary>
    private sealed class StandInHandler : ElementHandler<IElement, object>
    {
        /// <summary>
        /// The property mapper is empty and the platform element is a bare object, so no window or
        /// page property reaches any native control. MAUI's Windows handlers map these properties
        /// onto WinUI objects.
        /// </summary>
        public StandInHandler(IMauiContext context) : base(new PropertyMapper<IElement, StandInHandler>()) => SetMauiContext(context);
        protected override object CreatePlatformElement() => new();
    }

    /// <summary>The same for the window's root page.</summary>
    private sealed class StandInViewHandler : ViewHandler<IView, object>
    {
        public StandInViewHandler(IMauiContext context) : base(new PropertyMapper<IView, StandInViewHandler>()) => SetMauiContext(context);
        protected override object CreatePlatformView() => new();
    }

    /// <summary>The app's services, plus the alert presenter MAUI's alert manager asks for.</summary>
    private sealed class AlertServices(IServiceProvider inner, Func<Page, AlertArguments, Task<bool>> alert)
        : IServiceProvider, IKeyedServiceProvider
    {
        public object? GetService(Type serviceType) => inner.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            DisplayAlertKey.Equals(serviceKey) && serviceType == typeof(Func<Page, AlertArguments, Task<bool>>)
                ? alert
                : (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} for {serviceKey}.");
    }
}
