/*
 * Fills a player profile from one clans-server JSON node in the constructor; every setter is
 * private, so the profile stays as loaded and a fresh answer needs a new object.
 */
using TorroLor.Clans.Model.PlayerProfiles;
using SimpleJSON;

namespace TorroLor.Clans.Model
{
    /// <summary>
    /// A player's profile as the clans server knows it.
    /// </summary>
    internal class PlayerMainInfo : IPlayerProfile
    {
        internal PlayerMainInfo(JSONNode node)
        {
            Id = node["id"];
            Nickname = node["nick"];
            // Null unless the icon field parses as an integer.
            Icon = Icon.FromJson(node["icon"]);
            Country = node["country"];
            Score = node["score"].AsLong;
            WeeklyScore = node["weekly_score"].AsLong;
            SubscriptionId = node["subscription_id"];
        }

        public string Id { get; private set; }
        public string Nickname { get; private set; }
        public Icon Icon { get; private set; }
        public string Country { get; private set; }
        public long Score { get; private set; }
        public long WeeklyScore { get; private set; }
        public string SubscriptionId { get; private set; }
    }
}
