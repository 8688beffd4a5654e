// Stand-in for the game's servers (they can't be had): the time server (TorroLor/Chronometer), the RENRIREN
// backend (TorroLor/RENRIREN NetworkBehaviour) and the game server (TorroLor.GameServer.Connection). Every reply the
// client checks is computed from the request with the keys of data/GCConfig.json, as the client checks it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Bathyscapher.Server
{
    public sealed partial class LocalServer
    {
        internal readonly Dictionary<string, Dictionary<string, string>> Players = new Dictionary<string, Dictionary<string, string>>();
        internal readonly Dictionary<string, Dictionary<string, string>> Devices = new Dictionary<string, Dictionary<string, string>>();
        internal readonly HashSet<string> SignedPrivacy = new HashSet<string>();
        internal byte[] Archive = new byte[0];
    }

    public static partial class Routes
    {
        private const int FilesVersion = 1;
        private const int FilesGroup = 0;
        private const string ArchiveName = "files/resources.zip";

        private static void AddGameServers()
        {
            Map["time"] = Time;
            Map["renriren/launch/first"] = Renriren(r => { r.Server.Devices[r.Form["device_id"]] = new Dictionary<string, string>(r.Form); return new JsonObject(); });
            Map["renriren/version/check"] = Renriren(VersionCheck);
            Map["renriren/app/info"] = Renriren(r => { r.Server.Devices[r.Form["device_id"]] = new Dictionary<string, string>(r.Form); return new JsonObject(); });
            Map["renriren/code/redeem"] = Renriren(RedeemCode);
            Map["renriren/privacy/signup"] = Renriren(r => { r.Server.SignedPrivacy.Add(r.Form.GetValueOrDefault("player_id") ?? ""); return new JsonObject { ["signed"] = true }; });
            Map["renriren/purchase/android"] = Renriren(Purchase);
            Files["renriren/" + ArchiveName] = r => r.Server.Archive;
            Map["game/player/create"] = CreatePlayer;
            Map["game/player/update"] = UpdatePlayer;
        }

        private static JsonNode Setting(Request r, string config, string part, string key) => r.Server.Config[config]?[part]?[key];

        private static string Md5(string text) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        private static string FileHash(string prefix, byte[] bytes, string secret) =>
            prefix + "-" + Md5(Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant() + prefix + secret);

        private static string Signed(Dictionary<string, string> fields, string without) =>
            string.Join("&", fields.Where(p => p.Key != without).OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));

        private static JsonObject Error(int code, string message) => new JsonObject { ["error_code"] = code, ["error"] = message };

        // GET {url}?{saltKey}={salt}: out_key = md5(time + salt + apiKey)
        private static string Time(Request r)
        {
            string saltKey = (string)Setting(r, "chronometer", "timeModuleParams", "saltKey");
            if (saltKey == null || !r.Query.TryGetValue(saltKey, out var salt))
            {
                return new JsonObject { ["action"] = "time", ["error_code"] = 1 }.ToJsonString();
            }
            string time = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + r.Server.ClockShift).ToString();
            string key = Md5(time + salt + (string)Setting(r, "chronometer", "timeModuleParams", "apiKey"));
            return new JsonObject { ["action"] = "time", ["error_code"] = 0, ["response"] = new JsonObject { ["time"] = time, ["out_key"] = key } }.ToJsonString();
        }

        // Every RENRIREN request is signed: key = md5(sorted "name=value" of the other fields joined by '&' + rand_key + secretKey).
        private static Func<Request, string> Renriren(Func<Request, JsonObject> handler)
        {
            return r =>
            {
                JsonObject reply;
                if (!r.Form.TryGetValue("key", out var key) || !r.Form.TryGetValue("rand_key", out var randKey) || !r.Form.ContainsKey("device_id"))
                {
                    reply = Error(1, "Unsigned request");
                }
                else if (r.Form.GetValueOrDefault("api_key") != (string)Setting(r, "renriren", "renrirenConfiguration", "apiKey"))
                {
                    reply = Error(2, "Unknown api_key");
                }
                else if (Md5(Signed(r.Form, "key") + randKey + (string)Setting(r, "renriren", "renrirenConfiguration", "secretKey")) != key)
                {
                    reply = Error(3, "Wrong key");
                }
                else
                {
                    reply = handler(r);
                    reply["error_code"] ??= 0;
                }
                return reply.ToJsonString();
            };
        }

        // The flags live in <data>/server/version.json, read on each request: an app_version below its
        // min_app_version needs a forced update.
        private static JsonObject VersionCheck(Request r)
        {
            JsonNode settings = JsonNode.Parse(File.ReadAllText(Path.Combine(r.Server.DataDir, "server", "version.json")));
            var q = new JsonObject
            {
                ["need_forced_update"] = Version.Parse(r.Form["app_version"]) < Version.Parse((string)settings["min_app_version"]),
                ["show_rating"] = (bool)settings["show_rating"],
                ["time_rating_reset"] = (long)settings["time_rating_reset"],
                ["is_prod"] = (bool)settings["is_prod"],
                ["use_local_files"] = (bool)settings["use_local_files"],
                ["need_appinfo"] = r.Form.GetValueOrDefault("first") == "1"
            };
            string dir = Path.Combine(r.Server.DataDir, "RENRIREN");
            string[] paths = Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories) : new string[0];
            if (paths.Length > 0)
            {
                // The archive holds the data folder's RENRIREN files under Resources/; the client unzips it into
                // files/<version>_<group>/ and reads them from its Resources/ folder.
                string secret = (string)Setting(r, "renriren", "renrirenConfiguration", "secretKey");
                string prefix = FilesVersion.ToString();
                var list = new JsonArray();
                var stream = new MemoryStream();
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (string path in paths.OrderBy(p => p, StringComparer.Ordinal))
                    {
                        string name = Path.GetRelativePath(dir, path).Replace('\\', '/');
                        byte[] bytes = File.ReadAllBytes(path);
                        using (var entry = zip.CreateEntry("Resources/" + name).Open())
                        {
                            entry.Write(bytes, 0, bytes.Length);
                        }
                        list.Add(new JsonObject { ["filename"] = name, ["hash"] = FileHash(prefix, bytes, secret) });
                    }
                }
                r.Server.Archive = stream.ToArray();
                q["files"] = new JsonObject
                {
                    ["version"] = FilesVersion,
                    ["player_group"] = FilesGroup,
                    ["hash"] = FileHash(prefix, r.Server.Archive, secret),
                    ["zip"] = ArchiveName,
                    ["resources_list"] = list
                };
            }
            return new JsonObject { ["q"] = q };
        }

        // Codes live in <data>/server/codes.json: { "CODE": { ...action_data... } }, read on each request.
        private static JsonObject RedeemCode(Request r)
        {
            string path = Path.Combine(r.Server.DataDir, "server", "codes.json");
            JsonNode codes = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
            JsonNode data = codes?[r.Form.GetValueOrDefault("code") ?? ""];
            return data == null ? Error(4, "Unknown code") : new JsonObject { ["action_data"] = data.DeepClone() };
        }

        // Purchases are never verified: out_key = md5("verify" + "false" + product + device_id + rand_key + secretKey).
        private static JsonObject Purchase(Request r)
        {
            string product = r.Form.GetValueOrDefault("product_id") ?? r.Form.GetValueOrDefault("iap");
            string secret = (string)Setting(r, "renriren", "renrirenConfiguration", "secretKey");
            return new JsonObject { ["verify"] = false, ["out_key"] = Md5("verifyfalse" + product + r.Form["device_id"] + r.Form["rand_key"] + secret) };
        }

        private static JsonObject PublicPlayer(Dictionary<string, string> player)
        {
            var json = new JsonObject();
            foreach (var pair in player.Where(p => p.Key != "private_key"))
            {
                json[pair.Key] = pair.Value;
            }
            return json;
        }

        private static string CreatePlayer(Request r)
        {
            string id = r.Form.GetValueOrDefault("id");
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(r.Form.GetValueOrDefault("private_key")))
            {
                throw new ArgumentException("A player needs an id and a private_key");
            }
            if (r.Server.Players.TryGetValue(id, out var known) && known["private_key"] != r.Form["private_key"])
            {
                throw new ArgumentException("Player " + id + " exists");
            }
            r.Server.Players[id] = new Dictionary<string, string>(r.Form);
            return PublicPlayer(r.Server.Players[id]).ToJsonString();
        }

        // sign = md5(sorted "name=value" of the other fields joined by '&' + the private key given at creation).
        private static string UpdatePlayer(Request r)
        {
            if (!r.Server.Players.TryGetValue(r.Form.GetValueOrDefault("id") ?? "", out var player))
            {
                return null;
            }
            if (Md5(Signed(r.Form, "sign") + player["private_key"]) != r.Form.GetValueOrDefault("sign"))
            {
                throw new ArgumentException("Wrong sign");
            }
            foreach (var pair in r.Form.Where(p => p.Key != "sign"))
            {
                player[pair.Key] = pair.Value;
            }
            return PublicPlayer(player).ToJsonString();
        }
    }
}
