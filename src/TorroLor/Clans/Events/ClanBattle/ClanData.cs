using SimpleJSON;

namespace TorroLor.Clans.Events.ClanBattle
{
    /// <summary>
    /// A clan's standing in a battle: its id and the score it gained.
    /// </summary>
    public class ClanData
    {
        public readonly string id;

        internal ClanData(JSONNode node)
        {
            id = node["id"];
            Score = node["score"].AsDouble;
        }

        public double Score { get; private set; }
    }
}
