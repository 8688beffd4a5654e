/*
 * Fills an EntitiesContainer with LocationFlags entries, building each one from its JSON node
 * through CreateEntity.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;

using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.LocationFlags {
    public class LocationFlagsDataContainer : EntitiesContainer<LocationFlags> {
        public LocationFlagsDataContainer(JSONNode node) : base(node) { }

        protected override LocationFlags CreateEntity(JSONNode node) {
            return new LocationFlags(node);
        }
    }
}
