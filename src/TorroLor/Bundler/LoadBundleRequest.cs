using System.Collections;
using UnityEngine;

namespace TorroLor.Bundler
{
    /// <summary>
    /// Loads one bundle from StreamingAssets/Path. Whoever takes ProxyBundle after a success owns
    /// it and must unload it.
    /// </summary>
    public class LoadBundleRequest
    {
        private class LoadBundleAsync : CustomYieldInstruction
        {
            private LoadBundleRequest request;

            public LoadBundleAsync(LoadBundleRequest request)
            {
                this.request = request;
                // The coroutine starts as soon as the object is built, on the owner's behaviour.
                request.behaviour.StartCoroutine(Load());
            }

            public override bool keepWaiting => !request.IsFinished;

            private IEnumerator Load()
            {
                var info = request.info;
                // An entry without a path fails at once, so a missing configuration entry never
                // waits forever.
                if (info == null || string.IsNullOrEmpty(info.Path))
                {
                    request.IsFailed = true;
                    yield break;
                }

                var operation = AssetBundle.LoadFromFileAsync($"{Application.streamingAssetsPath}/{info.Path}");
                while (!operation.isDone)
                {
                    request.Progress = operation.progress;
                    yield return null;
                }
                request.Progress = 1f;

                var bundle = operation.assetBundle;
                if (bundle == null)
                {
                    Debug.LogWarning($"Bundle '{info.Name}' not loaded from '{info.Path}'");
                    request.IsFailed = true;
                    yield break;
                }

                request.ProxyBundle = new AssetBundleProxy(bundle);
                request.IsSuccess = true;
            }
        }

        #region fields

        private MonoBehaviour behaviour;
        private BundleInfo info;
        private LoadBundleAsync operation;

        #endregion

        #region ctors

        internal LoadBundleRequest(MonoBehaviour behaviour, BundleInfo info)
        {
            this.behaviour = behaviour;
            this.info = info;
        }

        #endregion

        #region interface

        public bool IsSuccess { get; private set; }
        public bool IsFailed { get; private set; }
        public bool IsFinished => IsSuccess || IsFailed;
        /// <summary>
        /// From 0 to 1 while the bundle loads.
        /// </summary>
        public float Progress { get; private set; }
        public IBundleProxy ProxyBundle { get; private set; }

        #endregion

        #region core logic

        /// <summary>
        /// Returns the same operation on repeated calls, so the load starts only once.
        /// </summary>
        public IEnumerator Load()
        {
            if (operation == null)
            {
                operation = new LoadBundleAsync(this);
            }

            return operation;
        }

        #endregion
    }
}
