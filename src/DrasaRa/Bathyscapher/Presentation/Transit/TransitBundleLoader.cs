/*
 * Prepares the transit scene from an asset bundle. Awake holds the scene loader and loads the
 * bundle named in the big-spine configuration. It then loads the back and front skeleton data one
 * after the other and starts their looping animations. Only then, or when the bundle fails to
 * load, is the loader released and the transit controller and bathyscaphe enabled. The disposed
 * flag handles a bundle callback that arrives after destruction, and any held bundle is unloaded
 * on destroy.
 */
using TorroLor.Bundler;
using DrasaRa.Bathyscapher.SceneLoading;
using Spine.Unity;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Transit
{
    public class TransitBundleLoader : MonoBehaviour
    {

        [SerializeField]
        private string bundleName = "transit";
        
        [SerializeField]
        private string backSpinePath = "assets/spines/transit/transfer_back/transfer_back_skeletondata.asset";
        [SerializeField]
        private string frontSpinePath = "assets/spines/transit/transfer_front/transfer_front_skeletondata.asset";
        
        [SerializeField]
        private string backAnimName = "idle";
        [SerializeField]
        private string frontAnimName = "idle";

        [SerializeField]
        private TransitController transitController;
        
        [SerializeField]
        private GameObject bathyscapheObject;

        [SerializeField]
        private SkeletonGraphic backGraphic;
        
        [SerializeField]
        private SkeletonGraphic frontGraphic;
        
        private BundlerManager bundler;
        private SceneLoader sceneLoader;
        private BundleInfo bundleInfo;
        private IBundleProxy bundle;
        
        /// <summary>
        /// Set once in OnDestroy; it guards against a second teardown and against late bundle
        /// callbacks.
        /// </summary>
        private bool disposed;

        
        [Inject]
        private void Inject(BundlerManager bundler, IBundleConfiguration bundleConfig, SceneLoader sceneLoader)
        {
            this.bundler = bundler;
            this.sceneLoader = sceneLoader;
            bundleConfig.BigSpineScenesConfiguration.TryGetBundle(bundleName, out bundleInfo);
        }

        private void Awake()
        {
            // `this` is the key that RequestHideLoader later releases.
            sceneLoader.RequestHoldLoader(this);
            LoadAssets();
        }

        private void OnDestroy()
        {
            if (disposed)
            {
                return;
            }
            
            disposed = true;
            // The hold is released even if loading never finished.
            UnblockLoader();
            if (bundle != null)
            {
                bundler.UnloadAssetBundle(bundle);
                bundle = null;
            }
        }

        private void UnblockLoader()
        {
            sceneLoader.RequestHideLoader(this);
        }

        private void FinishLoading()
        {
            UnblockLoader();
            transitController.enabled = true;
            bathyscapheObject.SetActive(true);
        }
        
        void LoadAssets()
        {
            bundler.LoadAssetBundle(bundleInfo, OnBundleLoaded);
        }

        void OnBundleLoaded(BundleLoadInfo info)
        {
            
            if (disposed)
            {
                // A bundle that arrives after destruction has no owner, so it is unloaded at once.
                if (info.Success)
                {
                    bundler.UnloadAssetBundle(info.bundle);
                }
                return;
            }
            
            if (!info.Success)
            {
                // On failure the scene still finishes without the spines, so the loader is not
                // held indefinitely.
                FinishLoading();
                return;
            }

            bundle = info.bundle;

            // The coroutine runs on this MonoBehaviour.
            StartCoroutine(LoadAssetsAsync());
        }

        System.Collections.IEnumerator LoadAssetsAsync()
        {
            // Loading is sequential: the front spine waits until the back one has been applied.
            yield return LoadSpine(backSpinePath, backGraphic, backAnimName);
            yield return LoadSpine(frontSpinePath, frontGraphic, frontAnimName);

            FinishLoading();
        }

        System.Collections.IEnumerator LoadSpine(string spinePath, SkeletonGraphic graphic, string animationName)
        {
            var request = bundle.LoadAssetAsync<SkeletonDataAsset>(spinePath);
            yield return request;

            var skeletonData = request.asset as SkeletonDataAsset;
            // If the asset is missing, this graphic is left unchanged and loading moves on;
            // FinishLoading still runs afterwards.
            if (skeletonData == null)
            {
                yield break;
            }
            // As in the repair background, the graphic is cleared, given the new data and rebuilt
            // with Initialize(true), then its looping animation is set on track 0.
            graphic.Clear();

            graphic.skeletonDataAsset = skeletonData;
            graphic.Initialize(true);
            graphic.SetAllDirty();
            graphic.AnimationState.SetAnimation(0, animationName, true);
        }
    }
}
