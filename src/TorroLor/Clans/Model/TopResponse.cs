using System.Collections.Generic;
using SimpleJSON;

namespace TorroLor.Clans.Model
{
    /// <summary>
    /// A clan top, best first, with the place of the player's clan (0 when it is not placed).
    /// </summary>
    internal class TopResponse
    {
        private TopResponse()
        {
        }

        internal List<Clan> Clans { get; private set; }
        internal long UserClanPlace { get; private set; }

        /// <summary>
        /// With clansInDictionary the clans come keyed by id, otherwise as a list in top order.
        /// </summary>
        internal static TopResponse Build(JSONNode data, bool clansInDictionary)
        {
            var response = new TopResponse { Clans = new List<Clan>(), UserClanPlace = data["user_clan_place"].AsLong };
            JSONNode clans = data["clans"];
            if (clansInDictionary)
            {
                foreach (var pair in clans.ChildsWithKeys)
                {
                    response.Clans.Add(new Clan(pair.Value));
                }
                response.Clans.Sort((x, y) => y.Score.CompareTo(x.Score));
            }
            else
            {
                for (int i = 0; i < clans.Count; i++)
                {
                    response.Clans.Add(new Clan(clans[i]));
                }
            }
            return response;
        }
    }
}
