using System.Collections;
using TorroLor.GameCore.AppEvents;
using TorroLor.GameCore.Features;

namespace TorroLor.GameCore
{
    /// <summary>
    /// Entry point of the framework. GCBehaviour builds the features once (InternalInit); the app
    /// then starts them with Initialize, which also waits for the caches GCBehaviour drives.
    /// </summary>
    public static class BBGC
    {
        private static GCBehaviour behaviour;
        private static bool featuresReady;

        public static bool IsInternalInitiated { get; private set; }
        public static FeatureStorage Features { get; private set; }
        public static IAppEvents AppEvents { get; private set; }

        internal static void InternalInit(GCConfig config, GCBehaviour gcBehaviour)
        {
            Features = new FeatureStorageBuilder(config, gcBehaviour).Build();
            AppEvents = gcBehaviour;
            behaviour = gcBehaviour;
            IsInternalInitiated = true;
        }

        /// <summary>
        /// Starts the features one after another in build order, then waits until every cache has
        /// loaded or failed. A failing feature, or failed caches (code -1, their error messages),
        /// are reported through initData.onError and onSuccess is not called.
        /// </summary>
        public static void Initialize(FeaturesInitData initData, Block onSuccess)
        {
            Block<long, string> onError = initData != null ? initData.onError : null;
            // The caches load while the features start. After a cache failure a second call only
            // reloads the caches, because the started features ignore a second start.
            behaviour.LoadCache();
            if (featuresReady)
            {
                behaviour.StartCoroutine(WaitForCache(onSuccess, onError));
                return;
            }
            Features.Initialize(initData, () =>
            {
                featuresReady = true;
                behaviour.StartCoroutine(WaitForCache(onSuccess, onError));
            }, (code, message) => onError.SafeInvoke(code, message));
        }

        private static IEnumerator WaitForCache(Block onSuccess, Block<long, string> onError)
        {
            while (!behaviour.IsAllCacheProcessed)
            {
                yield return null;
            }
            if (behaviour.IsHasErrors)
            {
                onError.SafeInvoke(-1L, behaviour.TakeErrors());
            }
            else
            {
                onSuccess.SafeInvoke();
            }
        }
    }
}
