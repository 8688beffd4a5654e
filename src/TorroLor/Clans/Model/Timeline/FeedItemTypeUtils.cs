namespace TorroLor.Clans.Model.Timeline
{
    internal static class FeedItemTypeUtils
    {
        /// <summary>
        /// Player messages, as opposed to the clan's own notices.
        /// </summary>
        internal static bool IsAnyMessage(FeedItemType type)
        {
            return type == FeedItemType.Message;
        }
    }
}
