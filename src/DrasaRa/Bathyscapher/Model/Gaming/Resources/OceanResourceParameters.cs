/*
 * A concrete ocean resource parameter type whose only data is the base class's tutorial speed
 * factor.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Resources
{
    public class OceanResourceParameters : BasicOceanResourceParameters
    {
        public OceanResourceParameters(JSONNode node) : base(node)
        {
        }
    }
}
