// Stand-in for the lesson-plan library, a Canvas calendar feed, the model hub and the update
// feed: one loopback HTTP server. Files come from data/; any path ending in .gguf is the tiny
// generated model, with Range requests answered 206.
using System.Net;

namespace BrimeVik.StubServer;

public sealed class LoopbackServer : IDisposable
{
    private static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "stub-server-data");
    private static readonly byte[] Model = TinyModel.Build();

    private readonly HttpListener _listener = new();

    public LoopbackServer(int port)
    {
        BaseUrl = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public string BaseUrl { get; }

    /// <summary>When set, Range headers are ignored and whole files go out with 200.</summary>
    public bool IgnoreRange { get; set; }

    /// <summary>The number of requests answered so far.</summary>
    public int RequestCount { get; private set; }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
            RequestCount++;
            try
            {
                Answer(context);
            }
            catch (Exception)
            {
                // The client went away mid-answer; the next request is unaffected.
            }
            finally
            {
                context.Response.Close();
            }
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var path = Uri.UnescapeDataString(context.Request.Url!.AbsolutePath).TrimStart('/');
        byte[]? body = path.EndsWith(".gguf", StringComparison.OrdinalIgnoreCase) ? Model : ReadDataFile(path);
        var response = context.Response;
        if (body == null)
        {
            response.StatusCode = 404;
            return;
        }

        response.ContentType = Path.GetExtension(path) switch
        {
            ".json" => "application/json",
            ".ics" => "text/calendar",
            _ => "application/octet-stream",
        };
        long from = 0;
        var range = context.Request.Headers["Range"];
        if (!IgnoreRange && range != null && range.StartsWith("bytes=") && long.TryParse(range[6..].Split('-')[0], out from) && from < body.Length)
        {
            response.StatusCode = 206;
            response.Headers["Content-Range"] = $"bytes {from}-{body.Length - 1}/{body.Length}";
        }
        else
        {
            from = 0;
        }
        response.ContentLength64 = body.Length - from;
        response.OutputStream.Write(body, (int)from, (int)(body.Length - from));
    }

    private static byte[]? ReadDataFile(string path)
    {
        var full = Path.GetFullPath(Path.Combine(DataFolder, path));
        return full.StartsWith(DataFolder + Path.DirectorySeparatorChar) && File.Exists(full) ? File.ReadAllBytes(full) : null;
    }

    public void Dispose() => _listener.Close();
}
