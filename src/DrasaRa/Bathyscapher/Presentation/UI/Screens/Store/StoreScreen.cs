using System;
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Presentation.UI.GameScene.Statistic;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.Info;
using DrasaRa.Bathyscapher.ViewModel.UI.NavigationBar;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store
{
    /// <summary>
    /// The vessel store: the scheme of the installed vessel (info panel) over the carousel of
    /// vessels, and the parts store that opens for one detail type. The panels report to this
    /// screen, which moves them and the navigation bar.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class StoreScreen : Screen, INavigationBarHandler
    {
        public const string detailTypeKey = "dtk";
        public const string onlyBathyscaphesKey = "onl_bts";

        [SerializeField] private BathyscapheStorePanel bathyscapheStorePanel;
        [SerializeField] private DetailsStorePanel detailsStorePanel;
        [SerializeField] private BathyscapheInfoPanel infoPanel;
        [SerializeField] private BathyscapheStatisticController statistic;
        [SerializeField] private float transitionTime = 0.2f;

        private BathyscapheModule module;
        private CanvasGroup canvasGroup;
        private DetailType startDetailType;
        private bool onlyBathyscaphes;
        private bool detailsStoreShowed;
        private IDisposable detailSubscription;
        private CompositeDisposable subscription = new CompositeDisposable();

        public override ScreenType Type => ScreenType.Store;
        public override bool IsHeavyScreen => true;

        public BathyscapheStatisticController Statistic => statistic;

        INavigationBar INavigationBarHandler.NavigationBar { get; set; }
        NavigationBarType INavigationBarHandler.NavBarType => NavigationBarType.Close;
        bool INavigationBarHandler.HoldEnabled => true;
        private INavigationBarHandler Handler => this;

        [Inject]
        private void Inject(IGamingManager gaming)
        {
            module = gaming.State.BathyscapheModule;
        }

        protected override void Awake()
        {
            base.Awake();
            canvasGroup = GetComponent<CanvasGroup>();
            infoPanel.screen = this;
            detailsStorePanel.screen = this;
            // The scheme, shown as background, follows the parts list while it is dragged.
            detailsStorePanel.OnMove.Subscribe(pos => infoPanel.OnDetailsStoreMoved(pos.y)).AddTo(subscription);
        }

        protected override void Start()
        {
            base.Start();
            // Fires at once with the installed vessel, so the upgrade marks are set from the start.
            module.OnBathyscapheInstalled.Subscribe(OnBathyscapheInstalled).AddTo(subscription);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            RxUtils.SafeUnsubscribe(ref subscription);
            RxUtils.SafeUnsubscribe(ref detailSubscription);
            LeanTween.cancel(gameObject);
        }

        public override void Show()
        {
            base.Show();
            canvasGroup.alpha = 0;
            LeanTween.alphaCanvas(canvasGroup, 1, transitionTime).setOnComplete(Showed);
        }

        public override void Hide(bool remove)
        {
            base.Hide(remove);
            LeanTween.alphaCanvas(canvasGroup, 0, transitionTime).setOnComplete(Hided);
        }

        protected override void Prepare(Dictionary<string, object> data)
        {
            if (data == null)
                return;

            startDetailType = (DetailType) data[detailTypeKey];
            onlyBathyscaphes = (bool) data[onlyBathyscaphesKey];
        }

        /// <summary>
        /// The opening request is applied once the screen is visible: a detail type opens its parts
        /// store, the vessels-only mode drops the scheme and keeps the carousel.
        /// </summary>
        protected override void Showed()
        {
            base.Showed();

            if (startDetailType != DetailType.None)
            {
                ShowStoreForDetail(startDetailType);
                startDetailType = DetailType.None;
            }
            else if (onlyBathyscaphes && infoPanel.IsShow)
            {
                bathyscapheStorePanel.EnableOnlyBathyscaphesMode();
                infoPanel.Hide();
            }
        }

        /// <summary>
        /// Back steps out of the parts store, then brings the scheme back, then closes the screen.
        /// </summary>
        protected override bool HandleBackPress()
        {
            if (detailsStoreShowed)
            {
                HideDetailsStore();
                return true;
            }

            if (!infoPanel.IsShow && !onlyBathyscaphes)
            {
                infoPanel.Show();
                return true;
            }

            return base.HandleBackPress();
        }

        void INavigationBarHandler.NavigationBarCloseRequest()
        {
            CloseCurrentScreen();
        }

        public void SetNavBarVisible(bool visible)
        {
            if (Handler.NavigationBar != null)
                Handler.NavigationBar.Visible = visible;
        }

        public void ShowStoreForDetail(DetailType detailType)
        {
            if (detailType == DetailType.None)
                return;

            detailsStoreShowed = true;
            detailsStorePanel.DetailType = detailType;
            detailsStorePanel.Show();
            infoPanel.ShowAsBackground(detailType);
            bathyscapheStorePanel.Hide();
        }

        /// <summary>
        /// The parts list calls this on every scroll past its close offset, so only the first call
        /// counts.
        /// </summary>
        public void HideDetailsStore()
        {
            if (!detailsStoreShowed)
                return;

            detailsStoreShowed = false;
            detailsStorePanel.Hide();
            infoPanel.Show();
            bathyscapheStorePanel.Show();
        }

        /// <summary>
        /// byUser is true when the player slid the scheme away; hiding it for the vessels-only mode
        /// passes false and must not turn the carousel page.
        /// </summary>
        public void OnSchemeHided(bool byUser)
        {
            if (byUser)
                bathyscapheStorePanel.OnSchemeHided();

            bathyscapheStorePanel.OnSchemeShowed();
        }

        /// <summary>
        /// The statistics panel opened from the scheme covers the bar; it comes back on close.
        /// </summary>
        public void ShowBathyscapheFromScheme(bool show)
        {
            SetNavBarVisible(!show);
        }

        public void ShowBathyscapheFromStore(bool show = true)
        {
            SetNavBarVisible(!show);
            if (!show)
                bathyscapheStorePanel.OnSchemeShowed();
        }

        public void CloseScreen()
        {
            CloseCurrentScreen();
        }

        private void OnBathyscapheInstalled(Bathyscaphe bathyscaphe)
        {
            RxUtils.SafeUnsubscribe(ref detailSubscription);
            if (bathyscaphe == null)
                return;

            detailSubscription = bathyscaphe.OnDetailInstalled.Subscribe(_ => UpdateUpgradeMarks(bathyscaphe));
            UpdateUpgradeMarks(bathyscaphe);
        }

        private void UpdateUpgradeMarks(Bathyscaphe bathyscaphe)
        {
            // DetailType 0 is None; the real types follow it.
            for (int i = 1; i < DetailsUtils.DetailsTypeValuesCount; i++)
            {
                var type = (DetailType) i;
                infoPanel.OnDetailFullyUpgraded(type, bathyscaphe.GetInstalledDetail(type) != null && bathyscaphe.IsDetailFullyUpgraded(type));
            }

            infoPanel.OnBathyscapheFullyUpgraded(bathyscaphe.IsAllDetailsFullyUpgraded());
        }
    }
}
