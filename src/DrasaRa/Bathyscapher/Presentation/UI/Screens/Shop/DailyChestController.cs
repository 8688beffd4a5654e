/*
 * Drives the daily chest card in the shop. Injection supplies the chest manager, the subscription
 * module, the timer and the icon container. Awake then subscribes to second ticks, subscription
 * changes and both button clicks, sets the starting look from whether the chest is available and
 * taken, and builds the reward icons. The main button either takes the bonus and opens the reward
 * screen, or opens the subscription alert. The question button runs a two-second preview of the
 * reward icons and then restores the card.
 */
using UnityEngine;
using UnityEngine.UI;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.Views.Buttons;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Shoping;
using TorroLor.GameCore.Graphic;
using System.Collections.Generic;
using UniRx;
using Zenject;
using DrasaRa.Common;
using DrasaRa.Bathyscapher.ViewModel.Amounts;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Shop
{
    public class DailyChestController : MonoBehaviour
    {
        [SerializeField] private TextButton button;
        [SerializeField] private Image qestionIcon;
        [SerializeField] private Button qestionButton;
        [SerializeField] private Image closedChest;
        [SerializeField] private Image chestImage;
        [SerializeField] private CanvasGroup glow;
        [SerializeField] private CanvasGroup reward;
        [SerializeField] private RectTransform rewardGrid;
        [SerializeField] private string softCurrencySpriteName;
        [SerializeField] private string hardCurrencySpriteName;
        /// <summary>
        /// Built once from Awake through SetChestResource. ShowRewards scales them up in order, and
        /// HeadRewards shrinks them back to zero.
        /// </summary>
        private readonly List<GameObject> rewards = new List<GameObject>();
        /// <summary>
        /// Fades later change only alpha, so a chest image hidden with this colour comes back
        /// white.
        /// </summary>
        private readonly Color transparentColor = new Color(1f, 1f, 1f, 0f);

        [SerializeField] private string takeKey = "TAKE";
        [SerializeField] private string getKey = "GET";

        private DailyChestManager dailyChestManager;
        private ScreenSystem screenSystem;
        private ISubscriptionModule subscriptionModule;
        private GlobalDiscreteTimer globalDiscreteTimer;
        private ChestsProcessor chestsProcessor;
        private ResourceIconContainer resourceIconContainer;
        /// <summary>
        /// Cached in Awake and afterwards changed only by OnChangeSubscription, and only from false
        /// to true.
        /// </summary>
        private bool chestIsAvalible;
        /// <summary>
        /// Set in OnQuestionClick and cleared at the end of HeadRewards, so a second question click
        /// during the preview does nothing.
        /// </summary>
        private bool rewardAreShown;

        /// <summary>
        /// Awake reads every field set here, so injection has to happen before Awake runs.
        /// </summary>
        [Inject]
        private void Inject(ResourceIconContainer resourceIconContainer
            , IGamingManager game
            , ScreenSystem screenSystem
            , IShopingManager shopingManager
            , GlobalDiscreteTimer globalDiscreteTimer)
        {
            chestsProcessor = game.State.Journey.ChestsProcessor;
            dailyChestManager = chestsProcessor.DailyChestManager;
            this.screenSystem = screenSystem;
            subscriptionModule = shopingManager.State.SubscriptionModule;
            this.globalDiscreteTimer = globalDiscreteTimer;
            this.resourceIconContainer = resourceIconContainer;
        }

        private void Awake()
        {
            // AddTo ties each subscription to this component, so they end when it is destroyed.
            globalDiscreteTimer.OnSecondPassed.Subscribe(OnTimerTick).AddTo(this);
            subscriptionModule.OnChangeSubscription.Subscribe(_ => OnChangeSubscription()).AddTo(this);
            button.OnClickAsObservable().Subscribe(_ => OnButtonClick()).AddTo(this);
            qestionButton.OnClickAsObservable().Subscribe(_ => OnQuestionClick()).AddTo(this);

            qestionIcon.color = Color.white;
            glow.alpha = 1f;
            reward.alpha = 0f;
            button.Pressable = true;

            // There are three starting states. If the chest is unavailable, the closed chest is
            // shown with a GET label. If it is available and not taken, the open chest is shown
            // with TAKE. If it is available and taken, the button is disabled and shows a
            // countdown.
            chestIsAvalible = dailyChestManager.ChestIsAvalible;

            if (chestIsAvalible)
            {
                closedChest.color = transparentColor;
                chestImage.color = Color.white;

                if (dailyChestManager.ChestIsTaken)
                {
                    button.Pressable = false;
                    // Seconds left until the next chest. For example, TimeToNextChest 10000 and
                    // actual time 6400 give 3600, which is formatted as one hour.
                    long time = dailyChestManager.TimeToNextChest - TorroLor.Chronometer.TimeModule.ActualTime;
                    button.Label = TimeUtils.SecondsToHHMMSS(time);
                }
                else
                {
                    button.Label = LocalizationUtils.Instance.GetString(takeKey).ToUpperInvariant();
                }
            }
            else
            {
                closedChest.color = Color.white;
                chestImage.color = transparentColor;
                button.Label = LocalizationUtils.Instance.GetString(getKey).ToUpperInvariant();
            }

            // The atlas supplies only the soft and hard currency sprites; resource icons come from
            // the icon container.
            TorroLor.Resolutor.Atlas atlas = UICache.Instance.TakeAtlas("game");
            SetChestResource(atlas);
        }

        private void OnDestroy()
        {
            // Cancels tweens tied to this GameObject, among them the delayed HeadRewards call.
            LeanTween.cancel(gameObject);
        }

        private void OnButtonClick()
        {
            // Reads live manager state rather than the cached flag.
            bool avalible = dailyChestManager.ChestIsAvalible;

            if (avalible)
            {
                bool taken = dailyChestManager.ChestIsTaken;

                if (taken)
                {
                    // Once the chest is taken, the button only shows the countdown.
                    return;
                }

                // The bonus is taken before the reward screen opens. OnCloseChest switches the
                // button to the countdown once that screen closes.
                IChest chest = dailyChestManager.TakeDailyBonus();
                screenSystem.ShowChestReward(chest, QueueType.Shop, OnCloseChest);
            }
            else
            {
                screenSystem.ShowSubscriptionAlert(SubscriptionFeature.DAILY_CHEST);
            }
        }

        private void OnCloseChest()
        {
            button.Pressable = false;
            long time = dailyChestManager.TimeToNextChest - TorroLor.Chronometer.TimeModule.ActualTime;
            button.Label = TimeUtils.SecondsToHHMMSS(time);
        }

        private void OnChangeSubscription()
        {
            // True only when the cache says unavailable and the manager now says available. Every
            // other change is ignored, so losing a subscription leaves the card as it is.
            bool wasNotAvailable = !chestIsAvalible && dailyChestManager.ChestIsAvalible;

            if (wasNotAvailable)
            {
                chestIsAvalible = dailyChestManager.ChestIsAvalible;
                button.Label = LocalizationUtils.Instance.GetString(takeKey).ToUpperInvariant();

                LeanTween.alphaGraphic(closedChest, 0f, 0.2f);
                // If the preview is running, the chest settles at the preview's dimmed alpha of
                // 0.2 instead of full.
                LeanTween.alphaGraphic(chestImage, rewardAreShown ? 0.2f : 1f, 0.2f);
            }
        }

        private void OnQuestionClick()
        {
            if (rewardAreShown)
            {
                return;
            }

            rewardAreShown = true;

            // The question button is deactivated only after its icon has faded, and HeadRewards
            // reactivates it.
            LeanTween.alphaGraphic(qestionIcon, 0f, 0.2f)
                .setOnComplete(_ =>
                {
                    qestionButton.gameObject.SetActive(false);
                });

            // Icons pop in only after the reward panel has fully faded in.
            LeanTween.alphaCanvas(reward, 1f, 0.2f)
                .setOnComplete(ShowRewards);

            LeanTween.alphaCanvas(glow, 0f, 0.2f);
            // The preview ends on its own after two seconds. The question button is inactive until
            // then, so it cannot be closed early.
            LeanTween.delayedCall(gameObject, 2f, HeadRewards);

            // Dims whichever chest image is the visible one.
            if (chestIsAvalible)
            {
                LeanTween.alphaGraphic(chestImage, 0.2f, 0.2f);
            }
            else
            {
                LeanTween.alphaGraphic(closedChest, 0.2f, 0.2f);
            }
        }

        private void HeadRewards()
        {
            qestionButton.gameObject.SetActive(true);
            LeanTween.alphaGraphic(qestionIcon, 1f, 0.2f);

            LeanTween.alphaCanvas(reward, 0f, 0.2f).setOnComplete(() =>
            {
                foreach (var item in rewards)
                {
                    // Icons go back to zero scale only after the panel is invisible, ready for the
                    // next ShowRewards.
                    item.transform.localScale = new Vector3(0f, 0f, 1f);
                }
            });

            LeanTween.alphaCanvas(glow, 1f, 0.2f);

            if (chestIsAvalible)
            {
                LeanTween.alphaGraphic(chestImage, 1f, 0.2f);
            }
            else
            {
                LeanTween.alphaGraphic(closedChest, 1f, 0.2f);
            }

            rewardAreShown = false;
        }

        private void ShowRewards()
        {
            // Appending to one sequence makes the icons pop one after another, 0.2 seconds each
            // with an overshoot ease.
            LTSeq sequence = LeanTween.sequence();

            foreach (var item in rewards)
            {
                sequence.append(LeanTween.scale(item, Vector3.one, 0.2f).setEaseOutBack());
            }
        }

        private void OnTimerTick(Null _)
        {
            // The countdown is refreshed each second only while the chest is available and taken.
            if (chestIsAvalible)
            {
                bool chestTaken = dailyChestManager.ChestIsTaken;

                if (chestTaken)
                {
                    long time = dailyChestManager.TimeToNextChest - TorroLor.Chronometer.TimeModule.ActualTime;
                    button.Label = TimeUtils.SecondsToHHMMSS(time);
                }
            }
        }

        private void SetChestResource(TorroLor.Resolutor.Atlas atlas)
        {
            // The reward is generated before it is read. Icons are added in this order: soft,
            // resource, hard.
            chestsProcessor.CreateReward(dailyChestManager.Chest);
            ChestReward reward = dailyChestManager.Chest.Reward;

            if (reward.HasSoftCurrencyReward)
            {
                CreateRewardIcon(atlas[softCurrencySpriteName]);
            }

            if (reward.HasResourceReward)
            {
                IList<Resource> notEmptyResources = reward.ResourcePack.NotEmptyResources;
                // Of the non-empty resources, only the last one gets an icon.
                Resource resource = notEmptyResources.Count > 0 ? notEmptyResources[notEmptyResources.Count - 1] : null;

                if (resourceIconContainer.TryGetResourceIcons(resource.Id, out ResourceIconContainer.ResourceIcons icons)
                    && atlas != null)
                {
                    // Picks one of that resource's UI sprites at random.
                    CreateRewardIcon(icons.GetRandomInUiSprite());
                }
            }

            if (reward.HasHardCurrencyReward)
            {
                CreateRewardIcon(atlas[hardCurrencySpriteName]);
            }
        }

        private void CreateRewardIcon(Sprite sprite)
        {
            // Created under rewardGrid and kept at zero scale until the preview. Z stays 1.
            GameObject item = new GameObject("Item");
            RectTransform rectTransform = item.AddComponent<RectTransform>();
            Image image = item.AddComponent<Image>();

            image.sprite = sprite;
            rectTransform.SetParent(rewardGrid);
            rectTransform.localScale = new Vector3(0f, 0f, 1f);
            rewards.Add(item);
        }
    }
}
