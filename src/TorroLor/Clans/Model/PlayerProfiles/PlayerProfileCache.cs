/*
 * Keeps player profiles by id. LoadPlayersAsync sends one player/get request per id through
 * ClanCore and stores each converted answer under its id, replacing an older one. GetCachedPlayer
 * reads the map without sending a request.
 */
using System.Collections.Generic;
using TorroLor.Clans.Networking;
using SimpleJSON;

namespace TorroLor.Clans.Model.PlayerProfiles
{
    /// <summary>
    /// Player profiles loaded by id; a load always refreshes the profiles asked for.
    /// </summary>
    internal class PlayerProfileCache
    {
        private readonly ClanCore core;
        private readonly Dictionary<string, IPlayerProfile> players = new Dictionary<string, IPlayerProfile>();

        internal PlayerProfileCache(ClanCore core)
        {
            this.core = core;
        }

        internal IPlayerProfile GetCachedPlayer(string id)
        {
            IPlayerProfile profile;
            // A null id returns null instead of reaching TryGetValue, which throws on a null key.
            return id != null && players.TryGetValue(id, out profile) ? profile : null;
        }

        /// <summary>
        /// The profiles load in parallel; onSuccess comes when all have arrived, onFail once, on
        /// the first failure.
        /// </summary>
        internal void LoadPlayersAsync(List<string> ids, Block onSuccess, FailBlock onFail)
        {
            int left = ids.Count;
            bool failed = false;
            // An empty list succeeds at once, since no answer would ever bring left to zero.
            if (left == 0)
            {
                DelegateUtils.SafeInvoke(onSuccess);
                return;
            }
            foreach (string id in ids)
            {
                JSONObject parameters = new JSONObject();
                parameters["id"] = id;
                core.Send("player/get", parameters, new GetUserMainInfoRequestConverter((info) =>
                {
                    // Stored even when another id has already failed.
                    players[id] = info;
                    // Each answer counts down the shared left: with ids a, b, c it goes 3, 2, 1,
                    // 0, and the third answer fires onSuccess. A duplicate id is requested and
                    // counted twice.
                    if (--left == 0 && !failed)
                    {
                        DelegateUtils.SafeInvoke(onSuccess);
                    }
                }), (code, message) =>
                {
                    if (!failed)
                    {
                        failed = true;
                        DelegateUtils.SafeInvoke(onFail, code, message);
                    }
                });
            }
        }
    }
}
