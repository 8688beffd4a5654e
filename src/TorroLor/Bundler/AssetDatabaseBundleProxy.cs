/*
 * Provides an IBundleProxy whose loads produce no assets. Each synchronous load returns null or an
 * empty array, and each asynchronous load wraps that result in a request that is already finished.
 * Unloading hands off to ResourceUnloadManager instead of unloading a bundle, and the proxy never
 * reports itself as unloaded.
 */
using System.Linq;
using UnityEngine;

namespace TorroLor.Bundler
{
    internal class AssetDatabaseBundleProxy : IBundleProxy
    {
        /// <summary>
        /// Request proxy that holds an already computed result. IsDone is fixed at true and
        /// keepWaiting at false, so a coroutine yielding on it never waits on any loading.
        /// </summary>
        private class AssetDatabaseBundleRequestProxy : BundleRequestProxy
        {
            private Object innerAsset;
            private Object[] innerAssets;

            internal AssetDatabaseBundleRequestProxy(Object asset, Object[] assets)
            {
                innerAsset = asset;
                innerAssets = assets;
            }

            public override Object asset => innerAsset;
            public override Object[] allAssets => innerAssets;

            public override bool IsDone => true;
            public override bool keepWaiting => false;
        }
        /// <summary>
        /// A single zero-length instance that every untyped sub-asset query returns and that the
        /// asynchronous wrappers reuse.
        /// </summary>
        private static readonly Object[] emptyObjectArray = new Object[0];

        private string bundleName;

        internal AssetDatabaseBundleProxy(string bundleName)
        {
            // The name is stored in lower case using the invariant culture, so names that differ
            // only in case give equal stored values.
            this.bundleName = bundleName.ToLowerInvariant();
        }

        public bool Unloaded => false;

        public string[] GetAllAssetNames()
        {
            return new string[0];
        }

        public Object LoadAsset(string name)
        {
            return null;
        }

        public Object LoadAsset(string name, System.Type type)
        {
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return null;
        }

        public BundleRequestProxy LoadAssetAsync(string name) => new AssetDatabaseBundleRequestProxy(LoadAsset(name), emptyObjectArray);
        public BundleRequestProxy LoadAssetAsync(string name, System.Type type) => new AssetDatabaseBundleRequestProxy(LoadAsset(name, type), emptyObjectArray);
        public BundleRequestProxy LoadAssetAsync<T>(string name) where T : Object => new AssetDatabaseBundleRequestProxy(LoadAsset<T>(name), emptyObjectArray);

        public Object[] LoadAssetsWithSubAssets(string name)
        {
            return emptyObjectArray;
        }

        public Object[] LoadAssetsWithSubAssets(string name, System.Type type)
        {
            return emptyObjectArray;
        }

        public T[] LoadAssetsWithSubAssets<T>(string name) where T : Object
        {
            // Casts each element of the untyped result to T. With the empty result, this produces
            // a new empty T array.
            return LoadAssetsWithSubAssets(name, typeof(T)).Select(o => (T)o).ToArray();
        }

        public BundleRequestProxy LoadAssetWithSubAssetsAsync(string name) => new AssetDatabaseBundleRequestProxy(null, LoadAssetsWithSubAssets(name));
        public BundleRequestProxy LoadAssetWithSubAssetsAsync(string name, System.Type type) => new AssetDatabaseBundleRequestProxy(null, LoadAssetsWithSubAssets(name, type));
        public BundleRequestProxy LoadAssetWithSubAssetsAsync<T>(string name) where T : Object => new AssetDatabaseBundleRequestProxy(null, LoadAssetsWithSubAssets(name, typeof(T)));

        public void Unload(bool unloadAllLoadedObjects)
        {
            ResourceUnloadManager.RequestUnload();
        }
    }
}
