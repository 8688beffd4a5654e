/*
 * Reads three notification settings from a JSON node once, at construction, into read-only fields:
 * the clans start meter, the clans session count and the ads artifact inactive time. The JSON keys
 * are fixed in the constructor.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher.ViewModel.UI
{
    public class NotificationPointsParameters 
    {
        public readonly long clansStartMeter;
        public readonly int clansSessionCount;
        public readonly float adsArtifactInactiveTime;

        public NotificationPointsParameters(JSONNode node)
        {
            clansStartMeter = node["clans_start_meter"].AsLong;
            clansSessionCount = node["clans_session_count"].AsInt;
            adsArtifactInactiveTime = node["ads_artifact_inactive_time"].AsFloat;
        }
    }
}
