/*
 * Groups chat feed items into runs, appending new items after the last existing group. An item
 * joins the current group when the group is empty, or when the item is a message from the same
 * player as the group's last item. It must also be dated no more than MaxDateDiff before that last
 * item. Otherwise it starts a new group, which then becomes the current one.
 */
namespace TorroLor.Clans.ViewModel.Chat
{
    using System;
    using System.Collections.Generic;
    using TorroLor.Clans.Model;
    using TorroLor.Clans.Model.Timeline;

    internal class FeedGroup
    {
        /// <summary>
        /// Compared against the last item's date minus the new item's date.
        /// </summary>
        private const long MaxDateDiff = 300;
        internal List<FeedItem> feedItems = new List<FeedItem>();

        private FeedGroup()
        {
        }

        private FeedGroup(FeedItem item)
        {
            this.feedItems.Add(item);
        }

        internal static void UpdateGroups(List<FeedItem> newItems, List<FeedGroup> buffer)
        {
            FeedGroup feedGroup = null;
            // An empty buffer gets an empty group, which accepts the first item through the
            // empty-group branch.
            if (buffer.Count == 0)
            {
                feedGroup = new FeedGroup();
                buffer.Add(feedGroup);
            }
            else
            {
                feedGroup = buffer[buffer.Count - 1];
            }

            for (int i = 0; i < newItems.Count; i++)
            {
                FeedItem item = newItems[i];
                if (!feedGroup.TryAddItem(item))
                {
                    // A rejected item starts a new group by itself, and later items are compared
                    // with it.
                    feedGroup = new FeedGroup(item);
                    buffer.Add(feedGroup);
                }
            }
        }

        private bool TryAddItem(FeedItem item)
        {
            if (this.feedItems.Count == 0)
            {
                this.feedItems.Add(item);
                return true;
            }

            // Only the incoming item's type is checked, so a non-message item never joins a
            // non-empty group.
            if (!FeedItemTypeUtils.IsAnyMessage(item.feedType))
            {
                return false;
            }

            FeedItem lastItem = this.feedItems[this.feedItems.Count - 1];
            // For example, with the last item at 1000, an item at 750 gives 250 and joins, while
            // an item at 650 gives 350 and starts a new group; a later date gives a negative
            // difference and passes.
            long diff = lastItem.date - item.date;
            if (diff > MaxDateDiff)
            {
                return false;
            }

            // The static string.Equals treats two null ids as equal.
            if (!string.Equals(lastItem.playerId, item.playerId))
            {
                return false;
            }

            this.feedItems.Add(item);
            return true;
        }
    }
}
