/*
 * Configuration container that parses each JSON entry into a Level.Base record.
 */
using SimpleJSON;

using DrasaRa.Bathyscapher.Model.Core.Configuration;

namespace DrasaRa.Bathyscapher.Model.Gaming.Traveling
{
    public class LevelsDataContainer : EntitiesContainer<Level.Base>
    {
        public LevelsDataContainer(JSONNode node) : base(node) { }

        protected override Level.Base CreateEntity(JSONNode node)
        {
            return new Level.Base(node);
        }
    }
}
