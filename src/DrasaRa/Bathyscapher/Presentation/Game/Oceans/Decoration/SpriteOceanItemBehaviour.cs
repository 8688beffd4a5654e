/*
 * Base for ocean items drawn by a SpriteRenderer; an item can prepare only once a sprite is set.
 * Its coordinates come from the sprite's size in world units and from screen corners that
 * PositioningUtils works out from the sprite and the screen scale.
 */
using DrasaRa.Common;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public abstract class SpriteOceanItemBehaviour : OceanItemBehaviour
    {
        [SerializeField] private SpriteRenderer iconRender;

        protected SpriteRenderer IconRender => iconRender;
        protected sealed override bool CanPrepare => iconRender.sprite != null;

        protected sealed override BehaviourCoord GenerateCoord()
        {
            var iconSprite = iconRender.sprite;
            // Pixel size divided by pixels per unit; for example, a 256 by 128 sprite at 100 gives
            // 2.56 by 1.28.
            var size = new Vector2(
                iconSprite.rect.width / iconSprite.pixelsPerUnit,
                iconSprite.rect.height / iconSprite.pixelsPerUnit);
            var tl = PositioningUtils.GetTopLeftPosition(iconSprite, screenData.ScreenScale, 1f);
            var bl = PositioningUtils.GetBottomLeftPosition(iconSprite, screenData.ScreenScale, 1f);
            var tr = PositioningUtils.GetTopRightPosition(iconSprite, screenData.ScreenScale, 1f);
            var result = new BehaviourCoord(size, tl, bl, tr);
            return result;
        }
    }
}
