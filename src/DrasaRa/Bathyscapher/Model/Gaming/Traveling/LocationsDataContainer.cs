/*
 * Container of Location entries. GetOceanIdById finds a location's ocean by a linear search over
 * all entries.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Traveling
{
    public class LocationsDataContainer : EntitiesContainer<Location>
    {
        public LocationsDataContainer(JSONNode node) : base(node) { }

        public int GetOceanIdById(int locationId)
        {
            foreach (var location in this)
                if (location.Id == locationId)
                    return location.ocean;

            // Any id not found in the container falls back to ocean 1.
            return 1;
        }

        protected override Location CreateEntity(JSONNode node)
        {
            return new Location(node);
        }
    }
}
