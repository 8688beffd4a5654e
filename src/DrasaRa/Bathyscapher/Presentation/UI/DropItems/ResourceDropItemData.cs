/*
 * Describes a resource drop with an id, a display scale and a random count, spread by a default
 * separation radius of 150.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.DropItems
{
    public sealed class ResourceDropItemData : RandomCountDropItemData
    {
        public readonly int resorceId;
        private float scale;

        public ResourceDropItemData (int resorceId, Vector3 globalPos, Camera targetCamera = null,
                                     float pauseBetweenItems = -1f, int minItemsCount = 0, int maxItemsCount = 0, float separationRadius = 150f, float scale = 1f)
            : base (DropItemType.Resource, globalPos, targetCamera,
                    separationRadius,
                    pauseBetweenItems)
        {
            this.resorceId = resorceId;
            // Field initializers run before this body, so a zero argument keeps the default of 5
            // or 10. Passing 3 and 0 gives counts from 3 to 9.
            if (minItemsCount != 0)
                this.minItemsCount = minItemsCount;
            if (maxItemsCount != 0)
                this.maxItemsCount = maxItemsCount;

            this.scale = scale;
        }

        public override int MinItemsCount { get { return minItemsCount; } }
        public override int MaxItemsCount { get { return maxItemsCount; } }
        public float Scale { get { return scale; } }

        private int minItemsCount = 5;
        private int maxItemsCount = 10;
    }
}
