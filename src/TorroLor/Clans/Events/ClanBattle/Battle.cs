using System.Collections.Generic;
using SimpleJSON;

namespace TorroLor.Clans.Events.ClanBattle
{
    /// <summary>
    /// One clan battle: its time span (unix seconds), the standings best first, and the place of
    /// the player's clan in the clan top (0 when it is not placed). The standings are final once
    /// the server sends them after the end.
    /// </summary>
    public class Battle
    {
        public readonly long id;

        internal Battle(JSONNode node)
        {
            id = node["id"].AsLong;
            StartDate = node["start_date"].AsLong;
            EndDate = node["end_date"].AsLong;
            FinalBattleDataWasLoaded = node["final"].AsBool;
            TopPlace = node["top_place"].AsInt;
            var clans = new List<ClanData>();
            JSONNode clansNode = node["clans"];
            for (int i = 0; i < clansNode.Count; i++)
            {
                clans.Add(new ClanData(clansNode[i]));
            }
            ClansData = clans;
        }

        public long StartDate { get; private set; }
        public long EndDate { get; private set; }
        public bool FinalBattleDataWasLoaded { get; private set; }
        public int TopPlace { get; private set; }
        public IList<ClanData> ClansData { get; private set; }

        public bool IsOnProcess(long now)
        {
            return StartDate <= now && now < EndDate;
        }

        /// <summary>
        /// 1-based place of the clan in the standings, 0 when it did not take part.
        /// </summary>
        internal int PlaceOf(string clanId)
        {
            for (int i = 0; i < ClansData.Count; i++)
            {
                if (ClansData[i].id == clanId)
                {
                    return i + 1;
                }
            }
            return 0;
        }
    }
}
