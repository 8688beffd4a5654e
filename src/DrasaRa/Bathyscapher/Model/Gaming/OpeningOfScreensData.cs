/*
 * Holds thresholds read from JSON that NotificationPointsMediator uses to gate notifications:
 * kilometers plus meters for clans and artifacts, and a location id for the map.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
    public class OpeningOfScreensData
    {
        public readonly float clanM;
        public readonly long clanKm;
        public readonly int mapLocation;
        public readonly float artifactsM;
        public readonly long artifactsKm;

        public OpeningOfScreensData(JSONNode node)
        {
            clanM = node["clan_m"].AsFloat;
            clanKm = node["clan_km"].AsLong;
            mapLocation = node["map_location"].AsInt;
            artifactsM = node["artifacts_m"].AsFloat;
            artifactsKm = node["artifacts_km"].AsLong;
        }
    }
}
