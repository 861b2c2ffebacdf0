using System.Net;
using System.Net.Sockets;
using BrimeVik.MauiHost;
using BrimeVik.StubServer;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrimeVik.Tests;

/// <summary>
/// The app started in the host stand-in on a fresh app-data folder, with the stand-in server
/// behind the environment variables the app reads. The folder is one per process, since the
/// app's services fix their paths once.
/// </summary>
public sealed class TestApp
{
    public static readonly string AppData = Path.Combine(Path.GetTempPath(), $"brimevik-tests-{Environment.ProcessId}");
    public static readonly LoopbackServer Server;

    static TestApp()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = new LoopbackServer(port);
        Environment.SetEnvironmentVariable("BRIMEVIK_MODEL_HUB_URL", Server.BaseUrl + "hub");
        Environment.SetEnvironmentVariable("BRIMEVIK_LESSON_PLANS_URL", Server.BaseUrl + "lesson-plans/");
        Environment.SetEnvironmentVariable("BRIMEVIK_UPDATE_URL", Server.BaseUrl + "update.json");
    }

    private TestApp(bool keepData)
    {
        if (!keepData && Directory.Exists(AppData))
            Directory.Delete(AppData, recursive: true);
        Host = new AppHost(AppData, line => { lock (Output) Output.Add(line); });
        Screen = new Screen(Host);
        Host.Settle(TimeSpan.FromSeconds(3));
    }

    public AppHost Host { get; }
    public Screen Screen { get; }
    public List<string> Output { get; } = new();

    /// <summary>A first start on an empty app-data folder.</summary>
    public static TestApp Start() => new(keepData: false);

    /// <summary>A new start on the app-data the last run left.</summary>
    public static TestApp Restart() => new(keepData: true);

    /// <summary>First start, Download on the first-run page, then wait for Owl to be ready.</summary>
    public static TestApp Ready()
    {
        var app = Start();
        app.Do("tap Download");
        app.WaitForScreen("is ready.");
        return app;
    }

    public T Get<T>() where T : notnull => Host.MauiApp.Services.GetRequiredService<T>();

    public T OnUi<T>(Func<T> work) => Host.Ui.Invoke(work);

    public T OnUi<T>(Func<Task<T>> work) => Host.Ui.Invoke(work);

    public void OnUi(Func<Task> work) => Host.Ui.Invoke(async () => { await work(); return true; });

    /// <summary>Runs host commands in order and returns the screen after the last.</summary>
    public string Do(params string[] commands)
    {
        foreach (var command in commands)
            Screen.Run(command);
        return Screen.Render();
    }

    public string WaitForScreen(string text) =>
        WaitFor(() => Screen.Render() is var s && s.Contains(text) ? s : null, $"screen showing '{text}'");

    public T WaitFor<T>(Func<T?> probe, string what)
    {
        var until = DateTime.UtcNow.AddSeconds(30);
        while (DateTime.UtcNow < until)
        {
            if (probe() is { } value && !Equals(value, false))
                return value;
            Thread.Sleep(50);
        }
        throw new TimeoutException($"No {what}. Screen:\n{Screen.Render()}\nOutput:\n{string.Join("\n", Output)}");
    }

    /// <summary>Answers the alert that the last command raised.</summary>
    public string Answer(string button)
    {
        WaitFor(() => Host.PendingAlert, "alert");
        Host.AnswerAlert(button);
        Host.Settle(TimeSpan.FromSeconds(3));
        return Screen.Render();
    }
}
