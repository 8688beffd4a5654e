using TorroLor.Clans.Events.ClanBattle;
using SimpleJSON;

namespace TorroLor.Clans.Events
{
    /// <summary>
    /// The clan events the client follows; there is one, the clan battle.
    /// </summary>
    internal class EventsCore
    {
        internal EventsCore(ClanCore core)
        {
            BattleEvent = new BattleEvent(core);
        }

        internal BattleEvent BattleEvent { get; private set; }

        internal void WriteTo(JSONNode node)
        {
            BattleEvent.WriteTo(node);
        }

        internal void ReadFrom(JSONNode node)
        {
            BattleEvent.ReadFrom(node);
        }
    }
}
