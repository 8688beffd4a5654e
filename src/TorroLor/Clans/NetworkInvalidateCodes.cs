// ReSharper disable once CheckNamespace


namespace TorroLor.Clans
{
    internal static class NetworkInvalidateCodes
    {
        /// <summary>
        /// Mutable statics shared across the assembly; both start at 9 and neither is readonly.
        /// </summary>
        internal static long loadFeedInvalidateCode = 9;
        internal static long sendMessageInvalidateCode = 9;
    }
}
