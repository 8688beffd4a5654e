/*
 * Holds the serialized list of bundle descriptions and answers lookups by id or by name. Id
 * lookups use a dictionary built lazily from the list on first use, while name lookups scan the
 * list. A JSON patch can update entries in place or append new ones, and it keeps the dictionary
 * in step if the dictionary already exists.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace TorroLor.Bundler
{
    [CreateAssetMenu(menuName = "BB.Bundler/Bundles Config", fileName = "BundlesConfig")]
    public class BundleConfiguration : ScriptableObject
    {
        #region fields
        
        [SerializeField]
        private List<BundleInfo> allBundleInfo;

        private Dictionary<int, BundleInfo> idToBundle;

        #endregion

        public IEnumerable<BundleInfo> AllBundleInfo => allBundleInfo;

        /// <summary>
        /// Throws KeyNotFoundException when no bundle has this id, unlike TryGetBundle.
        /// </summary>
        public BundleInfo this[int id]
        {
            get
            {
                CheckDictionary();
                return idToBundle[id];
            }
        }

        public bool TryGetBundle(int id, out BundleInfo info)
        {
            CheckDictionary();
            return idToBundle.TryGetValue(id, out info);
        }

        /// <summary>
        /// Linear scan that ignores case using the invariant culture and skips null entries. The
        /// first match in list order wins, so "Ui" finds an entry named "UI".
        /// </summary>
        public bool TryGetBundle(string name, out BundleInfo info)
        {
            for (var i = 0; i < allBundleInfo.Count; i++)
            {
                var infoElement = allBundleInfo[i];
                if (infoElement == null)
                {
                    continue;
                }

                if (string.Equals(name, infoElement.Name, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    info = infoElement;
                    return true;
                }
            }
            info = null;
            return false;
        }
        
        #region helpers

        internal void ApplyPatch(JSONNode node)
        {
            if (node == null)
            {
                return;
            }

            node = node["data"]; // remove data object wrap
            var bundleList = node;
            // Each child under data becomes a BundleInfo and is merged in order. A later child
            // with the same id therefore patches over the entry an earlier child added or updated.
            for (var i = 0; i < bundleList.Count; i++)
            {
                var infoNode = bundleList[i];
                PatchInfo(new BundleInfo(infoNode));
            }
        }

        private void PatchInfo(BundleInfo info)
        {
            const int zeroId = 0;
            // Ids of zero or below are ignored, so an entry with id 0 or -5 changes nothing.
            if (info.Id <= zeroId)
            {
                return;
            }

            for (var i = 0; i < allBundleInfo.Count; i++)
            {
                var current = allBundleInfo[i];
                // An existing entry with the same id is updated through its own ApplyPatch, and no
                // new entry is added.
                if (current.Id == info.Id)
                {
                    current.ApplyPatch(info);
                    return;
                }
            }
            
            // A new entry is also added to idToBundle if that map is already built, so indexer and
            // TryGetBundle(int) find it.
            allBundleInfo.Add(info);
            if (idToBundle != null)
            {
                idToBundle[info.Id] = info;
            }
        }

        private void CheckDictionary()
        {
            if (idToBundle != null)
            {
                return;
            }
            
            idToBundle = new Dictionary<int, BundleInfo>();
            // Built once from the whole list. If two entries share an id, the later one in the
            // list is the one stored.
            for (var i = 0; i < allBundleInfo.Count; i++)
            {
                var info = allBundleInfo[i];
                idToBundle[info.Id] = info;
            }
        }

        #endregion
    }
}
