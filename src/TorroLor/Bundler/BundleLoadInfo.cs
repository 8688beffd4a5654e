/*
 * Result passed to bundle load callbacks: the loaded proxy, the requested BundleInfo, and Success
 * when the proxy is not null.
 */
namespace TorroLor.Bundler
{
    public class BundleLoadInfo
    {
        public readonly IBundleProxy bundle;
        public readonly BundleInfo info;

        public BundleLoadInfo(IBundleProxy bundle, BundleInfo info)
        {
            this.bundle = bundle;
            this.info = info;
        }

        public bool Success => !(bundle == null);
    }
}
