/*
 * Reads one timeline entry from JSON into plain fields that stay writable after construction.
 */
using SimpleJSON;

namespace TorroLor.Clans.Model.Timeline
{
    /// <summary>
    /// One clan timeline entry; date is unix seconds.
    /// </summary>
    internal class FeedItem
    {
        internal long id;
        internal FeedItemType feedType;
        internal long date;
        internal string playerId;
        internal string text;

        internal FeedItem(JSONNode node)
        {
            id = node["id"].AsLong;
            // An unknown number casts to an unnamed FeedItemType value, not an error.
            feedType = (FeedItemType)node["feedType"].AsInt;
            date = node["date"].AsLong;
            playerId = node["playerId"];
            text = node["text"];
        }
    }
}
