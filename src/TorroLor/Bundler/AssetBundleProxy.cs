/*
 * Wraps a Unity AssetBundle behind IBundleProxy. Each synchronous load passes straight to the
 * bundle, and each asynchronous AssetBundleRequest is wrapped in a nested request proxy that
 * callers can yield on in a coroutine. The only state it holds is the bundle reference.
 */
using UnityEngine;

namespace TorroLor.Bundler
{
    internal class AssetBundleProxy : IBundleProxy
    {
        /// <summary>
        /// Adapts AssetBundleRequest to BundleRequestProxy. As a CustomYieldInstruction, it keeps a
        /// waiting coroutine suspended while keepWaiting is true, which lasts until the underlying
        /// request reports isDone.
        /// </summary>
        private class AssetBundleRequestProxy : BundleRequestProxy
        {
            private AssetBundleRequest request;

            internal AssetBundleRequestProxy(AssetBundleRequest request)
            {
                this.request = request;
            }

            public override Object asset => request.asset;
            public override Object[] allAssets => request.allAssets;

            public override bool IsDone => request.isDone;
            public override bool keepWaiting => !IsDone;
        }

        private AssetBundle bundle;

        internal AssetBundleProxy(AssetBundle bundle)
        {
            this.bundle = bundle;
        }

        /// <summary>
        /// Uses Unity's overloaded equality, which treats a destroyed object as null. This
        /// therefore also reads true after the underlying bundle object has been destroyed, not
        /// only when none was given.
        /// </summary>
        public bool Unloaded => bundle == null;

        public string[] GetAllAssetNames()
        {
            return bundle.GetAllAssetNames();
        }

        public Object LoadAsset(string name) => bundle.LoadAsset(name);
        public Object LoadAsset(string name, System.Type type) => bundle.LoadAsset(name, type);
        public T LoadAsset<T>(string name) where T : Object => bundle.LoadAsset<T>(name);

        public BundleRequestProxy LoadAssetAsync(string name) => new AssetBundleRequestProxy(bundle.LoadAssetAsync(name));
        public BundleRequestProxy LoadAssetAsync(string name, System.Type type) => new AssetBundleRequestProxy(bundle.LoadAssetAsync(name, type));
        public BundleRequestProxy LoadAssetAsync<T>(string name) where T : Object => new AssetBundleRequestProxy(bundle.LoadAssetAsync<T>(name));

        public Object[] LoadAssetsWithSubAssets(string name) => bundle.LoadAssetWithSubAssets(name);
        public Object[] LoadAssetsWithSubAssets(string name, System.Type type) => bundle.LoadAssetWithSubAssets(name, type);
        public T[] LoadAssetsWithSubAssets<T>(string name) where T : Object => bundle.LoadAssetWithSubAssets<T>(name);

        public BundleRequestProxy LoadAssetWithSubAssetsAsync(string name) => new AssetBundleRequestProxy(bundle.LoadAssetWithSubAssetsAsync(name));
        public BundleRequestProxy LoadAssetWithSubAssetsAsync(string name, System.Type type) => new AssetBundleRequestProxy(bundle.LoadAssetWithSubAssetsAsync(name, type));
        public BundleRequestProxy LoadAssetWithSubAssetsAsync<T>(string name) where T : Object => new AssetBundleRequestProxy(bundle.LoadAssetWithSubAssetsAsync<T>(name));

        /// <summary>
        /// Passes the flag through: true also unloads objects already loaded from this bundle,
        /// while false leaves them in memory.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            bundle.Unload(unloadAllLoadedObjects);
        }
    }
}
