using TorroLor.Clans.Events.ClanBattle;
using SimpleJSON;

namespace TorroLor.Clans
{
    /// <summary>
    /// The clan parameters file: the battle defaults sit under "battle_event", beside the hard
    /// currency prices of creating and of editing a clan and the lengths a clan name may have. A
    /// missing file gives the defaults' own fallbacks and zeros.
    /// </summary>
    public class ClanParams
    {
        public readonly BattleEvent.Defaults battleEvent;
        public readonly long createClanPrice;
        public readonly long updateClanPrice;
        public readonly int clanNameMinLength;
        public readonly int clanNameMaxLength;

        public ClanParams(JSONNode node)
        {
            battleEvent = new BattleEvent.Defaults(node != null ? node["battle_event"] : null);
            node = node ?? new JSONObject();
            createClanPrice = node["create_clan_price"].AsLong;
            updateClanPrice = node["update_clan_price"].AsLong;
            clanNameMinLength = node["clan_name_min_length"].AsInt;
            clanNameMaxLength = node["clan_name_max_length"].AsInt;
        }
    }
}
