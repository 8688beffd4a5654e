// Stand-in for the game's servers (they can't be had): the time server, the RENRIREN backend, the game server
// and the clans server, in one small HTTP program on 127.0.0.1. State is kept in memory; files come from the data folder.
//
// Contract for the other route files of this project (e.g. Clans.cs), all in namespace Bathyscapher.Server:
// - Routes.Map: Dictionary<string, Func<Request, string>> from a path to its handler. The path is the URL path
//   without the leading and trailing '/' and without the query, e.g. "clans/clan/get" for
//   http://127.0.0.1:8080/clans/clan/get?id=1. Every method (GET, POST) reaches the same handler.
// - Request: Method, Path (as above), Query and Form (Dictionary<string, string>, URL-decoded; Form is the
//   form-urlencoded body, empty otherwise), Body (the raw body text), Server (the LocalServer that got it:
//   DataDir, Config = data/GCConfig.json parsed as a JsonNode).
// - A handler returns the reply body (sent as JSON, HTTP 200). Returning null answers 404; throwing answers
//   400 with the exception's message.
// - `static partial void AddClans();` is implemented in Clans.cs; it adds its handlers to Routes.Map (paths
//   under "clans/") and is called once, when Routes is first used. State kept in static fields is shared by
//   every LocalServer of the process.
// - Base URL in data/GCConfig.json is http://127.0.0.1:8080; the parts: "time", "renriren/...", "game/...", "clans/...".
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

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

        static Routes()
        {
            AddClans();
        }

        static partial void AddClans();
    }

    public sealed class LocalServer
    {
        public string DataDir { get; private set; }
        public JsonNode Config { get; private set; }
    }
}
