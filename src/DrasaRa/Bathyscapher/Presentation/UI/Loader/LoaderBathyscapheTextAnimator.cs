/*
 * Hides the text one relativeParent width to the left of hidedPos. For example, x 20 with a parent
 * 300 wide gives -280. The shift applies both to the point where Show starts and to the point
 * where Hide ends.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Loader
{
    public class LoaderBathyscapheTextAnimator : LoaderItemAnimator
    {
        public RectTransform relativeParent;

        protected override Vector2 CalculateHidedPos(Vector2 defaultPos)
        {
            defaultPos.Set(defaultPos.x - relativeParent.rect.width, defaultPos.y);

            return defaultPos;
        }
    }
}
