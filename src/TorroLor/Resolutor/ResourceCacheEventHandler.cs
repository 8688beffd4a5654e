/*
 * Handler signature for resource cache events, taking a sender and its arguments.
 */
namespace TorroLor.Resolutor
{
    public delegate void ResourceCacheEventHandler (object sender, ResourceCacheEventArgs args);
}
