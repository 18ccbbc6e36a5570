// Stand-in for the Glubina server: serves the fishing maps, their spots and images, and the
// launcher release from a data folder, and refuses every activation (a licence server).
//   maps.json                  GET api/rf4/maps
//   maps/{id}/spots.json       GET api/rf4/maps/{id}/spots
//   maps/{id}/image.jpg        GET api/rf4/maps/{id}/image
//   launcher/version.txt       GET api/rf4/launcher: that version and the SHA-256 of the file
//   launcher/RF4Launcher.exe   GET api/rf4/launcher/file
// Usage: GlubinaServer.exe DATA_FOLDER [PORT]
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace GlubinaServer;

public static class Server
{
    static void Main(string[] args)
    {
        var port = args.Length > 1 ? args[1] : "5080";
        Start(args[0], $"http://127.0.0.1:{port}/");
        Console.WriteLine($"Glubina server stand-in on http://127.0.0.1:{port}/ serving {args[0]}");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string data, string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                try { Answer(context, data); }
                catch (Exception error) { Console.Error.WriteLine(error); }
                finally { context.Response.Close(); }
            }
        });
        return listener;
    }

    static void Answer(HttpListenerContext context, string data)
    {
        var path = context.Request.Url.AbsolutePath.Trim('/');
        var response = context.Response;
        var release = Path.Combine(data, "launcher", "RF4Launcher.exe");
        if (path == "api/rf4/activation")
        {
            response.StatusCode = 403;
            Send(response, "application/json", Encoding.UTF8.GetBytes("{\"error\":\"activation refused\"}"));
        }
        else if (path == "api/rf4/launcher" && File.Exists(release))
        {
            using var sha = SHA256.Create();
            var hash = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(release))).Replace("-", "");
            Send(response, "application/json", Encoding.UTF8.GetBytes(
                $"{{\"version\":\"{File.ReadAllText(Path.Combine(data, "launcher", "version.txt")).Trim()}\",\"sha256\":\"{hash}\"}}"));
        }
        else if (path == "api/rf4/launcher/file" && File.Exists(release))
            Send(response, "application/octet-stream", File.ReadAllBytes(release));
        else if (path.StartsWith("api/rf4/maps") && !path.Contains(".."))
        {
            var file = Path.Combine(data, path.Substring(8)) + (path.EndsWith("/image") ? ".jpg" : ".json");
            if (File.Exists(file))
                Send(response, file.EndsWith(".jpg") ? "image/jpeg" : "application/json", File.ReadAllBytes(file));
            else response.StatusCode = 404;
        }
        else response.StatusCode = 404;
    }

    static void Send(HttpListenerResponse response, string type, byte[] body)
    {
        response.ContentType = type;
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
    }
}
