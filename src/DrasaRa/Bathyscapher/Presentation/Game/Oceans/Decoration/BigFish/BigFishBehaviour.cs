/*
 * Drives a tappable Spine fish. A press stops its swimming and its collider, plays a random
 * animation from the skeleton and forwards the press to the bathyscaphe control handler. Animation
 * events then either resume swimming or return the item, and a return on the stop event waits in
 * OnMouseUp while the pointer is still held. Start caches the components and runs the first Reset,
 * since Reset does nothing before then.
 */
using DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes;
using DrasaRa.Common.CameraUtils;
using Spine;
using Spine.Unity;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration.BigFish
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(BoxCollider2D))]
    [RequireComponent(typeof(SwimingBehaviour))]
    public class BigFishBehaviour : SpineOceanItemBehaviour
    {
        /// <summary>
        /// Set from outside and not serialized; OnMouseDown and OnMouseUp call it directly, so it
        /// must be assigned before the fish can be tapped.
        /// </summary>
        [System.NonSerialized] public BathyscapheControlHandler bathyscapheControlHandler;

        [SerializeField] private Vector2 defaultSize = new Vector2(75.0f, 75.0f);
        [SerializeField] private string stopEventName = "End";
        [SerializeField] private string continueEventName = "Continue";
        private bool onMouseDown;
        private bool returnItem;
        private bool started;
        private BoxCollider2D boxCollider;

        private RectTransform rectTransform;
        private SwimingBehaviour swiming;

        [Inject]
        private void Inject(IScreenData screenData)
        {
            this.screenData = screenData;
        }

        private void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            boxCollider = GetComponent<BoxCollider2D>();
            swiming = GetComponent<SwimingBehaviour>();
            started = true;
            Reset();
        }

        public void RandomizeSkin()
        {
            var skeleton = Graphic.Skeleton;
            var skins = Graphic.SkeletonData.skins.Items;
            // The lower bound is 1 and the upper bound is exclusive, so skin 0 is never chosen;
            // with 4 skins, one of skins 1 to 3 is used.
            skeleton.SetSkin(skins[Random.Range(1, skins.Length)]);
            skeleton.SetSlotsToSetupPose();
        }

        protected override void Reset()
        {
            if (!started) return;

            returnItem = false;
            boxCollider.enabled = true;
            swiming.enabled = true;
            // Clears track 0 with no mix time, so a reused item starts without the previous tap
            // animation.
            Graphic.AnimationState.SetEmptyAnimation(0, 0);
        }

        protected override Vector2 CalculateSize()
        {
            return defaultSize;
        }

        protected override void OnSizeChanged(Vector2 size)
        {
            rectTransform.sizeDelta = size;
            boxCollider.size = size;
        }

        protected override void OnAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            var eventName = e.Data.Name;
            if (stopEventName.Equals(eventName))
            {
                // Records that the stop event came, so OnMouseUp can return the item if the
                // pointer is still down now.
                returnItem = true;

                if (onMouseDown)
                    return;

                ReturnItem();
            }
            else if (continueEventName.Equals(eventName))
            {
                ContinueMoving();
            }
        }

        private void ContinueMoving()
        {
            boxCollider.enabled = true;
            swiming.enabled = true;
        }

        private void OnMouseDown()
        {
            onMouseDown = true;
            boxCollider.enabled = false;
            swiming.enabled = false;
            var animations = Graphic.SkeletonData.Animations.Items;
            var random = animations[Random.Range(0, animations.Length)];
            Graphic.AnimationState.SetAnimation(0, random, false);
            bathyscapheControlHandler.OnMouseDown();
        }

        public void OnMouseUp()
        {
            onMouseDown = false;

            if (returnItem)
            {
                returnItem = false;
                ReturnItem();
            }

            bathyscapheControlHandler.OnMouseUp();
        }
    }
}
