// Starts the stand-in server on the port given as the first argument (default 5080) until Enter
// or Ctrl+C.
using BrimeVik.StubServer;

int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
using var server = new LoopbackServer(port);
Console.WriteLine($"Stub server on {server.BaseUrl}");
Console.WriteLine($"  BRIMEVIK_MODEL_HUB_URL={server.BaseUrl}hub");
Console.WriteLine($"  BRIMEVIK_LESSON_PLANS_URL={server.BaseUrl}lesson-plans/");
Console.WriteLine($"  BRIMEVIK_UPDATE_URL={server.BaseUrl}update.json");
Console.WriteLine($"  Canvas feed: {server.BaseUrl}calendar.ics");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
_ = Task.Run(() => { if (Console.ReadLine() != null) stop.TrySetResult(); });
await stop.Task;
