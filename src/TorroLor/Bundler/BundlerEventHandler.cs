/*
 * Event shape carrying BundlerEventArgs, the start and end of a cache preparation run.
 */
namespace TorroLor.Bundler
{
    public delegate void BundlerEventHandler(object sender, BundlerEventArgs e);
}
