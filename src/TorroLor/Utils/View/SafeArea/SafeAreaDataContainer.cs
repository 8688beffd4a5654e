using System.Collections.Generic;

namespace TorroLor.Utils.View.SafeArea
{
    /// <summary>
    /// Safe-area data published by key ("game") for views that place themselves by hand.
    /// </summary>
    public static class SafeAreaDataContainer
    {
        private static readonly Dictionary<string, SafeAreaData> dataByKey = new Dictionary<string, SafeAreaData>();

        /// <summary>
        /// False with a default value while nothing was published under the key.
        /// </summary>
        public static bool TryGetData(string key, out SafeAreaData data)
        {
            return dataByKey.TryGetValue(key, out data);
        }

        internal static void SetData(string key, SafeAreaData data)
        {
            dataByKey[key] = data;
        }
    }
}
