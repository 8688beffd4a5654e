// Stand-in for the game's clans server (it can't be had): the routes under "clans/" that TorroLor.Clans.ClanCore
// sends, answering with the shapes its converters read (src/TorroLor/Clans/Networking). Every request is a JSON POST
// carrying "player_id" and "player_key": a player's first request sets the key, a later one with another key fails.
// A failure answers {"error_code": n, "error": "..."}. Kept in memory, per LocalServer: players, clans with their
// members and join requests, scores, the clan timelines, the battles with their standings and the rewards taken.
// A player waits on one join request at a time, with no clan: that clan is the one their standing names.
// The top is of every clan (type 1) or of the clans of the player's country, a clan's being its creator's (type 0).
// Battles follow the time server's clock (ClockShift included): battle n runs from n * BattlePeriod for
// BattleDuration seconds. Every clan with members fights; its battle score is the distance (the "kilometer" of the
// score update's "additional") its members travel during the battle. When a battle is first read after its end,
// its standings and the clan top places (by the members' total score, as many as "top_reward_places" of
// <data>/server/clans.json, read then) are frozen. The timeline comes newest first.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Bathyscapher.Server
{
    public sealed partial class LocalServer
    {
        internal readonly ClansState Clans = new ClansState();
    }

    internal sealed class ClansState
    {
        public readonly Dictionary<string, ClanPlayer> Players = new Dictionary<string, ClanPlayer>();
        public readonly Dictionary<string, ClanRecord> Clans = new Dictionary<string, ClanRecord>();
        public readonly Dictionary<long, BattleRecord> Battles = new Dictionary<long, BattleRecord>();
        public long NextId = 1, NextClanId = 1;
    }

    internal sealed class ClanPlayer
    {
        public string Id, Key, Nick = "", Icon = "", Country = "", SubscriptionId = "", ClanId, KickerId;
        public double Score, WeeklyScore, Kilometer = -1;
        public long OnlineDate;
        public int Status = 3; // TorroLor.Clans.Model.UserStatus: InClan, Kicked, Left, NoClan, ClanDisbanded
    }

    internal sealed class ClanRecord
    {
        public string Id, Title, Description, Icon, Country;
        public bool IsPublic;
        public int Capacity = 30;
        public readonly Dictionary<string, (int Role, long JoinDate)> Members = new Dictionary<string, (int, long)>();
        public readonly Dictionary<string, long> Requests = new Dictionary<string, long>();
        public readonly List<JsonObject> Timeline = new List<JsonObject>();
    }

    internal sealed class BattleRecord
    {
        public long Id, Start, End;
        public readonly Dictionary<string, double> Scores = new Dictionary<string, double>();
        public List<(string Clan, double Score)> Final;
        public Dictionary<string, int> TopPlaces;
        public readonly HashSet<string> Taken = new HashSet<string>();
    }

    public static partial class Routes
    {
        private const long BattlePeriod = 24 * 3600;
        private const long BattleDuration = 12 * 3600;
        private const int Member = 1, Moderator = 2, Administrator = 3;
        private const int InClan = 0, Kicked = 1, Left = 2, NoClan = 3;
        private const int MessageItem = 0, JoinedItem = 1, LeftItem = 2, KickedItem = 3, PromotedItem = 4;

        static partial void AddClans()
        {
            Clans("user/get", UserGet);
            Clans("score/update", ScoreUpdate);
            Clans("player/get", (r, s, p, b) => s.Players.TryGetValue(Text(b, "id") ?? "", out var other) ? PlayerJson(other) : Error(4, "Unknown player"));
            Clans("clan/get", (r, s, p, b) => s.Clans.TryGetValue(Text(b, "id") ?? "", out var clan) ? new JsonObject { ["clan"] = ClanJson(s, clan, true) } : Error(4, "Unknown clan"));
            Clans("clan/list", (r, s, p, b) => new JsonObject { ["clans"] = new JsonArray(s.Clans.Values.Where(c => c.IsPublic && c.Members.Count < c.Capacity).Select(c => (JsonNode)ClanJson(s, c, false)).ToArray()) });
            Clans("clan/create", ClanCreate);
            Clans("clan/update", ClanUpdate);
            Clans("clan/join", ClanJoin);
            Clans("clan/leave", (r, s, p, b) => Leave(s, p, Left, null, Now(r)) ? UserGet(r, s, p, b) : Error(5, "Not in a clan"));
            Clans("clan/requests", (r, s, p, b) => StaffClan(s, p) is ClanRecord clan
                ? new JsonObject { ["incoming"] = new JsonObject(clan.Requests.Select(q => KeyValuePair.Create(q.Key, (JsonNode)UserJson(s, q.Key, 0, q.Value)))) }
                : Error(5, "Not a clan administrator or moderator"));
            Clans("clan/promote", ClanPromote);
            Clans("clan/kick", ClanKick);
            Clans("top", (r, s, p, b) =>
            {
                var top = ClanTop(s).Where(c => Number(b, "type") == 1 || c.Country == p.Country).ToList();
                return new JsonObject { ["clans"] = new JsonArray(top.Take(100).Select(c => (JsonNode)ClanJson(s, c, false)).ToArray()), ["user_clan_place"] = p.ClanId == null || p.Status != InClan ? 0 : top.FindIndex(c => c.Id == p.ClanId) + 1 };
            });
            Clans("timeline/get", (r, s, p, b) => UserClan(s, p) is ClanRecord clan
                ? new JsonObject { ["timeline"] = new JsonArray(clan.Timeline.Where(i => (long)i["id"] > Number(b, "from_id")).Reverse().Select(i => i.DeepClone()).ToArray()) }
                : Error(5, "Not in a clan"));
            Clans("message/send", (r, s, p, b) =>
            {
                if (!(UserClan(s, p) is ClanRecord clan)) return Error(5, "Not in a clan");
                AddItem(s, clan, MessageItem, p.Id, Text(b, "text") ?? "", Now(r));
                return new JsonObject { ["sent"] = true };
            });
            Clans("battle/get", BattleGet);
            Clans("battle/reward", BattleReward);
        }

        // Parses the JSON body and checks the player's key before the handler runs.
        private static void Clans(string path, Func<Request, ClansState, ClanPlayer, JsonObject, JsonObject> handler)
        {
            Map["clans/" + path] = r =>
            {
                var body = (string.IsNullOrWhiteSpace(r.Body) ? null : JsonNode.Parse(r.Body)) as JsonObject ?? new JsonObject();
                string id = Text(body, "player_id"), key = Text(body, "player_key") ?? "";
                if (string.IsNullOrEmpty(id)) return Error(1, "No player_id").ToJsonString();
                var state = r.Server.Clans;
                if (!state.Players.TryGetValue(id, out var player))
                {
                    state.Players[id] = player = new ClanPlayer { Id = id, Key = key };
                }
                else if (player.Key != key)
                {
                    return Error(3, "Wrong player_key").ToJsonString();
                }
                player.OnlineDate = Now(r);
                return handler(r, state, player, body).ToJsonString();
            };
        }

        private static long Now(Request r) => DateTimeOffset.UtcNow.ToUnixTimeSeconds() + r.Server.ClockShift;

        private static string Text(JsonObject body, string key) => body[key]?.ToString();

        private static double Number(JsonObject body, string key) =>
            double.TryParse(body[key]?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;

        // The profile fields sent with user/get and score/update.
        private static void ReadProfile(ClanPlayer player, JsonObject body)
        {
            player.Nick = Text(body, "nick") ?? player.Nick;
            player.Icon = Text(body, "icon") ?? player.Icon;
            player.Country = Text(body, "country") ?? player.Country;
            player.SubscriptionId = Text(body, "subscription_id") ?? player.SubscriptionId;
            if (body["score"] != null) player.Score = Number(body, "score");
            if (body["weekly_score"] != null) player.WeeklyScore = Number(body, "weekly_score");
        }

        private static ClanRecord UserClan(ClansState s, ClanPlayer p) =>
            p.Status == InClan && p.ClanId != null && s.Clans.TryGetValue(p.ClanId, out var clan) ? clan : null;

        private static ClanRecord StaffClan(ClansState s, ClanPlayer p) =>
            UserClan(s, p) is ClanRecord clan && clan.Members[p.Id].Role >= Moderator ? clan : null;

        private static double ClanScore(ClansState s, ClanRecord clan) => clan.Members.Keys.Sum(id => s.Players[id].Score);

        private static List<ClanRecord> ClanTop(ClansState s) =>
            s.Clans.Values.Where(c => c.Members.Count > 0).OrderByDescending(c => ClanScore(s, c)).ThenBy(c => c.Id, StringComparer.Ordinal).ToList();

        private static JsonObject PlayerJson(ClanPlayer p) => new JsonObject
        {
            ["id"] = p.Id, ["nick"] = p.Nick, ["icon"] = p.Icon, ["country"] = p.Country, ["score"] = (long)p.Score,
            ["weekly_score"] = (long)p.WeeklyScore, ["subscription_id"] = p.SubscriptionId
        };

        private static JsonObject UserJson(ClansState s, string id, int role, long joinDate)
        {
            var p = s.Players[id];
            return new JsonObject { ["id"] = id, ["role"] = role, ["score"] = (long)p.Score, ["online_date"] = p.OnlineDate, ["join_date"] = joinDate };
        }

        private static JsonObject ClanJson(ClansState s, ClanRecord clan, bool withUsers)
        {
            var node = new JsonObject
            {
                ["id"] = clan.Id, ["title"] = clan.Title, ["description"] = clan.Description, ["icon"] = clan.Icon,
                ["score"] = (long)ClanScore(s, clan), ["amount"] = clan.Members.Count, ["capacity"] = clan.Capacity, ["is_public"] = clan.IsPublic
            };
            if (withUsers)
            {
                node["users"] = new JsonObject(clan.Members.Select(m => KeyValuePair.Create(m.Key, (JsonNode)UserJson(s, m.Key, m.Value.Role, m.Value.JoinDate))));
            }
            return node;
        }

        private static void AddItem(ClansState s, ClanRecord clan, int type, string playerId, string text, long now)
        {
            clan.Timeline.Add(new JsonObject { ["id"] = s.NextId++, ["feedType"] = type, ["date"] = now, ["playerId"] = playerId, ["text"] = text });
        }

        private static JsonObject UserGet(Request r, ClansState s, ClanPlayer p, JsonObject b)
        {
            ReadProfile(p, b);
            var reply = new JsonObject { ["status"] = p.Status, ["kicker_id"] = p.KickerId, ["join_requests"] = 0, ["unread_messages"] = 0 };
            if (p.ClanId != null && s.Clans.TryGetValue(p.ClanId, out var clan))
            {
                bool inClan = p.Status == InClan;
                reply["clan"] = ClanJson(s, clan, inClan);
                if (inClan)
                {
                    var member = clan.Members[p.Id];
                    reply["user"] = UserJson(s, p.Id, member.Role, member.JoinDate);
                    reply["join_requests"] = member.Role >= Moderator ? clan.Requests.Count : 0;
                    long from = (long)Number(b, "from_feed_id");
                    reply["unread_messages"] = clan.Timeline.Count(i => (int)i["feedType"] == MessageItem && (long)i["id"] > from && (string)i["playerId"] != p.Id);
                }
            }
            return reply;
        }

        private static JsonObject ScoreUpdate(Request r, ClansState s, ClanPlayer p, JsonObject b)
        {
            ReadProfile(p, b);
            double kilometer = b["additional"] is JsonObject additional && additional["kilometer"] != null ? Number(additional, "kilometer") : -1;
            var battle = Battle(r, s, Now(r));
            if (UserClan(s, p) is ClanRecord clan && p.Kilometer >= 0 && kilometer > p.Kilometer && Now(r) < battle.End)
            {
                battle.Scores[clan.Id] = battle.Scores.GetValueOrDefault(clan.Id) + kilometer - p.Kilometer;
            }
            if (kilometer >= 0) p.Kilometer = kilometer;
            var userClan = UserClan(s, p);
            return new JsonObject { ["score"] = (long)p.Score, ["clan_score"] = userClan == null ? 0 : (long)ClanScore(s, userClan) };
        }

        private static JsonObject ClanCreate(Request r, ClansState s, ClanPlayer p, JsonObject b)
        {
            if (UserClan(s, p) != null) return Error(6, "Already in a clan");
            string title = Text(b, "title");
            if (string.IsNullOrWhiteSpace(title)) return Error(1, "No title");
            var clan = new ClanRecord
            {
                Id = (s.NextClanId++).ToString(CultureInfo.InvariantCulture), Title = title, Description = Text(b, "description") ?? "",
                Icon = Text(b, "icon") ?? "0", IsPublic = b["is_public"] == null || b["is_public"].ToString() == "true", Country = p.Country
            };
            s.Clans[clan.Id] = clan;
            Enter(s, clan, p, Administrator, Now(r));
            return ClanJson(s, clan, true);
        }

        // The administrator renames the clan, changes its icon and whether it is public.
        private static JsonObject ClanUpdate(Request r, ClansState s, ClanPlayer p, JsonObject b)
        {
            string title = Text(b, "title");
            if (!(UserClan(s, p) is ClanRecord clan) || clan.Members[p.Id].Role != Administrator || string.IsNullOrWhiteSpace(title))
            {
                return new JsonObject { ["successful"] = false };
            }
            clan.Title = title;
            clan.Icon = Text(b, "icon") ?? clan.Icon;
            clan.IsPublic = b["is_public"] == null || b["is_public"].ToString() == "true";
            return new JsonObject { ["successful"] = true, ["updated_clan"] = ClanJson(s, clan, true) };
        }

        // A public clan with room takes the player at once; a private one gets a join request, in place of an older one.
        private static JsonObject ClanJoin(Request r, ClansState s, ClanPlayer p, JsonObject b)
        {
            if (UserClan(s, p) != null) return Error(6, "Already in a clan");
            if (!s.Clans.TryGetValue(Text(b, "clan_id") ?? "", out var clan)) return Error(4, "Unknown clan");
            if (clan.Members.Count >= clan.Capacity) return Error(6, "The clan is full");
            if (!clan.IsPublic)
            {
                foreach (var other in s.Clans.Values) other.Requests.Remove(p.Id);
                clan.Requests[p.Id] = Now(r);
                (p.ClanId, p.Status, p.KickerId) = (clan.Id, NoClan, null);
            }
            else
            {
                Enter(s, clan, p, Member, Now(r));
            }
            return UserGet(r, s, p, b);
        }

        private static void Enter(ClansState s, ClanRecord clan, ClanPlayer p, int role, long now)
        {
            foreach (var other in s.Clans.Values) other.Requests.Remove(p.Id);
            clan.Members[p.Id] = (role, now);
            p.ClanId = clan.Id;
            p.Status = InClan;
            p.KickerId = null;
            AddItem(s, clan, JoinedItem, p.Id, "", now);
        }

        // The last member leaving disbands the clan; a leaving administrator hands over to the oldest member.
        private static bool Leave(ClansState s, ClanPlayer p, int status, string kicker, long now)
        {
            if (!(UserClan(s, p) is ClanRecord clan)) return false;
            bool wasAdmin = clan.Members[p.Id].Role == Administrator;
            clan.Members.Remove(p.Id);
            p.Status = status;
            p.KickerId = kicker;
            AddItem(s, clan, status == Kicked ? KickedItem : LeftItem, p.Id, kicker ?? "", now);
            if (clan.Members.Count == 0)
            {
                s.Clans.Remove(clan.Id);
                p.ClanId = null;
                p.Status = NoClan;
            }
            else if (wasAdmin)
            {
                var heir = clan.Members.OrderByDescending(m => m.Value.Role).ThenBy(m => m.Value.JoinDate).First();
                clan.Members[heir.Key] = (Administrator, heir.Value.JoinDate);
            }
            return true;
        }

        // A join request is accepted as a member; a member (or moderator) is raised one role by the administrator.
        private static JsonObject ClanPromote(Request r, ClansState s, ClanPlayer p, JsonObject b)
        {
            string userId = Text(b, "user_id") ?? "";
            if (!(StaffClan(s, p) is ClanRecord clan)) return Error(5, "Not a clan administrator or moderator");
            if (clan.Requests.ContainsKey(userId))
            {
                if (clan.Members.Count >= clan.Capacity) return new JsonObject { ["promoted"] = false };
                var player = s.Players[userId];
                if (UserClan(s, player) != null)
                {
                    clan.Requests.Remove(userId);
                    return new JsonObject { ["promoted"] = false };
                }
                Enter(s, clan, player, Member, Now(r));
                return new JsonObject { ["promoted"] = true };
            }
            if (!clan.Members.TryGetValue(userId, out var member) || clan.Members[p.Id].Role != Administrator || member.Role >= Moderator)
            {
                return new JsonObject { ["promoted"] = false };
            }
            clan.Members[userId] = (member.Role + 1, member.JoinDate);
            AddItem(s, clan, PromotedItem, userId, p.Id, Now(r));
            return new JsonObject { ["promoted"] = true };
        }

        // A join request is declined; a member with a lower role is kicked.
        private static JsonObject ClanKick(Request r, ClansState s, ClanPlayer p, JsonObject b)
        {
            string userId = Text(b, "user_id") ?? "";
            if (!(StaffClan(s, p) is ClanRecord clan)) return Error(5, "Not a clan administrator or moderator");
            if (clan.Requests.Remove(userId))
            {
                s.Players[userId].ClanId = null;
                return new JsonObject { ["kicked"] = true };
            }
            if (!clan.Members.TryGetValue(userId, out var member) || member.Role >= clan.Members[p.Id].Role)
            {
                return new JsonObject { ["kicked"] = false };
            }
            return new JsonObject { ["kicked"] = Leave(s, s.Players[userId], Kicked, p.Id, Now(r)) };
        }

        // The battle that started last before now (running or over), frozen when first read after its end.
        private static BattleRecord Battle(Request r, ClansState s, long now)
        {
            long id = Math.Max(0, now / BattlePeriod);
            if (!s.Battles.TryGetValue(id, out var battle))
            {
                s.Battles[id] = battle = new BattleRecord { Id = id, Start = id * BattlePeriod, End = id * BattlePeriod + BattleDuration };
            }
            if (now >= battle.End && battle.Final == null)
            {
                battle.Final = s.Clans.Values.Where(c => c.Members.Count > 0 || battle.Scores.ContainsKey(c.Id))
                    .Select(c => (c.Id, battle.Scores.GetValueOrDefault(c.Id))).OrderByDescending(c => c.Item2).ThenBy(c => c.Id, StringComparer.Ordinal).ToList();
                var top = ClanTop(s);
                string path = Path.Combine(r.Server.DataDir, "server", "clans.json");
                int places = File.Exists(path) ? (int?)JsonNode.Parse(File.ReadAllText(path))["top_reward_places"] ?? 0 : 0;
                battle.TopPlaces = top.Take(places).Select((c, i) => (c.Id, i + 1)).ToDictionary(c => c.Id, c => c.Item2);
            }
            return battle;
        }

        private static List<(string Clan, double Score)> Standings(ClansState s, BattleRecord battle) =>
            battle.Final ?? s.Clans.Values.Where(c => c.Members.Count > 0)
                .Select(c => (c.Id, battle.Scores.GetValueOrDefault(c.Id))).OrderByDescending(c => c.Item2).ThenBy(c => c.Id, StringComparer.Ordinal).ToList();

        private static JsonObject BattleGet(Request r, ClansState s, ClanPlayer p, JsonObject b)
        {
            long now = Now(r);
            var battle = Battle(r, s, now);
            var standings = Standings(s, battle);
            string clanId = UserClan(s, p)?.Id;
            bool inBattle = clanId != null && standings.Any(c => c.Clan == clanId);
            return new JsonObject
            {
                ["battle"] = new JsonObject
                {
                    ["id"] = battle.Id, ["start_date"] = battle.Start, ["end_date"] = battle.End, ["final"] = battle.Final != null,
                    ["top_place"] = clanId != null && battle.TopPlaces != null ? battle.TopPlaces.GetValueOrDefault(clanId) : 0,
                    ["clans"] = new JsonArray(standings.Select(c => (JsonNode)new JsonObject { ["id"] = c.Clan, ["score"] = c.Score }).ToArray())
                },
                ["have_battle"] = inBattle,
                ["next_battle_time"] = (battle.Id + 1) * BattlePeriod,
                ["battle_reward_taken"] = battle.Taken.Contains("battle:" + p.Id),
                ["top_reward_taken"] = battle.Taken.Contains("top:" + p.Id)
            };
        }

        // A reward of a finished battle, once per player and kind, for a player whose clan placed.
        private static JsonObject BattleReward(Request r, ClansState s, ClanPlayer p, JsonObject b)
        {
            long id = (long)Number(b, "battle_id");
            string kind = Text(b, "kind") == "top" ? "top" : "battle";
            if (!s.Battles.TryGetValue(id, out var battle) || battle.Final == null) return Error(4, "No finished battle " + id);
            string clanId = UserClan(s, p)?.Id;
            bool placed = clanId != null && (kind == "top" ? battle.TopPlaces.ContainsKey(clanId) : battle.Final.Any(c => c.Clan == clanId));
            return new JsonObject { ["taken"] = placed && battle.Taken.Add(kind + ":" + p.Id) };
        }
    }
}
