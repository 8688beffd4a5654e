using UnityEngine;

namespace DrasaRa.Common
{
    public static class VectorUtils
    {
        /// <summary>
        /// Each component is drawn on its own between the matching components of min and max.
        /// </summary>
        public static Vector3 Range(Vector3 min, Vector3 max)
        {
            return new Vector3(
                Random.Range(min.x, max.x),
                Random.Range(min.y, max.y),
                Random.Range(min.z, max.z));
        }
    }
}
