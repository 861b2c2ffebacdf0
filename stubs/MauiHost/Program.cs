// Starts BrimeVik in the host stand-in: the app-data folder is the first argument (default
// ./appdata); commands come from standard input, one a line.
using BrimeVik.MauiHost;

var appData = args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "appdata");
var host = new AppHost(appData, Console.WriteLine);
var screen = new Screen(host);
host.Settle(TimeSpan.FromSeconds(5));
Console.WriteLine(screen.Render());
while (Console.ReadLine() is { } line)
{
    if (host.PendingAlert != null)
    {
        host.AnswerAlert(line);
        host.Settle(TimeSpan.FromSeconds(3));
    }
    else if (!screen.Run(line))
        break;
    Console.WriteLine(screen.Render());
}
