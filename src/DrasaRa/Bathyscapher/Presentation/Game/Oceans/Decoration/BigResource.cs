/*
 * Big resource item that, when tapped, credits its whole pack to the bathyscaphe storage and
 * breaks into small resource items. The tap adds the pack right away, plus a possible
 * soft-currency reward. Collect then shows the reward drop and spawns fragments from the linked
 * ResourceDispencer. Finally it shrinks and fades the big item and returns it to its pool. If the
 * pointer is still held, the return waits until mouse-up.
 */
using UnityEngine;
using DrasaRa.Common.CameraUtils;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using TorroLor.Resolutor;
using DrasaRa.Bathyscapher.Model.Gaming;
using Zenject;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.Resources;
using TorroLor.GameCore.Graphic;
using TorroLor;
using UniRx;
using System;
using DrasaRa.Bathyscapher.Presentation.UI.DropItems;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.Audio;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public class BigResourceBehaviourPool : MonoMemoryPool<BigResourceBehaviour> { }

    public class BigResourceBehaviour : BasicResourceBehaviour
    {
        private ResourceDispencer resourceDispencer;

        private ResourceIconContainer.ResourceIcons icons;

        [SerializeField]
        private float animationTime = 0.2f;

        /// <summary>
        /// Inclusive range for how many fragments CreateStandartResources spawns.
        /// </summary>
        [SerializeField]
        private int minStandartCount = 3;

        [SerializeField]
        private int maxStandartCount = 7;

        /// <summary>
        /// Radius of the random scatter offset given to each fragment.
        /// </summary>
        [SerializeField]
        private float spread = 50;

        private DropItemSystem dropSystem;

        private ScreenSystem screenSystem;

        private IGamingManager gamingManager;

        private ResourceStorage storage;

        private SoundManager soundManager;

        /// <summary>
        /// Set when the collect animation ended while the pointer was still down. OnMouseUp then
        /// performs the return.
        /// </summary>
        private bool returnItem = false;

        [Inject]
        private void Inject(ScreenSystem screenSystem, IGamingManager gamingManager, DropItemSystem dropSystem,
            SoundManager soundManager)
        {
            this.soundManager = soundManager;
            this.screenSystem = screenSystem;
            this.gamingManager = gamingManager;
            this.storage = gamingManager.State.BathyscapheModule.ResourceStorage;
            this.dropSystem = dropSystem;
        }

        public void SetData(ResourcePack pack, Atlas atlas, ResourceDispencer resourceDispencer, ResourceIconContainer iconContainer)
        {
            this.ResourcePack = pack;
            // Cleared because a pooled instance may still carry it from an earlier use.
            returnItem = false;

            var resource = this.GetShowingResource();
            // With no non-empty resource, Reset clears the sprite and nothing else is set up.
            if (resource == null)
            {
                this.Reset();
                return;
            }

            this.resourceDispencer = resourceDispencer;

            this.icons = iconContainer[resource.Id];
            // Without icons for this resource id, the sprite stays empty and
            // CreateStandartResources spawns no fragments.
            if (icons == null)
            {
                return;
            }

            this.IconRender.sprite = icons.GetRandomInUiSprite();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LeanTween.cancel(this.gameObject);
        }

        private void OnMouseDown()
        {
            // Taps are ignored while any screen is open, unless a teleport is waiting.
            if (this.screenSystem.IsHasAnyScreen && !gamingManager.TeleportWaiting)
            {
                return;
            }

            this.resourceDispencer.bathyscapheControlHandler.OnMouseDown();
            this.onMouseDown = true;

            // The pack is credited on press, before the tutorial check. It therefore counts even
            // when the collect animation is skipped.
            var wasRewarded = this.storage.TryGiveSoftRewardForPack(this.ResourcePack);
            this.storage.AddResourcePack(this.ResourcePack);

            // Before the tutorial move is done, the item only stops taking taps and stays where it
            // is.
            if (!this.tutorialManager.State.BathyscapheMoveCompleted)
            {
                this.Collide.enabled = false;
                return;
            }

            this.Collect(wasRewarded);
        }
        bool onMouseDown = false;
        public void OnMouseUp()
        {
            onMouseDown = false;
            if (this.returnItem)
            {
                this.returnItem = false;
                this.ReturnItem();
            }

            this.resourceDispencer.bathyscapheControlHandler.OnMouseUp();
        }

        public override void Collect(bool withSoftCurrency, bool forceCollect = false)
        {
            // Taps and drifting are turned off so the item cannot be collected again during its
            // animation.
            this.Collide.enabled = false;
            this.Swiming.enabled = false;

            // The soft-currency drop appears only when a reward was granted and no screen covers
            // the view.
            if (withSoftCurrency && !this.screenSystem.IsHasAnyScreen)
            {
                this.dropSystem.DropItem(
                    new SoftCurrencyDropItemData(this.transform.position),
                    null);
            }

            this.CreateStandartResources(forceCollect);
            soundManager.Play(TypesOfSound.TapBirgResource);
            if (this.IconRender.gameObject == null)
            {
                this.returnItem = true;
                if (!onMouseDown)
                {
                    this.ReturnItem();
                }
                return;
            }


            // Fade the icon and shrink the whole item over animationTime, then hand it back the
            // same way as the branch above.
            LeanTween.alpha(this.IconRender.gameObject, 0, this.animationTime);
            LeanTween.scale(this.gameObject, Vector3.zero, this.animationTime).setOnComplete(() =>
            {
                this.returnItem = true;
                if (!onMouseDown)
                {
                    this.ReturnItem();
                }
            });
        }

        private void CreateStandartResources(bool forceCollect)
        {
            if (this.dispencer == null || this.icons == null)
            {
                return;
            }

            // Random.Range with ints excludes its upper bound, hence the +1. With the defaults 3
            // and 7, this gives 3 to 7 fragments.
            var random = UnityEngine.Random.Range(minStandartCount, maxStandartCount + 1);
            for (var i = 0; i < random; i++)
            {
                var resourceObject = this.resourceDispencer.GenerateBehaviour();
                // Each fragment starts at this item's local position in the same parent. Its depth
                // is picked at random from the resource dispenser's zPositions.
                resourceObject.transform.SetParent(this.transform.parent);
                resourceObject.transform.localScale = Vector3.one;
                resourceObject.transform.localPosition = new Vector3(this.transform.localPosition.x,
                    this.transform.localPosition.y,
                    this.resourceDispencer.zPositions[UnityEngine.Random.Range(0, this.resourceDispencer.zPositions.Length)]);

                resourceObject.SetView(this.icons);
                // Fragments start untappable, still and already marked collected.
                // AnimationFragmentation scatters them and then collects them.
                resourceObject.Interactable = false;
                resourceObject.Moveable = false;
                resourceObject.collected = true;
                // The pack total is split evenly across the fragments.
                resourceObject.ResourceAmount = this.ResourcePack.TotalAmount / random;
                var offset = UnityEngine.Random.insideUnitCircle * this.spread;
                resourceObject.AnimationFragmentation(offset, this.animationTime, forceCollect);
            }
        }

        protected override void Reset()
        {
            base.Reset();
            // Icons are cleared so a reused item cannot spawn fragments with a previous resource's
            // look.
            this.icons = null;
        }
    }
}
