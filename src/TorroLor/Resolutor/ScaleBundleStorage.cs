using System;
using System.Collections.Generic;
using TorroLor.Bundler;
using UnityEngine;

namespace TorroLor.Resolutor
{
    /// <summary>
    /// Which bundle holds a cache's resources for each graphic scale; Undefined marks the pack
    /// shared by every scale.
    /// </summary>
    [CreateAssetMenu(menuName = "BB.Resolutor/Scale Bundles", fileName = "ScaleBundles")]
    public class ScaleBundleStorage : ScriptableObject
    {
        [Serializable]
        private class ScaleBundle
        {
            public Scale scale;
            public BundleInfo bundle;
        }

        [SerializeField]
        private List<ScaleBundle> bundles;

        /// <summary>
        /// An exact match wins. A scale without its own bundle falls back to the nearest scaled
        /// one (x4 missing gives x3 or x5), so a device always gets some pack; Undefined only
        /// matches itself, and null means nothing fits.
        /// </summary>
        public BundleInfo GetBundleInfoForScale(Scale scale)
        {
            if (bundles == null)
            {
                return null;
            }
            ScaleBundle nearest = null;
            for (int i = 0; i < bundles.Count; i++)
            {
                var item = bundles[i];
                if (item == null || item.bundle == null)
                {
                    continue;
                }
                if (item.scale == scale)
                {
                    return item.bundle;
                }
                if (scale == Scale.Undefined || item.scale == Scale.Undefined)
                {
                    continue;
                }
                if (nearest == null || Math.Abs(item.scale - scale) < Math.Abs(nearest.scale - scale))
                {
                    nearest = item;
                }
            }
            return nearest?.bundle;
        }
    }
}
