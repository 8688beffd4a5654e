namespace TorroLor.RENRIREN.Security
{
    /// <summary>
    /// Gives the store licence key the native purchase resolver checks purchases with.
    /// </summary>
    internal static class KeyGenerator
    {
        /// <summary>
        /// The app's licence key is not part of this source, so there is no key to give.
        /// </summary>
        internal static string GetKey()
        {
            return null;
        }
    }
}
