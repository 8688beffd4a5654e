/*
 * Base for ocean items drawn by a Spine SkeletonGraphic. Assigning SkeletonData rebuilds the
 * graphic and moves the animation event handler onto the new animation state. An item can prepare
 * only once a skeleton is set. Its coordinates come from a size the subclass supplies, with the
 * screen's top-left, bottom-left and top-right corners pushed outward by half the larger side.
 * Disabling runs the Reset hook before the base OnDisable.
 */
using DrasaRa.Common;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public abstract class SpineOceanItemBehaviour : OceanItemBehaviour
    {
        [SerializeField] private SkeletonGraphic graphic;

        public SkeletonDataAsset SkeletonData
        {
            get { return graphic.SkeletonDataAsset; }
            set
            {
                // With the same asset there is no rebuild, and the handler stays attached only
                // once.
                if (graphic.skeletonDataAsset == value)
                {
                    return;
                }

                // The handler is removed from the current state before the rebuild, so it is not
                // left attached to a state the graphic no longer uses.
                if (graphic.skeletonDataAsset != null)
                {
                    graphic.AnimationState.Event -= OnAnimationEvent;
                }

                graphic.skeletonDataAsset = value;
                graphic.Clear();
                graphic.Initialize(true);

                if (graphic.AnimationState != null)
                {
                    graphic.AnimationState.Event += OnAnimationEvent;
                }
            }
        }

        protected SkeletonGraphic Graphic => graphic;

        protected sealed override bool CanPrepare => SkeletonData != null;

        protected sealed override BehaviourCoord GenerateCoord()
        {
            // Example: a 2 by 4 size gives radius 2. Top-left then moves 2 left and 2 up,
            // bottom-left 2 left and 2 down, and top-right 2 right and 2 up.
            var size = CalculateSize();
            var origin = Mathf.Max(size.x, size.y);
            var radius = origin * 0.5f;
            var tl = PositioningUtils.GetTopLeftPosition(screenData.ScreenScale);
            tl.Set(tl.x - radius, tl.y + radius);
            var bl = PositioningUtils.GetBottomLeftPosition(screenData.ScreenScale);
            bl.Set(bl.x - radius, bl.y - radius);
            var tr = PositioningUtils.GetTopRightPosition(screenData.ScreenScale);
            tr.Set(tr.x + radius, tr.y + radius);
            return new BehaviourCoord(size, tl, bl, tr);
        }
        
        protected override void OnDisable()
        {
            Reset();
            base.OnDisable();
        }

        protected virtual void Reset()
        { }

        protected abstract void OnAnimationEvent(Spine.TrackEntry trackEntry, Spine.Event e);

        protected abstract Vector2 CalculateSize();
    }
}
