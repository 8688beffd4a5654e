/*
 * Abstract source of bundle lists for the manager. Its protected ApplyPatch lets subclasses reach
 * BundleConfiguration's internal patch method, which is otherwise limited to this assembly.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace TorroLor.Bundler
{
    public abstract class BundleMetaConfiguration : ScriptableObject
    {
        public abstract List<BundleInfo> GenerateAllBundleInfoList();
        public abstract List<BundleInfo> GenerateBundleInfoToCacheList();
        public abstract void ApplyPatch(JSONNode node);

        protected void ApplyPatch(BundleConfiguration configuration, JSONNode node)
        {
            configuration.ApplyPatch(node);
        }
    }
}
