/*
 * Loads the afloat scene's Spine skeleton data from an asset bundle and hands it to the back and
 * front skeleton graphics. The scene loader is held open from Awake until loading ends, whether it
 * succeeds or fails, and then released. Only after both skeletons are set is the afloat screen
 * enabled, so its first background setup runs against loaded skeletons. A disposed flag keeps
 * asynchronous results that arrive after destruction from touching the scene, and unloads a bundle
 * that is no longer wanted.
 */
using TorroLor.Bundler;
using DrasaRa.Bathyscapher.SceneLoading;
using System.Collections;
using UnityEngine;
using Zenject;
using Spine.Unity;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Afloat
{
    public class AfloatBundleLoader : MonoBehaviour
    {
        [SerializeField]
        private string bundleName = "afloat";
        [SerializeField]
        private SkeletonGraphic backGraphic;
        [SerializeField]
        private SkeletonGraphic frontGraphic;
        [SerializeField]
        private string backSpinePath = "assets/spines/afloat/afloat_back/afloat_back_skeletondata.asset";
        [SerializeField]
        private string frontSpinePath = "assets/spines/afloat/afloat_front/afloat_front_skeletondata.asset";
        [SerializeField]
        private AfloatScreen afloatScreen;

        private BundlerManager bundler;
        private BundleInfo afloatBundleInfo;
        private SceneLoader sceneLoader;
        private IBundleProxy bundle;
        private bool disposed;

        [Inject]
        private void Inject(BundlerManager bundler, IBundleConfiguration bundleConfig, SceneLoader sceneLoader)
        {
            this.bundler = bundler;
            this.sceneLoader = sceneLoader;

            // The bundle info is looked up by name in the big-spine scene configuration; its
            // return value is not checked.
            bundleConfig.BigSpineScenesConfiguration.TryGetBundle(bundleName, out afloatBundleInfo);
        }

        private void Awake()
        {
            sceneLoader.RequestHoldLoader(this);
            LoadAssets();
        }

        private void OnDestroy()
        {
            // The disposed flag makes cleanup run only once and tells pending callbacks to stop.
            if (disposed) return;

            disposed = true;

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

        private void LoadAssets()
        {
            bundler.LoadAssetBundle(afloatBundleInfo, OnBundleLoaded);
        }

        private void OnBundleLoaded(BundleLoadInfo info)
        {
            if (disposed)
            {
                // The object was destroyed while loading, so a bundle that did load is unloaded at
                // once rather than stored.
                if (info.Success) bundler.UnloadAssetBundle(info.bundle);
                return;
            }

            if (!info.Success)
            {
                // On a failed load the loader is still released, so the scene does not stay
                // blocked.
                UnblockLoader();
                return;
            }

            bundle = info.bundle;

            StartCoroutine(LoadAssetsAsync());
        }

        private IEnumerator LoadAssetsAsync()
        {
            // Back and front skeletons load one after the other; the screen is enabled only after
            // both.
            yield return LoadSpine(backSpinePath, backGraphic);
            yield return LoadSpine(frontSpinePath, frontGraphic);
            if (!disposed) afloatScreen.enabled = true;
            UnblockLoader();
        }

        private IEnumerator LoadSpine(string spinePath, SkeletonGraphic graphic)
        {
            if (disposed) yield break;

            BundleRequestProxy request = bundle.LoadAssetAsync<SkeletonDataAsset>(spinePath);

            yield return request;

            // Checked again after the wait, since destruction can happen while the asset request
            // is pending.
            if (disposed) yield break;

            SkeletonDataAsset skeletonData = request.asset as SkeletonDataAsset;

            // The graphic is cleared, given the new data, initialized with overwrite and marked
            // dirty so it rebuilds with the loaded skeleton.
            graphic.Clear();
            graphic.skeletonDataAsset = skeletonData;
            graphic.Initialize(true);
            graphic.SetAllDirty();
        }
    }

}
