/*
 * Describes the drop of a single detail item, carrying its sprite and a recipe flag. Separation
 * radius and pause keep the base defaults of 0 and -1.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.DropItems
{
    public sealed class DetailDropItemData : DropItemData
    {
        public readonly Sprite sprite;
        public readonly bool   isRecipe;

        public DetailDropItemData(Vector3 globalPos, Sprite sprite, bool isRecipe, Camera targetCamera = null)
            : base(DropItemType.Detail, globalPos, targetCamera)
        {
            this.sprite   = sprite;
            this.isRecipe = isRecipe;
        }

        

		public override int RandomItemsCount {
			get {
				// The count is fixed at one item, with no random range.
				return 1;
			}
		}
	}
}
