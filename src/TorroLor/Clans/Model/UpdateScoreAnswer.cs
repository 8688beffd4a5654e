using SimpleJSON;

namespace TorroLor.Clans.Model
{
    /// <summary>
    /// The scores the server holds after an update: the player's and the clan's (0 without one).
    /// </summary>
    internal class UpdateScoreAnswer
    {
        internal UpdateScoreAnswer(JSONNode node)
        {
            Score = node["score"].AsLong;
            ClanScore = node["clan_score"].AsLong;
        }

        internal long Score { get; private set; }
        internal long ClanScore { get; private set; }
    }
}
