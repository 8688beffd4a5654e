/*
 * Small resource item the player taps to collect. It is either spawned alone with a pack or split
 * off a big resource as a fragment. A tap forwards the item to the items collector. Collect then
 * flies it to the collector target while spinning, shows the amount halfway, fades it and returns
 * it to its pool, waiting for mouse-up if the pointer is held. Fragments first run
 * AnimationFragmentation, which scatters them, lets them drift, and then collects them when
 * storage has room. One LeanTween sequence is tracked so it can be stopped on collect, reset or
 * destroy.
 */
using UnityEngine;
using DrasaRa.Common.CameraUtils;
using System;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.Presentation.UI.DropItems;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using Zenject;
using DrasaRa.Bathyscapher.Audio;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public class ResourceBehaviourPool : MonoMemoryPool<ResourceBehaviour> { }

    [RequireComponent(typeof(SwimingBehaviour))]
    public class ResourceBehaviour : BasicResourceBehaviour
    {
        [SerializeField]
        private Vector2 colliderSize;

        [NonSerialized]
        public ResourceDispencer resourceDispencer;

        private DropItemSystem dropSystem;

        private bool onMouseDown;
        private bool returnItem = false;

        private ScreenSystem screenSystem;

        private IGamingManager gamingManager;

        private ResourceStorage storage;

        private SoundManager soundManager;

        public bool Moveable
        {
            get
            {
                return this.Swiming.enabled;
            }
            set
            {
                this.Swiming.enabled = value;
            }
        }

        public bool Interactable
        {
            // After destroy the collider is left alone: reads return false and writes are ignored.
            get { return this.Disposed ? false : this.Collide.enabled; }
            set
            {
                if (!this.Disposed)
                {
                    this.Collide.enabled = value;
                }
            }
        }

        [Inject]
        private void Inject(ScreenSystem screenSystem, IGamingManager gamingManager, DropItemSystem dropSystem,
            SoundManager soundManager)
        {
            this.screenSystem = screenSystem;
            this.gamingManager = gamingManager;
            this.storage = gamingManager.State.BathyscapheModule.ResourceStorage;
            this.dropSystem = dropSystem;
            this.soundManager = soundManager;
        }

        public void SetData(ResourcePack pack, ResourceIconContainer iconContainer, ResourceDispencer resourceDispencer)
        {
            this.ResourcePack = pack;
            returnItem = false;

            // The collider is re-enabled because Collect may have left a reused item without taps.
            this.Collide.enabled = true;

            this.resourceDispencer = resourceDispencer;

            var resource = this.GetShowingResource();
            // With no non-empty resource, Reset clears the sprite and LateUpdate then returns the
            // item to the pool.
            if (resource == null)
            {
                this.Reset();
                return;
            }

            this.SetView(iconContainer[resource.Id]);
        }

        public void SetView(ResourceIconContainer.ResourceIcons icons)
        {
            if (icons == null)
            {
                return;
            }

            this.IconRender.sprite = icons.GetRandomInGameSprite();
        }

        public void AnimationFragmentation(Vector3 offset, float animationTime, bool forceCollect)
        {
            // this == null catches an object that Unity has already destroyed.
            if (this == null || destroyed || transform == null)
            {
                return;
            }

            this.currentSeq = LeanTween.sequence();
            // The steps run in order: slide by offset, start drifting, pause, then collect.
            this.currentSeq.append(LeanTween.moveLocal(this.gameObject, this.transform.localPosition + offset,
                animationTime));
            this.currentSeq.append(() =>
            {
                if (Swiming == null)
                {
                    return;
                }

                if (this == null || destroyed || transform == null)
                {
                    return;
                }

                this.Moveable = true;
            });

            // The pause is 0, 1 or 2 times animationTime. For example, with 0.2 it is 0, 0.2 or
            // 0.4 seconds.
            this.currentSeq.append(animationTime * UnityEngine.Random.Range(0, 3));
            // When storage is full and collection is not forced, the final collect step is left
            // out and the fragment keeps drifting.
            if (!this.storage.IsFull || forceCollect)
            {
                this.currentSeq.append(() =>
                {
                    this.currentSeq = null;
                    this.Collect();
                });
            }
        }

        public override void Collect(bool withSoftCurrency = false, bool forceCollect = false)
        {
            // Guards against calls from tween callbacks that arrive after the object is destroyed.
            if (this == null || destroyed || transform == null)
            {
                return;
            }

            if (withSoftCurrency && !this.screenSystem.IsHasAnyScreen)
            {
                this.dropSystem.DropItem(
                    new SoftCurrencyDropItemData(this.transform.position),
                    null);
            }

            this.collected = true;
            this.Interactable = false;
            this.Moveable = false;

            // Uses the pack total, or ResourceAmount for fragments that carry no pack.
            var amount = this.ResourcePack != null ? this.ResourcePack.TotalAmount : this.ResourceAmount;

            var destination = this.resourceDispencer.resourcesCollector.Destination.position;
            // Keeps its own depth, so only x and y move toward the collector.
            destination.z = this.transform.position.z;
            LeanTween.move(this.gameObject, destination, this.animationTime);
            LeanTween.delayedCall(this.gameObject, this.animationTime * 0.5f,
                _ =>
                {
                    if (this == null || resourceDispencer == null)
                    {
                        return;
                    }

                    // Amounts below one are shown as one.
                    if (amount < ResourceAmount.one)
                    {
                        amount = ResourceAmount.one;
                    }

                    this.resourceDispencer.resourcesCollector.ShowCollect(transform.position, amount);
                });
            // Random.Range(0, 2) gives 0 or 1, so the sign picks a clockwise or counterclockwise
            // spin of rotateAnimationAngle.
            LeanTween.rotateAroundLocal(this.gameObject, Vector3.forward,
                Mathf.Sign(UnityEngine.Random.Range(0, 2) - 0.5f) * rotateAnimationAngle, this.animationTime);
            // The clamp keeps the wait animationTime - fadeoutTime from going negative. With 0.4
            // and 0.1, the icon waits 0.3 seconds and then fades for 0.1.
            if (this.fadeoutTime > this.animationTime)
            {
                this.fadeoutTime = this.animationTime;
            }

            // Stops a running fragmentation sequence so its own Collect step cannot fire a second
            // time.
            if (this.currentSeq != null)
            {
                this.currentSeq.reset();
            }

            this.currentSeq = LeanTween.sequence();
            this.currentSeq.append(this.animationTime - this.fadeoutTime);
            this.currentSeq.append(LeanTween.alpha(this.IconRender.gameObject, 0, this.fadeoutTime));
            this.currentSeq.append(() =>
            {
                this.returnItem = true;
                if (!this.onMouseDown)
                {
                    this.ReturnItem();
                }

                this.currentSeq = null;
            });
        }

        protected override void OnSizeChanged(Vector2 size)
        {
            // Ignores the given size and keeps the serialized colliderSize.
            this.Collide.size = this.colliderSize;
        }

        protected override void LateUpdate()
        {
            // An item with no sprite, such as one whose SetData found no resource, goes straight
            // back to the pool.
            if (IconRender.sprite == null)
            {
                this.ReturnItem();
            }
            else
            {
                base.LateUpdate();
            }
        }

        protected override void Reset()
        {
            // Stops this item's own sequence and tweens before the base clears the rest, so no old
            // callback runs on the reused item.
            if (this.currentSeq != null)
            {
                this.currentSeq.reset();
                this.currentSeq = null;
            }

            LeanTween.cancel(this.gameObject);
            base.Reset();
        }

        LTSeq currentSeq;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (this.currentSeq != null)
            {
                this.currentSeq.reset();
                this.currentSeq = null;
            }

            LeanTween.cancel(this.gameObject);

            // The guards in tween callbacks check this flag.
            this.destroyed = true;
        }

        [SerializeField]
        private float animationTime = 0.4f;

        [SerializeField]
        private float fadeoutTime = 0.1f;

        [SerializeField]
        private float rotateAnimationAngle = 720;

        private void OnMouseDown()
        {
            // Fragments, and items already being collected, ignore taps.
            if (this.collected)
            {
                return;
            }

            if (this.screenSystem.IsHasAnyScreen && !gamingManager.TeleportWaiting)
            {
                return;
            }

            // A full storage rejects the tap and plays a sound.
            if (this.storage.IsFull)
            {
                soundManager.Play(TypesOfSound.ResourceIsNotSelected);
                return;
            }

            this.onMouseDown = true;
            this.resourceDispencer.bathyscapheControlHandler.OnMouseDown();

            // Before the tutorial move is done, the press is only passed on to the bathyscaphe
            // controls.
            if (!this.tutorialManager.State.BathyscapheMoveCompleted)
            {
                return;
            }

            this.resourceDispencer.itemsCollector.ApplyResource(this);
        }
        private bool destroyed = false;
        /// <summary>
        /// Performs any return that Collect deferred while the pointer was held, then releases the
        /// press on the bathyscaphe controls.
        /// </summary>
        public void OnMouseUp()
        {
            this.onMouseDown = false;
            if (this.returnItem)
            {
                this.returnItem = false;
                this.ReturnItem();
            }

            this.resourceDispencer.bathyscapheControlHandler.OnMouseUp();
        }
    }
}
