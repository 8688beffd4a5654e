/*
 * Runs the hold screen. In Start it builds a crafting-items adapter and a hold adapter that wraps
 * it, hands them to the vertical scroll controller and, if enabled, the horizontal one, and plays
 * a fade-in. Prepare picks the navigation bar mode from the data passed in. Show resets the fades
 * and replays them once Start has run, and Hide fades the root out before calling Hided. The store
 * button closes all screens and opens the store, and OnDestroy drops the button subscription and
 * disposes the hold adapter.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Additional;

using UniRx;

using Zenject;

using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;

using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.ViewModel.UI.NavigationBar;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens;
using DrasaRa.Common;
using DrasaRa.Bathyscapher.Model.Gaming.Details;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Hold
{
    public class HoldScreen : Screen, INavigationBarHandler
    {
        #region Constants
        /// <summary>
        /// Key that Prepare reads from its data; its value must be a bool.
        /// </summary>
        public const string isCalledFromOceanKey = "is_called_from_ocean";
        #endregion

        #region Fields
        [SerializeField]
        private VerticalInfiniteController resourceController;
        [SerializeField]
        private HorizontalInfiniteController itemsController;
        [SerializeField]
        private MarkItem markItem;
        [SerializeField]
        private Button storeButton;
        [SerializeField]
        private CanvasGroup rootGroup;
        [SerializeField]
        private Image background;
        [SerializeField]
        private CanvasGroup informationGroup;

        /// <summary>
        /// When false, the horizontal controller gets no adapter, though the hold adapter still
        /// wraps the crafting adapter for selection data.
        /// </summary>
        [SerializeField]
        private bool itemsEnabled;
        [SerializeField]
        private Color bathyscapheColor = ColorUtils.FromHex(0x05315AFF);
        [SerializeField]
        private float showDelay = 0.05f;
        [SerializeField]
        private float showTime = 0.05f;
        [SerializeField]
        private float hideTime = 0.1f;

        private DiContainer container = null;
        private BathyscapheModule module = null;
        private HoldInfiniteAdapter holdAdapter = null;
        private CraftingItemsInfiniteAdapter itemsAdapter = null;
        private SoundManager soundManager = null;

        private ISubscriptionModule subscriptionModule = null;

        private IDisposable subscription = null;

        /// <summary>
        /// Set at the end of Initialize. Show replays the animation only after that, because
        /// holdAdapter does not exist before Start.
        /// </summary>
        private bool started = false;

        /// <summary>
        /// Default until Prepare runs; Prepare with null data leaves it unchanged.
        /// </summary>
        private NavigationBarType navBarType = NavigationBarType.BottomArrow;
        #endregion

        #region API
        public HoldInfiniteAdapter HoldAdapter => holdAdapter;

        public override ScreenType Type
        {
            get
            {
                return ScreenType.Hold;
            }
        }

        public override bool IsHeavyScreen
        {
            get
            {
                return true;
            }
        }

        NavigationBarType INavigationBarHandler.NavBarType
        {
            get
            {
                return navBarType;
            }
        }

        INavigationBar INavigationBarHandler.NavigationBar { get; set; }

        bool INavigationBarHandler.HoldEnabled
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region Properties(private)
        /// <summary>
        /// Casts to the interface so the explicitly implemented NavigationBar member can be
        /// reached.
        /// </summary>
        private INavigationBarHandler Handler
        {
            get
            {
                return this;
            }
        }
        #endregion

        #region Injection
        [Inject]
        private void Inject(DiContainer container, IGamingManager game, SoundManager soundManager, IShopingManager shopingManager)
        {
            this.container = container;
            module = game.State.BathyscapheModule;
            this.soundManager = soundManager;

            subscriptionModule = shopingManager.State.SubscriptionModule;
        }
        #endregion

        #region Unity LifeCycle
        protected override void Start()
        {
            base.Start();

            Initialize();

            subscription = storeButton.OnClickAsObservable().Subscribe(OnStoreButtonClicked);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            RxUtils.SafeUnsubscribe(ref subscription);

            // Stops the adapter's storage and subscription listeners; the null check covers
            // destruction before Start has run.
            holdAdapter?.Dispose();
            holdAdapter = null;
        }
        #endregion

        #region API(private)
        protected override void Prepare(Dictionary<string, object> data)
        {
            if (data == null)
            {
                return;
            }
            INavigationBarHandler handler = Handler;

            // Throws if the key is missing or its value is not a bool, because the direct indexer
            // and cast provide no default.
            bool isCalledFromOcean = (bool)data[isCalledFromOceanKey];
            // Opened from the ocean the bar leads back down to it; over another screen it closes.
            navBarType = isCalledFromOcean ? NavigationBarType.BottomArrow : NavigationBarType.Close;
            // If no bar is attached yet, the mode waits in navBarType and is read later through
            // the NavBarType getter.
            if (handler.NavigationBar != null)
                handler.NavigationBar.BarType = navBarType;
        }
        #endregion

        #region API
        public override void Show()
        {
            base.Show();

            // The background and info group are zeroed so RunShowAnimation fades them in.
            // rootGroup goes back to 1 after an earlier Hide faded it out.
            var color = background.color;
            color.a = 0;
            background.color = color;
            informationGroup.alpha = 0;
            rootGroup.alpha = 1;

            if (started)
            {
                RunShowAnimation();
            }
        }

        public override void Hide(bool remove)
        {
            base.Hide(remove);

            // Hided runs only once the hideTime fade has finished.
            LeanTween.alphaCanvas(rootGroup, 0, hideTime).setOnComplete(Hided);
        }

        void INavigationBarHandler.NavigationBarCloseRequest()
        {
            CloseCurrentScreen();
        }
        #endregion

        #region API(private)
        private void Initialize()
        {
            RectTransform transform = this.GetComponent<RectTransform>();

            itemsAdapter = new CraftingItemsInfiniteAdapter(container, module, bathyscapheColor);

            // The same RectTransform serves as both the mark pool root and the screen-width
            // reference.
            holdAdapter = new HoldInfiniteAdapter(container, module.ResourceStorage, itemsAdapter, markItem, transform, bathyscapheColor, this.GetComponent<RectTransform>(), subscriptionModule);
            resourceController.Adapter = holdAdapter;
            resourceController.Initiate(0);

            if (itemsEnabled)
            {
                itemsController.Adapter = itemsAdapter;
                itemsController.Initiate(0);
            }

            started = true;

            RunShowAnimation();
        }

        /// <summary>
        /// The background and info group fade over showTime after showDelay, while the rows'
        /// ShowItems is started in the same call.
        /// </summary>
        private void RunShowAnimation()
        {
            LeanTween.alphaGraphic(background, 1, showTime).setDelay(showDelay);
            LeanTween.alphaCanvas(informationGroup, 1, showTime).setDelay(showDelay);
            holdAdapter.ShowItems();
        }

        private void OnStoreButtonClicked(Unit unit)
        {
            soundManager.Play(TypesOfSound.Tap);
            // Plays the tap sound first, then closes every screen before opening the store with no
            // detail type.
            screenSystem.CloseAllScreens();
            screenSystem.ShowBathyscapheStore(DetailType.None, false);
        }
        #endregion
    }
}
