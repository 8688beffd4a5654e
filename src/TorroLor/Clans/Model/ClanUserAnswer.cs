using SimpleJSON;

namespace TorroLor.Clans.Model
{
    /// <summary>
    /// The player's clan standing: status, own member entry, clan (the one left or kicked from
    /// too), who kicked, and the badge counters.
    /// </summary>
    internal class ClanUserAnswer
    {
        internal ClanUserAnswer(JSONNode node)
        {
            Status = (UserStatus)node["status"].AsInt;
            User = node["user"].Tag == JSONNodeType.Object ? new ClanUser(node["user"]) : null;
            Clan = node["clan"].Tag == JSONNodeType.Object ? new Clan(node["clan"]) : null;
            KickerId = node["kicker_id"];
            JoinRequestsCount = node["join_requests"].AsInt;
            UnreadMessagesCount = node["unread_messages"].AsLong;
        }

        internal UserStatus Status { get; private set; }
        internal ClanUser User { get; private set; }
        internal Clan Clan { get; private set; }
        internal string KickerId { get; private set; }
        internal int JoinRequestsCount { get; private set; }
        internal long UnreadMessagesCount { get; private set; }
    }
}
