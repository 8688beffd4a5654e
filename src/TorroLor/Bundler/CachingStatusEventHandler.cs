/*
 * Sender-plus-args event shape whose arguments are a CachingStatusEventArgs.
 */
namespace TorroLor.Bundler
{
    public delegate void CachingStatusEventHandler(object sender, CachingStatusEventArgs e);
}
