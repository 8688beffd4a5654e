/*
 * Parses a full game configuration text: the base reads product, version and code, then data and
 * collections are built from their keys.
 */
namespace DrasaRa.Bathyscapher.Model.Core.Configuration
{
    using SimpleJSON;

    public class GameConfiguration : BaseConfiguration
    {
        public readonly Data data;
        public readonly Collections collections;

        public GameConfiguration(string config) : this(JSON.Parse(config))
        {
        }

        private GameConfiguration(JSONNode node) : base(node)
        {
            data = new Data(node["data"]);
            collections = new Collections(node["collections"]);
        }
    }
}
