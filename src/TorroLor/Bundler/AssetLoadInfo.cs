/*
 * Result of an asset load: the asset, the bundle that was asked for it, and Success when the asset
 * is non-null.
 */
using UnityEngine;

namespace TorroLor.Bundler
{
    public class AssetLoadInfo<T> where T : Object
    {
        public readonly T asset;
        public readonly IBundleProxy bundle;

        public AssetLoadInfo(T asset, IBundleProxy bundle)
        {
            this.asset = asset;
            this.bundle = bundle;
        }

        public bool Success => asset != null;
    }
}
