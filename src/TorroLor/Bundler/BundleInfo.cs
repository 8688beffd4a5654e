using System;
using SimpleJSON;
using UnityEngine;

namespace TorroLor.Bundler
{
    /// <summary>
    /// One bundle entry: Path is relative to StreamingAssets. Compared by reference, so an entry
    /// patched in place stays the same dictionary key.
    /// </summary>
    [Serializable]
    public class BundleInfo
    {
        [SerializeField]
        private int id;
        [SerializeField]
        private string name;
        [SerializeField]
        private string path;
        [SerializeField]
        private bool isForceCached;

        /// <summary>
        /// Reads one element of a patch's "data" array, e.g.
        /// {"id":3,"name":"repair","path":"bundles/repair","force_cached":true}; a missing id reads
        /// as 0, which the configuration drops.
        /// </summary>
        public BundleInfo(JSONNode node)
        {
            id = node["id"].AsInt;
            name = node["name"].Value;
            path = node["path"].Value;
            isForceCached = node["force_cached"].AsBool;
        }

        public int Id => id;
        public string Name => name;
        public string Path => path;
        /// <summary>
        /// True for bundles downloaded ahead, during the cache preparation at start.
        /// </summary>
        public bool IsForceCached => isForceCached;

        /// <summary>
        /// Empty name or path in the patch keep the current ones; the force-cached flag is always
        /// taken from the patch.
        /// </summary>
        internal void ApplyPatch(BundleInfo patch)
        {
            if (!string.IsNullOrEmpty(patch.name))
            {
                name = patch.name;
            }
            if (!string.IsNullOrEmpty(patch.path))
            {
                path = patch.path;
            }
            isForceCached = patch.isForceCached;
        }
    }
}
