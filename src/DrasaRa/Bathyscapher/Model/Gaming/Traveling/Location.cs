/*
 * Configuration entry for a location, reading its ocean id. GetLocationNameById builds a name key,
 * so id 3 gives LOCATION_3.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Traveling
{
    public class Location : BaseEntity
    {
        public readonly int ocean;

        public Location(JSONNode node) : base(node)
        {
            ocean = node["ocean"].AsInt;
        }

        internal static string GetLocationNameById(int idLocation)
        {
            return string.Format("LOCATION_{0}", idLocation);
        }
    }
}
