using System;
using SimpleJSON;

namespace TorroLor.GameServer
{
    /// <summary>
    /// The player of this device as the game server knows it. A new player makes its own id and the
    /// private key its updates are signed with. The weekly score is the score gained since the
    /// start of the current week (weeks start on Monday, 00:00 UTC).
    /// </summary>
    public class LocalPlayer
    {
        private const long kWeekSeconds = 7 * 24 * 60 * 60;
        // The Unix epoch was a Thursday; this shift makes weeks start on Monday.
        private const long kWeekShift = 3 * 24 * 60 * 60;

        private long week;
        private double weekStartScore;

        public LocalPlayer()
        {
            Id = Guid.NewGuid().ToString("N");
            PrivateKey = Guid.NewGuid().ToString("N");
            Nick = Icon = Country = string.Empty;
        }

        public LocalPlayer(LocalPlayer other)
        {
            Id = other.Id;
            PrivateKey = other.PrivateKey;
            Nick = other.Nick;
            Icon = other.Icon;
            Country = other.Country;
            SubscriptionId = other.SubscriptionId;
            Score = other.Score;
            HardCurrency = other.HardCurrency;
            WeeklyScore = other.WeeklyScore;
            week = other.week;
            weekStartScore = other.weekStartScore;
        }

        public LocalPlayer(JSONNode save)
        {
            Id = save["id"].Value;
            PrivateKey = save["key"].Value;
            Nick = save["nick"].Value;
            Icon = save["icon"].Value;
            Country = save["country"].Value;
            SubscriptionId = save["sub"].IsNull ? null : save["sub"].Value;
            Score = save["score"].AsDouble;
            HardCurrency = save["hard"].AsDouble;
            WeeklyScore = save["weekly"].AsDouble;
            week = save["week"].AsLong;
            weekStartScore = save["week_start"].AsDouble;
        }

        public string Id { get; protected set; }
        public string PrivateKey { get; protected set; }
        public string Nick { get; protected set; }
        public string Icon { get; protected set; }
        public string Country { get; protected set; }
        public string SubscriptionId { get; protected set; }
        public double Score { get; protected set; }
        public double HardCurrency { get; protected set; }
        public double WeeklyScore { get; private set; }

        /// <summary>
        /// now is Unix seconds. The first call in a new week starts that week's count from the current score.
        /// </summary>
        public void UpdateWeeklyScore(long now)
        {
            long currentWeek = (now + kWeekShift) / kWeekSeconds;
            if (currentWeek != week)
            {
                week = currentWeek;
                weekStartScore = Score;
            }
            WeeklyScore = Math.Max(0, Score - weekStartScore);
        }

        public JSONNode ToJson()
        {
            JSONObject json = new JSONObject();
            json.Add("id", Id);
            json.Add("key", PrivateKey);
            json.Add("nick", Nick);
            json.Add("icon", Icon);
            json.Add("country", Country);
            json.Add("sub", SubscriptionId);
            json.Add("score", Score);
            json.Add("hard", HardCurrency);
            json.Add("weekly", WeeklyScore);
            json.Add("week", week);
            json.Add("week_start", weekStartScore);
            return json;
        }
    }
}
