// Stand-in for the game's servers (they can't be had): the time server, the RENRIREN backend, the game server
// and the clans server, in one small HTTP program on 127.0.0.1. State is kept in memory; files come from the data folder.
// Run: dotnet run --project stubs/Server -- <port> <data folder>   (port 0 picks a free port and prints it)
// From code (tests): var server = new LocalServer(); int port = server.Start(0, dataDir); ... server.Stop();
// server.ClockShift (seconds) moves the time server's clock.
//
// Contract for the other route files of this project (e.g. Clans.cs), all in namespace Bathyscapher.Server:
// - Routes.Map: Dictionary<string, Func<Request, string>> from a path to its handler. The path is the URL path
//   without the leading and trailing '/' and without the query, e.g. "clans/clan/get" for
//   http://127.0.0.1:8080/clans/clan/get?id=1. Every method (GET, POST) reaches the same handler.
// - Request: Method, Path (as above), Query and Form (Dictionary<string, string>, URL-decoded; Form is the
//   form-urlencoded body, empty otherwise), Body (the raw body text), Server (the LocalServer that got it:
//   DataDir, Config = data/GCConfig.json parsed as a System.Text.Json.Nodes.JsonNode).
// - A handler returns the reply body (sent as application/json, HTTP 200). Returning null answers 404;
//   throwing answers 400 with the exception's message. Handlers never run at the same time (one lock).
//   Routes.Files maps a path to a handler of raw bytes (application/octet-stream) the same way.
// - `static partial void AddClans();` is implemented in Clans.cs; it adds its handlers to Routes.Map (paths
//   under "clans/") and is called once, when Routes is first used. State kept in static fields is shared by
//   every LocalServer of the process.
// - The base URL in data/GCConfig.json is http://127.0.0.1:8080; below it: "time", "renriren/...", "game/...",
//   "clans/...".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace Bathyscapher.Server
{
    public sealed class Request
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public Dictionary<string, string> Form = new Dictionary<string, string>();
        public string Body = "";
        public LocalServer Server;
    }

    public static partial class Routes
    {
        public static readonly Dictionary<string, Func<Request, string>> Map = new Dictionary<string, Func<Request, string>>();
        public static readonly Dictionary<string, Func<Request, byte[]>> Files = new Dictionary<string, Func<Request, byte[]>>();

        static Routes()
        {
            AddGameServers();
            AddClans();
        }

        static partial void AddClans();
    }

    public sealed partial class LocalServer
    {
        private HttpListener listener;

        public string DataDir { get; private set; }
        public JsonNode Config { get; private set; }
        public int Port { get; private set; }
        public Action<string> Log;
        public long ClockShift;

        public int Start(int port, string dataDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            Config = JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, "GCConfig.json")));
            for (int attempt = 0; ; attempt++)
            {
                Port = port != 0 ? port : FreePort();
                listener = new HttpListener();
                listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
                try
                {
                    listener.Start();
                    break;
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    listener.Close();
                }
            }
            Task.Run(Serve);
            return Port;
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            var current = listener;
            while (current != null && current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await current.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Log?.Invoke("error: " + e.Message);
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = new Request { Method = context.Request.HttpMethod, Server = this };
            request.Path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Trim('/');
            ParseFields(context.Request.Url.Query.TrimStart('?'), request.Query);
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                request.Body = reader.ReadToEnd();
            }
            if ((context.Request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                ParseFields(request.Body, request.Form);
            }

            int status = 200;
            byte[] reply = null;
            string type = "application/json";
            lock (Routes.Map)
            {
                try
                {
                    if (Routes.Files.TryGetValue(request.Path, out var file))
                    {
                        reply = file(request);
                        type = "application/octet-stream";
                    }
                    else if (Routes.Map.TryGetValue(request.Path, out var handler) && handler(request) is string text)
                    {
                        reply = Encoding.UTF8.GetBytes(text);
                    }
                    if (reply == null)
                    {
                        status = 404;
                        reply = Encoding.UTF8.GetBytes("Not found: " + request.Path);
                        type = "text/plain";
                    }
                }
                catch (Exception e)
                {
                    status = 400;
                    reply = Encoding.UTF8.GetBytes(e.Message);
                    type = "text/plain";
                }
            }
            Log?.Invoke($"{request.Method} /{request.Path} -> {status}");
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = reply.Length;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        private static void ParseFields(string text, Dictionary<string, string> fields)
        {
            foreach (var part in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = part.IndexOf('=');
                string name = equals < 0 ? part : part.Substring(0, equals);
                fields[WebUtility.UrlDecode(name)] = equals < 0 ? "" : WebUtility.UrlDecode(part.Substring(equals + 1));
            }
        }
    }

    internal static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string dataDir = args.Length > 1 ? args[1] : "data";
            var server = new LocalServer { Log = Console.WriteLine };
            port = server.Start(port, dataDir);
            Console.WriteLine($"Listening on http://127.0.0.1:{port} (data: {server.DataDir})");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
