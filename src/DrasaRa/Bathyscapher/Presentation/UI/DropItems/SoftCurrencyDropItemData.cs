/*
 * Describes a soft currency drop whose item count is drawn from 5 to 9, because the base class
 * excludes the maximum of 10.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.DropItems
{
    public sealed class SoftCurrencyDropItemData : RandomCountDropItemData {
        public SoftCurrencyDropItemData (Vector3 globalPos, Camera targetCamera = null)
            : base (DropItemType.SoftCurrency, globalPos, targetCamera)
        {}

        public override int MinItemsCount { get { return minItemsCount; } }
        public override int MaxItemsCount { get { return maxItemsCount; } }

        private int minItemsCount = 5;
        private int maxItemsCount = 10;
    }
}
