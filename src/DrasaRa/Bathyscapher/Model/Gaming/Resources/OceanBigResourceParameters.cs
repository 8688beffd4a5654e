/*
 * Adds nothing to the base class, which reads only the JSON tutorial speed factor.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Resources
{
    public class OceanBigResourceParameters : BasicOceanResourceParameters
    {
        public OceanBigResourceParameters(JSONNode node) : base(node)
        {
        }
    }
}
