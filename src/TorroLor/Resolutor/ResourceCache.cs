using System.Collections;
using TorroLor.Bundler;
using TorroLor.Utils.Scaling;
using UnityEngine;

namespace TorroLor.Resolutor
{
    /// <summary>
    /// Loads the bundle matching the device's graphic scale once and hands it to the subclass,
    /// which keeps what it needs; the bundle itself is unloaded afterwards, the loaded assets stay.
    /// </summary>
    public abstract class ResourceCache : MonoBehaviour
    {
        [SerializeField]
        private ScaleBundleStorage storage;

        public CacheState State { get; private set; }
        public bool Initialized => State == CacheState.Initialized;
        /// <summary>
        /// Why the last run failed; null while nothing failed.
        /// </summary>
        public string ErrorMessage { get; private set; }

        protected abstract IScaleSelector Selector { get; }
        protected ScaleBundleStorage Storage => storage;
        /// <summary>
        /// Undefined until InitializeAsync has asked the selector.
        /// </summary>
        protected Scale GraphicScale { get; private set; }

        /// <summary>
        /// Idle means awake and waiting for Initialize (a run started earlier is left as it is);
        /// the cache lives across scene loads.
        /// </summary>
        protected virtual void Awake()
        {
            DontDestroyOnLoad(this);
            if (State == CacheState.NotInitiated)
            {
                State = CacheState.Idle;
            }
        }

        /// <summary>
        /// Ignored while loading or once loaded; after a failure it starts over.
        /// </summary>
        public void Initialize()
        {
            if (State == CacheState.Initialising || State == CacheState.Initialized)
            {
                return;
            }
            State = CacheState.Initialising;
            ErrorMessage = null;
            StartCoroutine(InitializeRoutine());
        }

        protected abstract IEnumerator LoadResourcesFromBundle(IBundleProxy bundle);

        protected virtual IEnumerator InitializeAsync()
        {
            var selector = Selector;
            if (selector == null)
            {
                Fail($"{name}: no scale selector");
                yield break;
            }
            selector.DetectScale();
            GraphicScale = selector.GraphicScale;
            var info = storage != null ? storage.GetBundleInfoForScale(GraphicScale) : null;
            if (info == null)
            {
                Fail($"{name}: no bundle for scale {GraphicScale}");
                yield break;
            }
            yield return LoadBundle(info);
        }

        /// <summary>
        /// Does nothing once the run has failed, so a subclass may chain several loads without
        /// checking each one.
        /// </summary>
        protected IEnumerator LoadBundle(BundleInfo info)
        {
            if (State == CacheState.InitializeFailed)
            {
                yield break;
            }
            var request = new LoadBundleRequest(this, info);
            yield return request.Load();
            if (!request.IsSuccess)
            {
                Fail($"{name}: bundle '{info?.Name}' not loaded");
                yield break;
            }
            var bundle = request.ProxyBundle;
            yield return LoadResourcesFromBundle(bundle);
            // false keeps the loaded assets alive after the bundle goes.
            bundle.Unload(false);
        }

        private IEnumerator InitializeRoutine()
        {
            yield return InitializeAsync();
            if (State == CacheState.Initialising)
            {
                State = CacheState.Initialized;
            }
        }

        private void Fail(string message)
        {
            ErrorMessage = message;
            State = CacheState.InitializeFailed;
            Debug.LogWarning(message);
        }
    }
}
