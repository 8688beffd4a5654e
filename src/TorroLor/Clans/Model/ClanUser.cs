using SimpleJSON;

namespace TorroLor.Clans.Model
{
    /// <summary>
    /// A clan member or a player asking to join (role None). Dates are unix seconds.
    /// </summary>
    internal class ClanUser
    {
        internal ClanUser(JSONNode node)
        {
            FromJson(node);
        }

        internal string Id { get; private set; }
        internal ClanRole Role { get; private set; }
        internal long Score { get; set; }
        internal long OnlineDate { get; private set; }
        internal long JoinDate { get; private set; }

        internal void FromJson(JSONNode node)
        {
            Id = node["id"];
            Role = (ClanRole)node["role"].AsInt;
            Score = node["score"].AsLong;
            OnlineDate = node["online_date"].AsLong;
            JoinDate = node["join_date"].AsLong;
        }
    }
}
