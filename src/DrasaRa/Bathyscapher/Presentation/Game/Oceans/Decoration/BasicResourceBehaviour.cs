/*
 * Base class for collectable resource items floating in the ocean. It caches its collider and
 * swimming component and keeps the swim speed in step with the owning dispenser. Whenever it is
 * disabled, it restores a pooled instance to its default look. Subclasses supply Collect and fill
 * ResourcePack, and GetShowingResource picks which resource the icon shows.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Common.CameraUtils;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    [RequireComponent(typeof(BoxCollider2D))]
    public abstract class BasicResourceBehaviour : SpriteOceanItemBehaviour
    {
        public ResourcePack ResourcePack { get; protected set; }
        /// <summary>
        /// ResourceBehaviour.Collect reads this when ResourcePack is null. Fragments split off a
        /// big resource get this set instead of a pack.
        /// </summary>
        public ResourceAmount ResourceAmount { get; set; }
        public SwimingBehaviour Swiming
        {
            get { return this.swiming ?? (this.swiming = this.GetComponent<SwimingBehaviour>()); }
        }

        public BoxCollider2D Collide => this.collide ?? (this.collide = this.GetComponent<BoxCollider2D>());

        protected bool Disposed { get; private set; }

        private BoxCollider2D collide;
        private SwimingBehaviour swiming;
        public bool collected;

        public abstract void Collect(bool withSoftCurrency = false, bool forceCollect = false);

        [Inject]
        private void Inject(IScreenData screenData)
        {
            this.screenData = screenData;
        }

        private void Start()
        {
            // Apply the dispenser's current speed first, then follow later changes. AddTo ties the
            // subscription to this object, so it ends when the object is destroyed.
            Swiming.SpeedOrigin = dispencer.SpeedOriginValue;

            dispencer.SpeedOrigin.Subscribe(value =>
            {
                Swiming.SpeedOrigin = value;
            }).AddTo(this);
        }

        protected virtual void OnDestroy()
        {
            Disposed = true;
        }

        protected override void OnDisable()
        {
            // Reset runs before the base, so a pooled item is back in its default state before it
            // is reused.
            this.Reset();

            base.OnDisable();
        }

        protected override void OnSizeChanged(Vector2 size)
        {
            Collide.size = size;
        }

        protected Resource GetShowingResource()
        {
            // Returns the last non-empty resource of the pack. It returns null when there is no
            // pack or when every resource is empty.
            if (this.ResourcePack == null)
            {
                return null;
            }

            var resources = this.ResourcePack.NotEmptyResources;
            return resources.Count > 0 ? resources[resources.Count - 1] : null;
        }

        /// <summary>
        /// Undoes what the collect animations change: fade, shrink to zero, rotation, and the
        /// disabled collider and swimming.
        /// </summary>
        protected virtual void Reset()
        {
            LeanTween.cancel(this.IconRender.gameObject);
            this.ResourcePack = null;
            this.IconRender.sprite = null;
            this.Swiming.enabled = true;
            this.Collide.enabled = true;

            this.collected = false;

            this.transform.localRotation = Quaternion.Euler(Vector3.zero);
            this.transform.localScale = Vector3.one;

            var color = this.IconRender.color;
            color.a = 1;
            this.IconRender.color = color;
        }
    }
}
