/*
 * Tracks shared use of one bundle: a request counter, the loaded proxy once it is available, and
 * the callbacks waiting for the load to finish.
 */
using System;

namespace TorroLor.Bundler
{
    internal class BundleUsingInfo
    {
        internal readonly BundleInfo bundleInfo;
        internal IBundleProxy bundle;

        internal BundleUsingInfo(BundleInfo bundleInfo)
        {
            this.bundleInfo = bundleInfo;
        }

        internal int Counter { get; private set; }

        internal bool Loaded => !(bundle == null);
        /// <summary>
        /// Zero or below counts as unused. The counter has no lower bound, so extra decrements
        /// drive it negative.
        /// </summary>
        internal bool UnloadCandidate => Counter <= 0;

        internal event Action<BundleLoadInfo> requesters;

        internal void IncreaseRequestCount()
        {
            Counter++;
        }

        internal void DecreaseRequestCount()
        {
            Counter--;
        }

        /// <summary>
        /// Each waiting callback runs once with the current proxy, which is null after a failed
        /// load, and then the list is cleared.
        /// </summary>
        internal void InvokeAndClean()
        {
            requesters?.Invoke(new BundleLoadInfo(bundle, bundleInfo));
            requesters = null;
        }

        internal void UnloadBundle(bool unloadAllLoadedObjects)
        {
            bundle?.Unload(unloadAllLoadedObjects);
            bundle = null;
        }

        internal void ResetRequestCount()
        {
            Counter = 0;
        }
    }
}
