namespace TorroLor.Referals.Analytics
{
    // ReSharper disable once InconsistentNaming
    internal static class AnalyticsKeys
    {
        /// <summary>
        /// The key is a non-ASCII literal; the file's encoding must preserve it.
        /// </summary>
        internal const string invitedFriendsKey = "Приглашенные друзья";
    }
}
