/*
 * Loads the two Spine skeleton assets used by the repair scene from an asset bundle, shared by any
 * number of requesters with reference counting. The first request starts a coroutine that loads
 * the bundle, reads the background and foreground assets, and unloads the bundle while keeping the
 * assets. Callbacks that arrive during the load are collected and all run once it ends; later
 * requesters get the cached pack at once. When the last requester leaves, or the component is
 * destroyed, any load still running is stopped and the bundle and assets are released.
 */
#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using TorroLor.Bundler;
using DrasaRa;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using UniRx;
using Spine.Unity;

#endregion

namespace DrasaRa.Bathyscapher.Presentation.Game
{
    public class RestoreBundleLoader : MonoBehaviour
    {
        [SerializeField]
        private string bundleName = "repair";
        [SerializeField]
        private string foregroundPath = "assets/spines/repair/repair_front/repair_front_skeletondata.asset";
        [SerializeField]
        private string backgroundPath = "assets/spines/repair/repair_back/repair_back_skeletondata.asset";
        
        private BundlerManager bundler;
        private BundleInfo bundleInfo;
        private IBundleProxy bundle;

        /// <summary>
        /// Set of current requesters; each holds the pack until it calls UnloadPack, and the same
        /// requester added twice counts once.
        /// </summary>
        private HashSet<object> requesters = new HashSet<object>();

        private RestoreSpinePack loadedPack;
        /// <summary>
        /// Multicast delegate of callbacks waiting for a load in progress; it is cleared after
        /// being invoked or when the load is stopped.
        /// </summary>
        private Action<RestoreSpinePack> loadCallbacks;
        private Coroutine loadCoroutine;
        
        [Inject]
        private void Inject(BundlerManager bundler, IBundleConfiguration bundleConfig)
        {
            this.bundler = bundler;
            
            // Looks up the bundle by bundleName in the big-spine scenes configuration; the result
            // is only used when loading begins.
            bundleConfig.BigSpineScenesConfiguration.TryGetBundle(bundleName, out bundleInfo);
        }
        
        private void OnDestroy()
        {
            UnloadAll();
        }

        public void LoadPackRequest(object requester, Action<RestoreSpinePack> callback)
        {
            // A repeated request from the same requester is ignored, and its callback is never
            // called.
            if (requester == null || callback == null || requesters.Contains(requester))
                return;

            // Checked before the requester is added, so a second requester during a load only adds
            // its callback and starts nothing new.
            var isCourotineNotStarted = loadedPack == null && loadCoroutine == null;
            requesters.Add(requester);
            if (loadedPack != null)
                callback(loadedPack);
            else
            {
                loadCallbacks += callback;
                if (isCourotineNotStarted)
                    loadCoroutine = StartCoroutine(LoadPack());
            }
        }

        public void UnloadPack(object requester)
        {
            if (requester == null || ! requesters.Contains(requester))
                return ;
            
            requesters.Remove(requester);
            
            // Assets stay loaded while any requester remains.
            if(requesters.Count > 0)
                return ;
            
            UnloadAll();
        }

        private void UnloadAll()
        {
            // A load still running is stopped, and its waiting callbacks are dropped without being
            // called.
            if(loadCoroutine != null)
            {
                StopCoroutine(loadCoroutine);
                loadCoroutine = null;
                loadCallbacks = null;
            }

            if (bundle != null)
            {
                bundle.Unload(true);
                bundle = null;
            }

            if (loadedPack != null)
            {
                if (loadedPack.foregroundAsset != null)
                    UnityEngine.Resources.UnloadAsset(loadedPack.foregroundAsset);
                
                if (loadedPack.backgroundAsset != null)
                    UnityEngine.Resources.UnloadAsset(loadedPack.backgroundAsset);

                loadedPack = null;
            }
        }

        private IEnumerator LoadPack()
        {
            yield return LoadBundle();
            if(bundle == null)
            {
                // If the bundle failed to load, waiting callbacks get null, since loadedPack is
                // still null, and a later request can try again.
                loadCallbacks?.Invoke(loadedPack);
                loadCallbacks = null;
                loadCoroutine = null;
                yield break;
            }
            // The background asset is loaded before the foreground one; each request is awaited,
            // and the asset is cast to SkeletonDataAsset, which gives null on a type mismatch.
            var request = bundle.LoadAssetAsync<SkeletonDataAsset>(backgroundPath);
            yield return request;
            var backgroundAsset = request.asset as SkeletonDataAsset;
            
            request = bundle.LoadAssetAsync<SkeletonDataAsset>(foregroundPath);
            yield return request;
            var foregroundAsset = request.asset as SkeletonDataAsset;
            
            yield return null;
            
            // Unload(false) frees the bundle but keeps the assets already loaded, so the pack
            // stays usable; UnloadAll frees those assets itself.
            bundle.Unload(false);
            bundle = null;
            
            yield return null;
            
            loadedPack = new RestoreSpinePack(backgroundAsset, foregroundAsset);
            
            loadCallbacks?.Invoke(loadedPack);
            loadCallbacks = null;
            loadCoroutine = null;
        }
        
        /// <summary>
        /// Sets bundle only on success, and LoadPack reads it when this returns.
        /// </summary>
        private IEnumerator LoadBundle()
        {
            var loadBundleRequest = bundler.LoadAssetBundleAsync(bundleInfo);
            yield return loadBundleRequest.Load();
            if (!loadBundleRequest.IsFailed)
            {
                bundle = loadBundleRequest.ProxyBundle;   
            }
        }
    }
}
