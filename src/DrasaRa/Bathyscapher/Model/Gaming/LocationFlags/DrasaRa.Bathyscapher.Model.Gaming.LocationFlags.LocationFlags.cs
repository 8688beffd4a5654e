/*
 * Holds one configuration entry read from JSON: a location number, a minimum and a maximum
 * distance as longs, and a maximum flag count, alongside whatever BaseEntity reads from the same
 * node.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;

using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.LocationFlags {
    public class LocationFlags : BaseEntity {
        public readonly int location;
        public readonly long minDistance;
        public readonly long maxDistance;
        public readonly int maxFlags;

        public LocationFlags(JSONNode node) : base(node) {
            location = node["location"].AsInt;
            minDistance = node["min_distance"].AsLong;
            maxDistance = node["max_distance"].AsLong;
            maxFlags = node["max_flags"].AsInt;
        }
    }
}
