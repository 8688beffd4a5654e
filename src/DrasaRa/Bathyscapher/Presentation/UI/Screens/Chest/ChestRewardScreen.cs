/*
 * Runs the chest reward screen. Prepare reads the chest and a success callback from the data
 * dictionary, creates the reward, lists its reward rows, sets the door and border sprites and
 * wires the keyhole controllers. The player opens the chest either by spending keys on keyholes or
 * by watching an ad. When keys run out, the screen slides in a keystore panel offering an ad pack,
 * a paid pack or an unlimited-keys subscription. The flags noKeysContentIsVisible,
 * chestOpenInProcess and chestOpened decide what the back press and the navigation bar do. Awake
 * reads processor, so injection has to happen first, and Prepare has to run before Show, because
 * Showed and Hided read chest.
 */
#region using

using System;
using System.Collections.Generic;
using TorroLor;
using TorroLor.GameCore.Graphic;
using DrasaRa.Common;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Presentation.UI.DropItems;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.Views.Buttons;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using DrasaRa.Bathyscapher.ViewModel.UI;
using DrasaRa.Bathyscapher.ViewModel.UI.NavigationBar;
using DrasaRa.Bathyscapher.ViewModel.UI.Screens;
using I2.Loc;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Atlas = TorroLor.Resolutor.Atlas;
using Object = UnityEngine.Object;

#endregion

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Chest
{
    public sealed class ChestRewardScreen : Screen, INavigationBarHandler
    {
		#region constants

		/// <summary>
		/// Key in the Prepare dictionary whose value is cast to IChest; if the cast yields null,
		/// Prepare stops right after base.Prepare.
		/// </summary>
		public const string chestDataKey = "chest";

		/// <summary>
		/// Key in the Prepare dictionary for a Block that Hide invokes every time the screen hides,
		/// whether the chest was taken or dropped.
		/// </summary>
		public const string successCallbackKey = "success_callback";

		#endregion



	    #region UI components

		[SerializeField] private Text chestName;
	    [SerializeField] private Button adsButton;
	    [SerializeField] private GameObject keyholesRoot;
	    /// <summary>
	    /// Prepare gives each controller the chest keyhole with the same index, or null when that
	    /// index is at or past the chest's KeyholesCount.
	    /// </summary>
	    [SerializeField] private KeyholeController[] keyholeControllers;
	    [SerializeField] private Button dropButton;
	    [SerializeField] private Button getRewardButton;
	    [SerializeField] private Text rewardText;
        [SerializeField] private Button adsKeyPackButton;
        [SerializeField] private CurrencyButton payPackButton;
        [SerializeField] private LocalizationParamsManager adsPackLocParam;
        [SerializeField] private LocalizationParamsManager payPackLocParam;
        [SerializeField] private Button unlimitedKeysButton;
	    [SerializeField] private ChestContentController chestContentController;
        [SerializeField] private Transform detailStartPoint;

        private ChestsContainer chestsContainer;

        [SerializeField] private Image border;
        [SerializeField] private Image leftDoor;
        [SerializeField] private Image rightDoor;
        [SerializeField] private Image leftOpenedDoor;
        [SerializeField] private Image rightOpenedDoor;

        /// <summary>
        /// Atlas sprite names for closed and open keyholes; Prepare resolves the same arrays for
        /// every keyhole controller.
        /// </summary>
        [SerializeField] private string[] keyholeSpriteNameTemplate;
        [SerializeField] private string[] keyholeOpenSpriteNameTemplate;
        [SerializeField] private ChestOpenAnimation chestOpenAnimation;
        [SerializeField] private EmergenceOfChestAnimation emergenceOfChestAnimation;
        [SerializeField] private KeysAnimationController keysAnimationController;
        [SerializeField] private RectTransform chestContent;
        [SerializeField] private RectTransform noKeysContent;
        [SerializeField] private CanvasGroup top;
        [SerializeField] private GameObject rewardsInfoContainer;
        [SerializeField] private GameObject rewardInfo;

        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Gates LoopIdleAnimation. Selecting a keyhole sets it false to end the pulse chain, and
        /// StartIdleAnimation sets it true again.
        /// </summary>
        private bool IdleAnimation = true;

        #endregion
        
        

        #region Managers

        private ChestsProcessor processor;

		private IChest chest;

		private IShopingManager shopingManager;

		private DropItemSystem dropSystem;

        private INavigationBar navigationBar;
        
        private DrasaRa.Bathyscapher.Model.Gaming.IGamingManager gamingManager;

        private SoundManager soundManager;

		private Atlas atlas;

		#endregion


		#region private variables

	    /// <summary>
	    /// True while the keystore panel is shown; it sets the navigation bar's visibility and
	    /// makes a back press return to the chest.
	    /// </summary>
	    private bool noKeysContentIsVisible;

		/// <summary>
		/// True only for a non-ad chest that arrives already open; Prepare then skips the keyholes
		/// and plays the opening directly, and TakeReward receives this value.
		/// </summary>
		private bool openAtStartup;

		/// <summary>
		/// While set, a back press is swallowed so the opening animation cannot be interrupted.
		/// </summary>
		private bool chestOpenInProcess;

		private bool chestOpened;

		/// <summary>
		/// Set once the final reward has been handed out, so later clicks or back presses do
		/// nothing.
		/// </summary>
		private bool lastRewardWasTaken;

        private bool destroyed;

        private Block successCallback;

        private ChestsContainer.ResourceChest resourceChest;

        /// <summary>
        /// Collects the button, keyhole and teleport subscriptions so that OnDestroy can release
        /// them together.
        /// </summary>
        private CompositeDisposable subscription = new CompositeDisposable();

		#endregion



	    public override ScreenType Type
	    {
            get { return ScreenType.ChestReward; }
	    }

	    public override bool IsHeavyScreen
	    {
            get { return false; }
	    }

        /// <summary>
        /// Caches the chest processor from the journey state; Awake reads its key counts and price,
        /// so this has to run first.
        /// </summary>
        [Inject]
        private void Inject(DrasaRa.Bathyscapher.Model.Gaming.IGamingManager game,
            ChestsContainer chestsContainer, IShopingManager shopingManager, DropItemSystem dropSystem,
            SoundManager soundManager)
        {
            processor = game.State.Journey.ChestsProcessor;
            gamingManager = game;
            this.chestsContainer = chestsContainer;
            this.shopingManager = shopingManager;
            this.dropSystem = dropSystem;
            this.soundManager = soundManager;
        }

        INavigationBar INavigationBarHandler.NavigationBar
        {
            get { return navigationBar; }
            // Setting the bar immediately applies the visibility rule in UpdateNavigationBar.
            set
            {
                navigationBar = value;
                UpdateNavigationBar();
            }
        }

        NavigationBarType INavigationBarHandler.NavBarType
        {
            get { return NavigationBarType.BottomArrow; }
        }

        INavigationBarHandler Handler
        {
            get { return this; }
        }

        bool INavigationBarHandler.HoldEnabled
        {
            get { return false; }
        }

        private CanvasGroup CanvasGroup
        {
            get { return _canvasGroup ?? (_canvasGroup = GetComponent<CanvasGroup>()); }
        }

        #region lifecycle

        /// <summary>
        /// Subscribes the button handlers and fills the localized ad-pack and paid-pack key counts
        /// and the pack price from processor.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            dropButton.OnClickAsObservable().Subscribe(OnDropClicked).AddTo(subscription);
	        adsButton.OnClickAsObservable().Subscribe(OnAdsClicked).AddTo(subscription); 
	        getRewardButton.OnClickAsObservable().Subscribe(OnGetRewardClicked).AddTo(subscription);
            adsKeyPackButton.OnClickAsObservable().Subscribe(OnAdsPackButtonClicked).AddTo(subscription);
            payPackButton.OnClickAsObservable().Subscribe(OnPayPackButtonClicked).AddTo(subscription);
            unlimitedKeysButton.OnClickAsObservable().Subscribe(OnUnlimitedKeysButtonClick).AddTo(this);

            atlas = UICache.Instance.TakeAtlas("game");

            adsPackLocParam.SetParameterValue("0", processor.AdsPackKeysCount.ToString(), true);
            payPackLocParam.SetParameterValue("0", processor.PayPackKeysCount.ToString(), true);
            payPackButton.Amount = processor.PayPackHardPrice;
        }

        /// <summary>
        /// The destroyed flag lets OpenChestAfterAds ignore an ad that finishes after the screen is
        /// gone; LeanTween.cancel stops any tweens and delayed calls still bound to this object.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            RxUtils.SafeUnsubscribe(ref subscription);
            LeanTween.cancel(gameObject);
            destroyed = true;
        }


        /// <summary>
        /// The screen starts transparent and fades in over 0.2 s, then calls Showed. Meanwhile the
        /// chest content starts one content height below its place and eases back to y 0 over 0.5 s
        /// with an overshoot.
        /// </summary>
        public override void Show()
        {
            CanvasGroup.alpha = 0;
            base.Show();
            chestContent.anchoredPosition -= new Vector2(0, chestContent.rect.height);
            LeanTween.alphaCanvas(CanvasGroup, 1, 0.2f).setOnComplete(() =>
            {
                Showed();
            });
            LeanTween.moveAnchoredY(chestContent, 0, 0.5f)
                .setEaseOutBack();
             
        }

        /// <summary>
        /// The fade-out calls Hided when it finishes, but the success callback runs right away
        /// rather than after the fade.
        /// </summary>
        public override void Hide(bool remove)
        {
            base.Hide(remove);
            LeanTween.alphaCanvas(CanvasGroup, 0, 0.2f).setOnComplete(Hided);
            if (successCallback != null)
            {
                successCallback.SafeInvoke();
            }
        }

        protected override void Showed()
        {
            base.Showed();

            // For a chest opened at startup, its contents are filled only after the fade-in has
            // finished.
            if (openAtStartup)
            {
                chestContentController.SetReward(chest.Reward, processor.BathyscapheModule.Bathyscaphe);
            }
        }
        
        protected override void Hided()
        {
            // Only a non-ad chest that is open and whose contents held a detail (id above 0) drops
            // a detail item, starting at detailStartPoint's world position.
            if (!chest.IsAds && chest.IsOpen && chestContentController.DetailRewardId > 0)
            {
                var position = detailStartPoint.position;
                dropSystem.DropItem(new DetailDropItemData(position, chestContentController.DetailSprite, chestContentController.isRecipe));
            }
            base.Hided();
        }

        
        #endregion


        /// <summary>
        /// Resolves names to atlas sprites in order, so the result has the same length as the
        /// input.
        /// </summary>
        private Sprite[] GetSprites(string[] names)
        {
            var sprites = new Sprite[names.Length];

            for(int i = 0; i < names.Length; i++)
                sprites[i] = atlas[names[i]];

            return sprites;
        }
    
        #region from Screen

        /// <summary>
        /// A null dictionary returns before base.Prepare. Both keys must be present, because the
        /// Dictionary indexer throws on a missing key.
        /// </summary>
        protected override void Prepare(Dictionary<string, object> data)
        {
            if (data == null)
                return;

            base.Prepare(data);

            chest = data[chestDataKey] as IChest;

            if (chest == null)
            {
                return;
            }

            // Creates the reward before SetRewardInfo and the content controller read
            // chest.Reward.
            processor.CreateReward(chest);

            // Ad chests are never treated as open at startup.
            if (!chest.IsAds)
            {
                openAtStartup = chest.IsOpen;
            }

            successCallback = data [successCallbackKey] as Block;

            UpdateNavigationBar();
            chestName.text = ScriptLocalization.Get(chest.Name).ToUpperInvariant();

            adsButton.gameObject.SetActive(chest.IsAds);
            // The keyholes are shown exactly when the ad button is hidden.
            keyholesRoot.SetActive(!adsButton.gameObject.activeSelf);

            if (keyholesRoot.gameObject.activeSelf)
            {
                for (int i = 0; i < keyholeControllers.Length; i++)
                {
                    keyholeControllers[i].SetSprites(
                        GetSprites(keyholeSpriteNameTemplate),
                        GetSprites(keyholeOpenSpriteNameTemplate)
                        );
                    
                    // Controllers past the chest's keyhole count get a null keyhole.
                    var keyhole = i < chest.KeyholesCount
                        ? chest.GetKeyhole(i)
                        : null;
                        
                    keyholeControllers[i].Keyhole = keyhole;
                    keyholeControllers[i].OnKeyholeSelected.Subscribe(OnKeyholeSelected).AddTo(subscription);
                    keyholeControllers[i].OnOpenAnimationFinished.Subscribe(EndKeyholeOpen).AddTo(subscription);
                    keyholeControllers[i].OnStartKeyAnimation.Subscribe(PlayKeyAnimation).AddTo(subscription);
                    
                }
            }

            // The visual entry is looked up by VisualId; SetSprites needs it.
            resourceChest = chestsContainer.GetById(chest.VisualId);
            
            // SetSprites also starts the idle pulse and may switch to the keystore.
            SetSprites();

            SetRewardInfo(chest.Reward);

            // A chest that is already open hides the keyholes and ad button and plays the opening,
            // and chestOpenInProcess blocks back presses until OnChestOpened clears it.
            if (openAtStartup)
            {
                chestOpenInProcess = true;
                keyholesRoot.SetActive(false);
                adsButton.gameObject.SetActive(false);
                chestOpenAnimation.OpenAtStartup(new Block(OnChestOpened));
            }
            else
            {
                emergenceOfChestAnimation.StartAnimation();
            }
        }
        #endregion

        /// <summary>
        /// Checks run in priority order: keystore shown goes back to the chest, opening in progress
        /// is ignored, an opened chest takes its reward, and otherwise the chest is dropped. The
        /// method always reports the press as handled.
        /// </summary>
        protected override bool HandleBackPress()
        {
            if (noKeysContentIsVisible)
            {
                SwitchToChest();
                return true;
            }
            if (chestOpenInProcess)
            {
                return true;
            }
            if (chestOpened)
            {
                OnGetRewardClicked(Unit.Default);
                return true;
            }
            OnDropClicked(Unit.Default);
            return true;
        }

        /// <summary>
        /// Fades out and deactivates the screen object, then closes the screen only when the gaming
        /// manager reports that the teleport has ended.
        /// </summary>
        private void ShowTeleport()
        {
            LeanTween.alphaCanvas(CanvasGroup, 0, 0.2f).setOnComplete(
                () =>
                {
                    gameObject.SetActive(false);
                });

            gamingManager.OnTeleportEnded.Subscribe(_ => 
            {
                CloseCurrentScreen();
            }).AddTo(subscription);
        }
        
        /// <summary>
        /// Adds one info row per reward kind in a fixed order: keys, soft currency, teleport,
        /// effect, resources, crystals, detail. The keys and crystal rows show a min-max range with
        /// a minimum of 0 shown as 1; for example, keysMin 0 and keysMax 3 shows "1-3".
        /// </summary>
        private void SetRewardInfo(ChestReward reward)
        {
            if (reward.HasKeysReward)
            {
                var keysController = CreateRewardInfo();
                keysController.SetText("KEYS", $"{(reward.baseData.keysMin == 0 ? 1 : reward.baseData.keysMin)}-{reward.baseData.keysMax}");
            }
            if (reward.HasSoftCurrencyReward)
            {
                var goldController = CreateRewardInfo();
                goldController.SetText("SOFT_CURRENCY", reward.SoftCurrency.ToPrettyString());
            }
            if (reward.HasTeleportReward)
            {
                var teleportController = CreateRewardInfo();
                teleportController.SetText("TELEPORT", reward.TeleportSeconds.SecondsToTimedMessage());
            }
            if(reward.HasEffectReward)
            {
                var effectTapController = CreateRewardInfo();

                effectTapController.SetText("GOLD_FOR_TAP", reward.EffectTime.SecondsToTimedMessage(true));

            }
            if (reward.HasResourceReward)
            {
                var resourceController = CreateRewardInfo();
                resourceController.SetText("RESOURCES", reward.ResourcePack.TotalAmount.ToPrettyString());
            }

            if (reward.HasHardCurrencyReward)
            {
                var crystalsController = CreateRewardInfo();
                crystalsController.SetText("CRYSTALS",
                    $"{(reward.baseData.hardCurrencyMin == 0 ? 1 : reward.baseData.hardCurrencyMin)}-{reward.baseData.hardCurrencyMax}");
            }

            if (reward.HasDetailReward)
            {
                var detailController = CreateRewardInfo();

                detailController.SetText("DETAIL_OR_RECIPE", "1");
            }
        }
        
        private RewardInfoController CreateRewardInfo()
        {
            // Clones the rewardInfo template under the container and returns its
            // RewardInfoController.
            return Instantiate(rewardInfo, rewardsInfoContainer.transform).GetComponent<RewardInfoController>();
        }
    
        private void SetSprites()
        {
            border.sprite = atlas[resourceChest.BorderSpriteName];
            border.type = Image.Type.Sliced;

            leftDoor.sprite = atlas[resourceChest.LeftDoorSpriteName];
            rightDoor.sprite = atlas[resourceChest.RightDoorSpriteName];

            // Both opened doors use the same sprite name.
            leftOpenedDoor.sprite = atlas[resourceChest.OpenedDoorSpriteName];
            rightOpenedDoor.sprite = atlas[resourceChest.OpenedDoorSpriteName];
            
            StartIdleAnimation(true);
        }

        /// <summary>
        /// The pulse starts after 0.5 s. With no keys and no unlimited-keys subscription a keyhole
        /// (non-ad) chest opens the keystore: 0.7 s later on first show so the chest can appear,
        /// otherwise at once.
        /// </summary>
        private void StartIdleAnimation(bool first = false)
        {
            IdleAnimation = true;

            LeanTween.delayedCall(gameObject, 0.5f, () => LoopIdleAnimation(0));

            // An open chest also skips the keystore switch, while the idle pulse above starts in
            // every case.
            if (!chest.IsOpen && !chest.IsAds &&
            shopingManager.State.ChestKeys == 0 &&
            !shopingManager.State.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.UNLIMITED_KEYS))
            {
                if (first)
                {
                    LeanTween.delayedCall(gameObject, 0.7f, SwitchToKeystore);
                }
                else
                {
                    SwitchToKeystore();
                }
            }
        }

        /// <summary>
        /// Pulses the keyholes one at a time, scaling to 1.1 over 0.2 s and back over 0.1 s, and
        /// skips open ones. The index wraps with modulo, and after the last keyhole a 0.5 s pause
        /// follows, so three controllers run 0, 1, 2, pause, 0. The chain ends at the next step
        /// once IdleAnimation is false.
        /// </summary>
        private void LoopIdleAnimation(int index)
        {
            if (!IdleAnimation || keyholeControllers[index] == null)
            {
                return;
            }

            LTSeq sequence = LeanTween.sequence();
            
            if(keyholeControllers[index].state != KeyholeController.State.Open)
            {
                sequence.append(LeanTween.scale(keyholeControllers[index].gameObject, new Vector3(1.1f, 1.1f, 1f), 0.2f).setEaseOutQuad());
                sequence.append(LeanTween.scale(keyholeControllers[index].gameObject, new Vector3(1.0f, 1.0f, 1f), 0.1f).setEaseInQuad());
            }

            index = (index + 1) % keyholeControllers.Length;

            if (index == 0)
            {
                sequence.append(0.5f);
            }

            // Each step schedules the next from the sequence's final callback instead of looping,
            // which lets IdleAnimation stop it between steps.
            sequence.append(gameObject, () =>
            {
                LoopIdleAnimation(index);
            });
        }
        
        #region UI callbacks

        private void OnAdsClicked(Unit unit)
	    {
            // On a successful ad the chest opens through OpenChestAfterAds.
            processor.OpenChestByAds(chest, new Block(OpenChestAfterAds), null);
	    }

        private void OnAdsPackButtonClicked(Unit unit)
	    {
            // Both key packs return to the chest panel once the processor reports success.
            processor.TakeAdsPack(new Block(SwitchToChest), null);
	    }

        private void OnPayPackButtonClicked(Unit unit)
        {
            processor.TakeShopPack(new Block(SwitchToChest), null);
        }
        
        private void OnUnlimitedKeysButtonClick(Unit unit)
        {
            // The subscription alert returns to the chest through its callback.
            screenSystem.ShowSubscriptionAlert(SubscriptionFeature.UNLIMITED_KEYS, new Block(SwitchToChest));
        }

        private void OpenChestAfterAds()
        {
            // The ad may complete after the screen has been destroyed, so nothing is touched then.
            if (destroyed)
            {
                return;
            }

            soundManager.Play(TypesOfSound.Tap);
            chestContentController.SetReward(chest.Reward, processor.BathyscapheModule.Bathyscaphe);
            adsButton.gameObject.SetActive(false);
            OpenChestAnimation();
        }
        

        /// <summary>
        /// Ignored when the chest or this keyhole is already open. Without keys or the
        /// unlimited-keys feature it switches to the keystore. Otherwise it stops the pulse and
        /// asks the processor to open the keyhole.
        /// </summary>
        private void OnKeyholeSelected(KeyholeController controller)
	    {
	        if (chest.IsOpen)
	        {
	            return;
	        }

	        if (controller.IsOpen)
	        {
	            return;
	        }
	        
            if (shopingManager.State.ChestKeys == 0 
                && !shopingManager.State.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.UNLIMITED_KEYS))
	        {
	            SwitchToKeystore();
	            return;
	        }

            controller.StopAnimation();
            IdleAnimation = false;
            
            processor.OpenKeyholeInChest(chest, controller.Keyhole.Index);
	        // If this keyhole opened the chest, it is marked as the opening one so that
	        // EndKeyholeOpen runs the unlock and then the chest animation.
	        if (chest.IsOpen)
	        {
	            controller.setActiveLuck();
	            controller.isOpeningKeyhole = true;
	            chestContentController.SetReward(chest.Reward, processor.BathyscapheModule.Bathyscaphe);
	        }
	    }

        private void OnDropClicked(Unit unit)
	    {
            soundManager.Play(TypesOfSound.Tap);
            processor.ChestDrop(chest);
	        CloseCurrentScreen();
	    }

        /// <summary>
        /// Each click calls GetReward, and the reward is finalized only when GetReward returns
        /// false: the flag is set, the screen either starts the teleport or closes, and then the
        /// processor records the reward.
        /// </summary>
        private void OnGetRewardClicked(Unit unit)
	    {
	        if (lastRewardWasTaken)
	        {
	            return;
	        }
            soundManager.Play(TypesOfSound.Tap);
            
	        if (!chestContentController.GetReward())
	        {
	            lastRewardWasTaken = true;

                if (chest.Reward.HasTeleportReward)
	            {
	                ShowTeleport();
	            }
	            else
	            {
	                CloseCurrentScreen();
	            }

	            processor.TakeReward(chest, openAtStartup);
	        }
	    }

        
      
	    /// <summary>
	    /// For the keyhole that opened the chest, this runs its unlock and then the chest opening.
	    /// For any other keyhole, it restarts the idle pulse once no key animations are active and
	    /// the pulse is stopped.
	    /// </summary>
	    private void EndKeyholeOpen(KeyholeController keyholeController)
	    {
            if (keyholeController.isOpeningKeyhole)
            {
                keyholeController.StartUnlock(() => OpenChestAnimation());
            }
            else if(keysAnimationController.NumberOfActiveKeys == 0 && !IdleAnimation)
            {
                StartIdleAnimation();
            }
	    }

        /// <summary>
        /// Fades the keyholes out over 0.3 s, deactivates them, then plays the chest opening, which
        /// ends in OnChestOpened.
        /// </summary>
        private void OpenChestAnimation()
        {
            chestOpenInProcess = true;

            var sequence = LeanTween.sequence();
            sequence.append(LeanTween.alphaCanvas(keyholesRoot.GetComponent<CanvasGroup>(), 0, 0.3f));
            sequence.append(() => keyholesRoot.SetActive(false));
            sequence.append(() => 
            {
                chestOpenAnimation.Open(new Block(OnChestOpened));
            });
        }

	    private void OnChestOpened()
	    {
	        chestOpenInProcess = false;
	        chestOpened = true;
	    }

        private void PlayKeyAnimation(KeyholeController keyholeController)
        {
            keysAnimationController.PlayKeyAnimation(keyholeController);
        }

        #endregion

        #region INavigationBarHandler implementation

        void INavigationBarHandler.NavigationBarCloseRequest()
	    {
	        SwitchToChest();
	    }

        #endregion

        /// <summary>
        /// The bar is visible only while the keystore panel is shown.
        /// </summary>
        private void UpdateNavigationBar()
        {
            INavigationBarHandler handler = Handler;
            if (handler.NavigationBar != null)
            {
                Handler.NavigationBar.Visible = noKeysContentIsVisible;
            }
        }
        private void SwitchToChest()
        {
            noKeysContentIsVisible = false;
            // The top panel fades in when the chest comes back and fades out for the keystore.
            СhangeСontentAnimation(chestContent, noKeysContent);
            LeanTween.alphaCanvas(top, 1, 0.2f);
        }

        private void SwitchToKeystore()
        {
            noKeysContentIsVisible = true;
            СhangeСontentAnimation(noKeysContent, chestContent);
            LeanTween.alphaCanvas(top, 0, 0.2f);
        }

        /// <summary>
        /// Both callers set noKeysContentIsVisible first, so UpdateNavigationBar applies the new
        /// state. The emerging panel starts one screen height below and slides to the screen's
        /// anchored position over 0.3 s. The vanishing panel slides down by that height and
        /// deactivates when it finishes.
        /// </summary>
        private void СhangeСontentAnimation(RectTransform emergingContainer, RectTransform vanishingContainer)
        {
            emergingContainer.anchoredPosition = new Vector2(0, -RectTransform.rect.height);
            emergingContainer.gameObject.SetActive(true);

            // Cancelling pending tweens on both panels lets a new switch override one that has not
            // finished.
            LeanTween.cancel(emergingContainer.gameObject);
            LeanTween.cancel(vanishingContainer.gameObject);

            LeanTween.moveAnchored(vanishingContainer, vanishingContainer.anchoredPosition + new Vector2(0, -RectTransform.rect.height), 0.3f)
                .setEaseOutQuad().setOnComplete(() => vanishingContainer.gameObject.SetActive(false));
            UpdateNavigationBar();
            LeanTween.moveAnchored(emergingContainer, RectTransform.anchoredPosition, 0.3f)
                .setEaseOutSine();
        }
    }
}
