/*
 * Persists across scene loads and shares asset bundle loads among callers through reference
 * counting. The first LoadAssetBundle call for a BundleInfo creates a usage record and starts a
 * loading coroutine. Later calls either queue their callback until that load ends or receive the
 * loaded proxy at once, and every accepted call raises the count. UnloadAssetBundle lowers the
 * count through the proxy; at zero, the record leaves both maps and the bundle is unloaded.
 * PrepareCache separately runs a LoadCacheRequest once and reports progress and state through
 * events.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace TorroLor.Bundler
{
    public class BundlerManager : MonoBehaviour
    {
        #region fields

        [SerializeField]
        private BundleMetaConfiguration configuration;
        
        /// <summary>
        /// Holds the usage record for each requested bundle, from the first request until a full
        /// unload or a failed load.
        /// </summary>
        private Dictionary<BundleInfo, BundleUsingInfo> usingInfoByInfo =
            new Dictionary<BundleInfo, BundleUsingInfo>();
        
        /// <summary>
        /// Reverse lookup used by UnloadAssetBundle. A proxy is added here only after its load
        /// succeeds.
        /// </summary>
        private Dictionary<IBundleProxy, BundleUsingInfo> usingInfoByBundle = new Dictionary<IBundleProxy, BundleUsingInfo>();

        private LoadCacheRequest request;
        private int cacheItemIndex;
        private float cachingItemProgress;

        public event BundlerEventHandler OnCachingStateChanged;
        public event CachingStatusEventHandler OnCachingItemStatusChanged;
        #endregion

        #region interface

        public bool OnCachePreparing { get; private set; }
        public bool CachePrepared { get; private set; }
        public int CacheItemCount { get; private set; }
        

        #endregion

        #region Unity routines

        private void Awake()
        {
            DontDestroyOnLoad(this);
        }

        #endregion

        #region core logic

        public void ApplyPatch(JSONNode node)
        {
            configuration.ApplyPatch(node);
        }

        public void PrepareCache()
        {
            // A run in progress or a completed successful run makes this a no-op. After a failed
            // run, CachePrepared stays false, so calling again starts a new run.
            if (OnCachePreparing || CachePrepared)
            {
                return;
            }

            OnCachePreparing = true;
            var infoList = configuration.GenerateBundleInfoToCacheList();
            request = new LoadCacheRequest(this, infoList);
            StartCoroutine(PrepareCacheAsync());
        }

        public void ClearBundleCache(BundleInfo bundleInfo)
        {
            string path = null;
            path = $"{Application.streamingAssetsPath}/{bundleInfo.Path}";
            if (path != null)
            {
                Caching.ClearAllCachedVersions(path);
            }
        }

        /// <summary>
        /// Drops per-item subscribers after each run, so listeners must subscribe again for the
        /// next one. OnCachingStateChanged subscribers are kept.
        /// </summary>
        private void CleanCacheObservables()
        {
            OnCachingItemStatusChanged = null;
            CacheItemCount = 0;
        }

        private IEnumerator PrepareCacheAsync()
        {
            CacheItemCount = request.Count;

            // Listeners receive the starting index and progress, and then the started state,
            // before loading begins.
            var statusEventArgs = new CachingStatusEventArgs(request.Current, request.CurrentProgress);
            OnCachingItemStatusChanged?.Invoke(this, statusEventArgs);

            var bundlerEventArgs = new BundlerEventArgs(true, null);
            OnCachingStateChanged?.Invoke(this, bundlerEventArgs);

            request.Load();
            while (!request.IsFinished) // means - while loading
            {
                // Polled once per frame, and the event fires only on change: a frame still at item
                // 2 with progress 0.5 raises nothing. The same args object is mutated and reused,
                // so a listener that keeps a reference to it sees later values.
                if (statusEventArgs.ItemIndex != request.Current ||
                    statusEventArgs.ItemProgress != request.CurrentProgress)
                {
                    statusEventArgs.ItemIndex = request.Current;
                    statusEventArgs.ItemProgress = request.CurrentProgress;
                    OnCachingItemStatusChanged?.Invoke(this, statusEventArgs);
                }

                yield return null;
            }

            if (request.IsSuccess)
            {
                CachePrepared = true;
            }

            OnCachePreparing = false;
            bundlerEventArgs = new BundlerEventArgs(false, request.IsFailed ? "Caching failed" : null);
            OnCachingStateChanged?.Invoke(this, bundlerEventArgs);

            CleanCacheObservables();
        }

        public void LoadAssetBundle(BundleInfo bundleInfo, System.Action<BundleLoadInfo> onFinish)
        {
            // Without a callback, the call returns before counting, so no matching
            // UnloadAssetBundle call is expected.
            if (onFinish == null)
            {
                return;
            }

            if (bundleInfo == null)
            {
                // A null BundleInfo fails at once with a null proxy and creates no usage record.
                onFinish?.Invoke(new BundleLoadInfo(null, bundleInfo));
                return;
            }

            var isInitiator = false;
            if (!usingInfoByInfo.TryGetValue(bundleInfo, out var usingInfo) || usingInfo == null)
            {
                isInitiator = true;
                usingInfo = new BundleUsingInfo(bundleInfo);
                usingInfoByInfo.Add(bundleInfo, usingInfo);
            }

            // Every accepted call adds one. Three calls made before the load ends give a count of
            // 3, one coroutine and three queued callbacks, and the bundle is fully unloaded only
            // after three UnloadAssetBundle calls.
            usingInfo.IncreaseRequestCount();

            if (isInitiator)
            {
                usingInfo.requesters += onFinish;
                StartCoroutine(LoadAssetBundleRoutine(usingInfo));
            }
            else
            {
                // A record that is still loading queues the callback, while an already loaded one
                // answers synchronously within this call.
                if (!usingInfo.Loaded)
                {
                    usingInfo.requesters += onFinish;
                }
                else
                {
                    onFinish?.Invoke(new BundleLoadInfo(usingInfo.bundle, bundleInfo));
                }
            }
        }

        public void UnloadAssetBundle(IBundleProxy bundle)
        {
            if (bundle == null)
            {
                return;
            }

            // Proxies not registered here are ignored, such as ones whose load is still running or
            // that were already fully unloaded.
            if (!usingInfoByBundle.TryGetValue(bundle, out var usingInfo) || usingInfo == null)
            {
                return;
            }

            usingInfo.DecreaseRequestCount();
            CheckForFullUnload(usingInfo);
        }

        public LoadBundleRequest LoadAssetBundleAsync(BundleInfo bundleInfo)
        {
            // Only constructs the request; the caller starts loading through its Load method.
            var request = new LoadBundleRequest(this, bundleInfo);
            return request;
        }

        public void LoadAsset<T>(IBundleProxy bundle, string name, System.Action<AssetLoadInfo<T>> onFinish) where T : Object
        {
            StartCoroutine(LoadAssetRoutine(bundle, name, onFinish));
        }

        #endregion

        #region helpers

        private void CheckForFullUnload(BundleUsingInfo usingInfo)
        {
            if (usingInfo.UnloadCandidate)
            {
                if (usingInfo.bundle != null)
                {
                    usingInfoByBundle.Remove(usingInfo.bundle);
                }
                // The info entry is removed only if it still points to this record. This leaves
                // alone any newer record created for the same BundleInfo after a failed load.
                if (usingInfoByInfo.TryGetValue(usingInfo.bundleInfo, out var current) && current == usingInfo)
                {
                    usingInfoByInfo.Remove(usingInfo.bundleInfo);
                }
                usingInfo.UnloadBundle(true);
            }
        }

        private IEnumerator LoadAssetBundleRoutine(BundleUsingInfo usingInfo)
        {
            var request = LoadAssetBundleAsync(usingInfo.bundleInfo);
            yield return request.Load();

            if (request.IsSuccess)
            {
                usingInfo.bundle = request.ProxyBundle;
                // The record is registered by proxy only at this point, which is why
                // UnloadAssetBundle ignores calls made before the load ends.
                usingInfoByBundle.Add(usingInfo.bundle, usingInfo);
            }

            // A failed load drops the entry before callbacks run, so requests made from them start
            // a new load; on failure the callbacks receive a null bundle.
            if (request.IsFailed)
            {
                usingInfoByInfo.Remove(usingInfo.bundleInfo);
            }

            usingInfo.InvokeAndClean();

            if (request.IsFailed)
            {
                // Callbacks on failure receive no proxy to unload, so the count is forced to zero
                // to let CheckForFullUnload release the record.
                usingInfo.ResetRequestCount();
                CheckForFullUnload(usingInfo);
            }
        }

        private IEnumerator LoadAssetRoutine<T>(IBundleProxy bundle, string name, System.Action<AssetLoadInfo<T>> onFinish) where T : Object
        {
            // A missing bundle, a missing name or an unloaded bundle fails immediately with a null
            // asset.
            if (bundle == null || name == null || bundle.Unloaded)
            {
                onFinish?.Invoke(new AssetLoadInfo<T>(null, bundle));
                yield break;
            }

            var request = bundle.LoadAssetAsync<T>(name);
            yield return request;
            
            // An asset of another type becomes null through the as cast, so Success is false.
            var result = request.asset as T;
            onFinish?.Invoke(new AssetLoadInfo<T>(result, bundle));
        }

        #endregion
    }
}
