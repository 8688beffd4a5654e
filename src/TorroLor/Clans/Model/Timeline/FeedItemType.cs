namespace TorroLor.Clans.Model.Timeline
{
    /// <summary>
    /// Kinds of clan timeline entries, numbered as the server sends them.
    /// </summary>
    internal enum FeedItemType
    {
        Message,
        UserJoined,
        UserLeft,
        UserKicked,
        UserPromoted
    }
}
