using TorroLor.Clans.Events.ClanBattle;
using SimpleJSON;

namespace TorroLor.Clans
{
    /// <summary>
    /// The clan parameters file: the battle defaults sit under "battle_event". A missing file
    /// gives the defaults' own fallbacks.
    /// </summary>
    public class ClanParams
    {
        public readonly BattleEvent.Defaults battleEvent;

        public ClanParams(JSONNode node)
        {
            battleEvent = new BattleEvent.Defaults(node != null ? node["battle_event"] : null);
        }
    }
}
