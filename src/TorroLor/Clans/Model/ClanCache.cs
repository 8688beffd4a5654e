/*
 * Keeps loaded clans by id. A cached clan is returned at once unless the load is forced. Otherwise
 * a "clan/get" request is sent, the cached instance (if any) is passed to the converter, and the
 * loaded clan is stored under the requested id. Put adds clans obtained elsewhere.
 */
using System.Collections.Generic;
using TorroLor.Clans.Networking;
using SimpleJSON;

namespace TorroLor.Clans.Model
{
    /// <summary>
    /// Clans loaded by id. A clan once loaded keeps its instance; a forced load refreshes it.
    /// </summary>
    internal class ClanCache
    {
        private readonly ClanCore core;
        private readonly Dictionary<string, Clan> clans = new Dictionary<string, Clan>();

        internal ClanCache(ClanCore core)
        {
            this.core = core;
        }

        internal void LoadClanAsync(string id, bool force, Block<Clan> onSuccess, FailBlock onFail)
        {
            Clan clan;
            clans.TryGetValue(id, out clan);
            // On a cache hit without force, onSuccess runs synchronously and nothing is sent.
            if (clan != null && !force)
            {
                DelegateUtils.SafeInvoke(onSuccess, clan);
                return;
            }
            JSONObject parameters = new JSONObject();
            parameters["id"] = id;
            core.Send("clan/get", parameters, new GetClanRequestConverter(clan, (loaded) =>
            {
                // The result is stored under the requested id, not under its own Id, and it
                // replaces any earlier entry.
                clans[id] = loaded;
                DelegateUtils.SafeInvoke(onSuccess, loaded);
            }), onFail);
        }

        internal void Put(Clan clan)
        {
            // A clan without an id is not stored, and a clan with a known id replaces the instance
            // held for it.
            if (clan != null && !string.IsNullOrEmpty(clan.Id))
            {
                clans[clan.Id] = clan;
            }
        }
    }
}
