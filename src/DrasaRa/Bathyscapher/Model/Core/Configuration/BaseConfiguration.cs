/*
 * Parses JSON configuration text and keeps its product, version and code header values; derived
 * configurations pass an already parsed node to the protected constructor instead.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Core.Configuration
{
    public class BaseConfiguration
    {
        public readonly string product;
        public readonly string version;
        public readonly ulong code;

        public BaseConfiguration(string config) : this(JSON.Parse(config))
        {
        }

        protected BaseConfiguration(JSONNode node)
        {
            product = node["product"].Value;
            version = node["version"].Value;
            code = node["code"].AsULong;
        }
    }
}
