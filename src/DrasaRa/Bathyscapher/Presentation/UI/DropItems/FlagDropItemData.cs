/*
 * Describes a flag drop whose item count is exactly the amount passed in, with no random range.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.DropItems
{
    public sealed class FlagDropItemData : DropItemData
    {
        public readonly bool isRecipe;
        public readonly int amount;

        public FlagDropItemData(Vector3 globalPos, int amount, Camera targetCamera = null)
            : base(DropItemType.Flag, globalPos, targetCamera)
        {
            this.amount   = amount;
        }

        public override int RandomItemsCount {
            get {
                return amount;
            }
        }
    }
}
