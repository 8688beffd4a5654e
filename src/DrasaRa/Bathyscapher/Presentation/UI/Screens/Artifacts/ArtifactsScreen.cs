/*
 * Screen that lists artifacts from the ArtifactProcessor. The header row takes the artifact whose
 * id matches the header's configured id. The remaining active and available artifacts go into one
 * sorted, pooled list, and bought artifacts go into a second pooled list; fixed teleport slots are
 * filled from configuration. Updates come from the global one-second timer and from the
 * processor's OnArtifactsUpdated event. A list rebuild is held back while a purchase button's
 * click animation is pending, so the clicked row is not reassigned in the middle of it. Ads
 * activation and the start of a teleport both close the screen, and the subscription composite is
 * disposed in OnDestroy.
 */
using System;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.ViewModel.UI.NavigationBar;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens;
using DrasaRa.Bathyscapher.Views.Buttons;
using UnityEngine;
using Zenject;
using UniRx;
using System.Collections.Generic;
using TorroLor;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Artifacts
{
    public class ArtifactsScreen : Screen, INavigationBarHandler
    {
        [SerializeField] private HeaderArtifactItem headerItem;
        [SerializeField] private RectTransform availableArtifactRoot;
        [SerializeField] private RectTransform boughtArtifactRoot;
        /// <summary>
        /// Fixed slots filled in order from the configured teleports; a slot past the configured
        /// count gets null and hides itself.
        /// </summary>
        [SerializeField] private TeleportItem[] teleportItems;

        [SerializeField] private AvailableArtifactItem availableItemPrefab;
        [SerializeField] private BoughtArtifactItem boughtItemPrefab;

        private DiContainer container;
        private IGamingManager gamingManager;
        public IShopingManager ShopingManager { get; private set; }
        private ArtifactProcessor artifactsProcessor;
        private GlobalDiscreteTimer timer;

        /// <summary>
        /// Rows are reused by index on each refresh. Missing rows are instantiated through the
        /// container so they get injection, and surplus rows are destroyed.
        /// </summary>
        private List<AvailableArtifactItem> availableArtifactItems = new List<AvailableArtifactItem>();
        private List<BoughtArtifactItem> boughtArtifactItems = new List<BoughtArtifactItem>();
        private IList<TeleportData> teleports;
        /// <summary>
        /// Replaced on every CheckItemsButtons call, so listeners from an earlier pass are disposed
        /// before new ones are added.
        /// </summary>
        private CompositeDisposable buttonsClickSubscription = new CompositeDisposable();
        /// <summary>
        /// Rows whose purchase button was clicked and whose animation is awaited; their buttons are
        /// re-enabled once no animation is pending.
        /// </summary>
        private List<AvailableArtifactItem> clickedArtifacts = new List<AvailableArtifactItem>();
        private CompositeDisposable subscription = new CompositeDisposable();
        /// <summary>
        /// Count of click-animation waits still outstanding; while it is above zero,
        /// UpdateArtifactLists skips the rebuild.
        /// </summary>
        private int clickAnimations = 0;

        public override ScreenType Type => ScreenType.Artifacts;
        public override bool IsHeavyScreen => true;
        private INavigationBarHandler Handler => this;

        /// <summary>
        /// Assigned from outside through the interface; OnTeleportSelected uses it to hide the bar.
        /// </summary>
        INavigationBar INavigationBarHandler.NavigationBar { get; set; }
        NavigationBarType INavigationBarHandler.NavBarType => NavigationBarType.Close;
        bool INavigationBarHandler.HoldEnabled => true;

        [Inject]
        void Inject(DiContainer container, IGamingManager gaming, GameConfiguration configuration, GlobalDiscreteTimer timer, IShopingManager shopingManger)
        {
            this.container = container;
            this.gamingManager = gaming;
            this.artifactsProcessor = gaming.State.ArtifactProcessor;
            this.teleports = configuration.collections.teleports;
            this.timer = timer;
            ShopingManager = shopingManger;
            // The Processor setter redraws the header and must run before the header's Awake,
            // which reads it.
            headerItem.Processor = artifactsProcessor;
        }

        protected override void Awake()
        {
            base.Awake();
            headerItem.screen = this;
            // The configured list may be shorter than the slot array. For example, with 3 slots
            // and 2 teleports, slot 2 receives null and hides.
            for(int i = 0; i < teleportItems.Length; i++)
            {
                TeleportData teleport = i < teleports.Count ? teleports[i] : null;
                teleportItems[i].TeleportData = teleport;
                teleportItems[i].artifactsScreen = this;
            }
            // Fills both lists once before subscribing, so the screen shows current data without
            // waiting for an update event.
            UpdateArtifactLists();

            timer.OnSecondPassed.Subscribe(Tick)
                .AddTo(subscription);

            artifactsProcessor.OnArtifactsUpdated.Subscribe(UpdateArtifactLists)
                .AddTo(subscription);
            // Bound with AddTo(this), so it lives as long as this GameObject rather than the
            // subscription composite.
            gamingManager.OnTeleportShowStarted
                .Subscribe(_ =>
                {
                    CloseCurrentScreen();
                })
                .AddTo(this);
        }

        /// <summary>
        /// Runs every second. Bought rows are not ticked, because their SetTime discards the text.
        /// </summary>
        private void Tick(Null _)
        {
            headerItem.Tick();
            for (var i = 0; i < availableArtifactItems.Count; i++)
                availableArtifactItems[i].Tick();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            subscription.SafeUnsubscribe();
        }

        #region Screen Base
        public override void Show()
        {
            base.Show();
            Showed();
        }

        public override void Hide(bool remove)
        {
            base.Hide(remove);
            Hided();
        }
        #endregion

        #region Teleports
        public void OnTeleportSelected(TeleportData teleportData)
        {
            // The navigation bar is hidden only through the callback handed to ApplyTeleport; the
            // screen itself is closed by the OnTeleportShowStarted subscription.
            gamingManager.ApplyTeleport(teleportData, () =>
            {
                Handler.NavigationBar.Visible = false;
            });
        }
        #endregion

        #region Artifacts Handlers
        /// <summary>
        /// Takes any ArtifactItem, which is how the header row requests activation; on success the
        /// screen closes.
        /// </summary>
        public void ActivateByAdsRequest(ArtifactItem artifactItem)
        {
            if (artifactItem == null || artifactItem.Artifact == null)
                return;

            artifactsProcessor.ActivateArtifactByAds(artifactItem.Artifact, onSuccess: () =>
            {
                CloseCurrentScreen();
            });
        }

        /// <summary>
        /// Both callbacks go straight to the processor; the row supplies onFail to restore its own
        /// buttons and flags.
        /// </summary>
        public void ActivateBySoftCurrencyRequest(AvailableArtifactItem artifactItem, Block onSuccess = null, FailBlock onFail = null)
        {
            if (artifactItem == null || artifactItem.Artifact == null)
                return;

            artifactsProcessor.ActivateArtifactBySoftCurrency(artifactItem.Artifact, onSuccess, onFail);
        }

        public void ActivateByHardCurrencyRequest(AvailableArtifactItem artifactItem, Block onSuccess = null, FailBlock onFail = null)
        {
            if (artifactItem == null || artifactItem.Artifact == null)
                return;

            artifactsProcessor.ActivateArtifactByHardCurrency(artifactItem.Artifact, onSuccess, onFail);
        }

        /// <summary>
        /// Called on processor updates and after each finished click animation. CheckItemsButtons
        /// first recounts pending animations. If any remain, the rebuild is skipped and retried
        /// when the last one finishes. Otherwise the clicked rows get their buttons back before the
        /// lists are rebuilt, which may assign them other artifacts.
        /// </summary>
        public void UpdateArtifactLists(Null _ = null)
        {
            CheckItemsButtons();
            if (clickAnimations > 0)
                return;
            foreach (var item in clickedArtifacts)
                item.EnableButtons();
            clickedArtifacts.Clear();
            UpdateAvailableList();
            UpdateBoughtList();
        }

        void INavigationBarHandler.NavigationBarCloseRequest()
        {
            screenSystem.CloseScreen(this);
        }
        #endregion

        #region Items data
        /// <summary>
        /// Resets the counter and listeners. For each row with a soft or hard click flag set, it
        /// listens for that button's animation end and counts it. If the row's animation has
        /// already finished, it is handled at once, which clears the row's flags and re-enters
        /// UpdateArtifactLists. The loop walks a copy because that re-entry can resize
        /// availableArtifactItems.
        /// </summary>
        private void CheckItemsButtons()
        {
            clickAnimations = 0;
            buttonsClickSubscription.SafeUnsubscribe();
            buttonsClickSubscription = new CompositeDisposable();
            foreach (var item in availableArtifactItems.ToArray())
            {
                if(item.SoftButtonCliked)
                {
                    item.SoftButton.ClickAnimation.OnAnimationFinished.Subscribe(_ =>
                    {
                        OnButtonClickAnimationFinished(item);
                    })
                    .AddTo(buttonsClickSubscription);
                    // A row with both flags set adds two to the count but is listed once in
                    // clickedArtifacts.
                    clickAnimations++;
                    if (!clickedArtifacts.Contains(item))
                        clickedArtifacts.Add(item);
                    if (item.AnimationClickFinished)
                        OnButtonClickAnimationFinished(item);
                }
                if(item.HardButtonCliked)
                {
                    item.HardButton.ClickAnimation.OnAnimationFinished.Subscribe(_ =>
                    {
                        OnButtonClickAnimationFinished(item);
                    })
                    .AddTo(buttonsClickSubscription);
                    clickAnimations++;
                    if (!clickedArtifacts.Contains(item))
                        clickedArtifacts.Add(item);
                    if (item.AnimationClickFinished)
                        OnButtonClickAnimationFinished(item);
                }
            }
        }

        /// <summary>
        /// Clearing the row's flags before re-entering stops the next CheckItemsButtons from
        /// counting the row again. Its buttons stay unpressable until no animation is pending; then
        /// UpdateArtifactLists re-enables every clicked row.
        /// </summary>
        private void OnButtonClickAnimationFinished(AvailableArtifactItem item)
        {
            clickAnimations--;
            item.DisableClick();
            item.DisableButtons();
            UpdateArtifactLists();
        }

        /// <summary>
        /// Merges the active and then the available artifacts and sorts them by Artifact's own
        /// ordering. The header artifact is moved to the header row and removed from the list, and
        /// i steps back so the remaining artifacts keep contiguous row indexes. For example, sorted
        /// [A, H, B] with H as the header gives row 0 = A and row 1 = B. If the header id is
        /// absent, the header keeps whatever it held before.
        /// </summary>
        private void UpdateAvailableList()
        {
            List<Artifact> available = new List<Artifact>();
            available.AddRange(artifactsProcessor.ActiveArtifacts);
            available.AddRange(artifactsProcessor.AvailableArtifacts);
            available.Sort();

            int i = 0;
            for (; i < available.Count; i++)
            {
                var artifact = available[i];
                if (artifact.Id == headerItem.HeaderArtifactId)
                {
                    headerItem.Artifact = artifact;
                    available.RemoveAt(i);
                    i--;
                    continue;
                }
                AvailableArtifactItem item;
                if (i < availableArtifactItems.Count)
                    item = availableArtifactItems[i];
                else
                {
                    item = container.InstantiatePrefabForComponent<AvailableArtifactItem>(availableItemPrefab);
                    item.screen = this;
                    item.transform.SetParent(availableArtifactRoot);
                    availableArtifactItems.Add(item);
                }                
                item.Artifact = artifact;
            }

            // Rows past the new count are destroyed and dropped from the pool; with 5 pooled rows
            // and 3 artifacts, rows 3 and 4 go.
            if(i < availableArtifactItems.Count)
            {
                for (int k = i; k < availableArtifactItems.Count; k++)
                    Destroy(availableArtifactItems[k].gameObject);

                availableArtifactItems.RemoveRange(i, availableArtifactItems.Count- i);
            }
        }

        /// <summary>
        /// Same pooling as the available list, but in the processor's own order, with no sorting
        /// and no header filtering.
        /// </summary>
        private void UpdateBoughtList()
        {
            var bought = artifactsProcessor.BoughtArtifacts;
            int i = 0;
            for (; i < bought.Count; i++)
            {
                var artifact = bought[i];
                BoughtArtifactItem item;
                if (i < boughtArtifactItems.Count)
                    item = boughtArtifactItems[i];
                else
                {
                    item = container.InstantiatePrefabForComponent<BoughtArtifactItem>(boughtItemPrefab);
                    item.screen = this;
                    item.transform.SetParent(boughtArtifactRoot);
                    boughtArtifactItems.Add(item);
                }
                item.Artifact = artifact;
            }

            if (i < boughtArtifactItems.Count)
            {
                for (int k = i; k < boughtArtifactItems.Count; k++)
                    Destroy(boughtArtifactItems[k].gameObject);

                boughtArtifactItems.RemoveRange(i, boughtArtifactItems.Count - i);
            }
        }
        #endregion
    }
}
