/*
 * Drives one row of the hold screen for a single stored resource. It shows the amount, sell price
 * and a fill bar, offers sale, takeout and license purchase actions, and places marks showing how
 * much of the resource each craftable item needs. Setting Resource runs UpdateAll, which resolves
 * the license, styles the row by whether that license is bought, and refreshes the numbers.
 * Afterwards the numbers refresh every second from the global timer while enabled, on adapter
 * selection changes, and once in LateUpdate after enabling. Marks are pooled through the adapter:
 * they are taken as needed and handed back from the first unused index.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Presentation.UI.DropItems;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.Views;
using DrasaRa.Bathyscapher.Views.Buttons;
using DrasaRa.Bathyscapher.Views.UI;
using DrasaRa.Common;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Hold
{
    public class ResourceItem : MonoBehaviour
    {
        private const string exploreKey = "EXPLORE";
        private const string buyRemainingKey = "BUY_REMAINING_GOLD";
        /// <summary>
        /// Shared by every row and filled on first read by the properties below, so each
        /// localization lookup runs once; no code here clears them afterwards.
        /// </summary>
        private static string _buyString;
        private static string _buyRemainingString;

        /// <summary>
        /// Default colors style a row whose license is bought and new colors one whose license is
        /// not; UpdateLicenseInfo switches between the two sets.
        /// </summary>
        [SerializeField]
        private Color defaultBorderColor = ColorUtils.FromHex(0xF5F5F7FF);
        [SerializeField]
        private Color newBorderColor = ColorUtils.FromHex(0xF5F5F7FF);
        [SerializeField]
        private Color defaultBackgroundColor = ColorUtils.FromHex(0xF5F5F7FF);
        [SerializeField]
        private Color newBackgroundColor = Color.white;
        [SerializeField]
        private Color defaultFillColor = ColorUtils.FromHex(0xBC6745FF);
        [SerializeField]
        private Color newFillColor = ColorUtils.FromHex(0xA1A4ADFF);
        [SerializeField]
        private Color iconColorLocked = ColorUtils.FromHex(0xD6D9E0FF);
        [SerializeField]
        private Color defaultNameColor = ColorUtils.FromHex(0x05315AFF);
        [SerializeField]
        private Color newNameColor = ColorUtils.FromHex(0xF23636FF);
        [SerializeField]
        private Image backgroundBorder;
        [SerializeField]
        private Image background;
        [SerializeField]
        private Image fillImage;
        [SerializeField]
        private Image iconImage;
        [SerializeField]
        private Text nameText;
        [SerializeField]
        private Localize nameLocalize;
        [SerializeField]
        private SmoothResourceCountText countText;
        [SerializeField]
        private SmoothCurrencyCountText priceText;
        [SerializeField]
        private TextButton sellButton;
        [SerializeField]
        private TextButton fullSellButton;
        [SerializeField]
        private TextButton partialSaleButton;
        [SerializeField]
        private Button overPartialSaleButton;
        [SerializeField]
        private Transform softCurrencyDropStart;
        [SerializeField]
        private Transform softCurrencyFullDropStart;
        [SerializeField]
        private Transform softCurrencyPartDropStart;
        [SerializeField]
        private GameObject newResourceContainer;
        [SerializeField]
        private CurrencyButton buyLicenseSoftButton;
        [SerializeField]
        private CurrencyButton buyLicenseHardButton;
        [SerializeField]
        private Button dropButton;
        [SerializeField]
        private Image blinkImage;
        /// <summary>
        /// Seconds Blink takes to fade the overlay from blinkAlpha back to transparent.
        /// </summary>
        [SerializeField]
        private float blinkTime = 0.5f;
        [SerializeField]
        [Range(0, 1)]
        private float blinkAlpha = 0.5f;
        /// <summary>
        /// Step and period passed to the slider's empty mode after a sale or a takeout.
        /// </summary>
        [SerializeField]
        private float sellEmptySliderStep = 0.1f;
        [SerializeField]
        private float sellEmptySliderPeriod = 0.25f;
        [SerializeField]
        private AmountSlider amountSlider;
        [SerializeField]
        private RectTransform markParent;
        [SerializeField]
        private GameObject overheadMark;
        [SerializeField]
        private Text overheadText;
        [SerializeField]
        private GameObject foreground;
        [SerializeField]
        private string partSaleFormat = "{0}%";
        [SerializeField]
        private string sellTextKey = "SALE";
        [SerializeField]
        private Button purchaseButton;

        /// <summary>
        /// Supplies the mark pool, the current bathyscaphe and detail selection, and the refresh of
        /// all rows; while it is null, UpdateMarks does nothing.
        /// </summary>
        private HoldInfiniteAdapter adapter;

        private IGamingState gamingState;
        private IShopingManager shopingManager;
        private DropItemSystem dropSystem;
        private ResourceStorage storage;
        private ResourceIconContainer iconContainer;
        private GlobalDiscreteTimer timer;

        private Resource resource;
        private License license;

        private SoundManager soundManager;
        private ScreenSystem screenSystem;

        /// <summary>
        /// Marks currently placed on this row, in order; those past the last index UpdateMarks used
        /// go back to the adapter.
        /// </summary>
        private List<MarkItem> marks = new List<MarkItem>();
        /// <summary>
        /// Number of craft needs in the latest UpdateMarks pass that exceeded the supposed amount;
        /// they appear as a "+N" badge instead of marks.
        /// </summary>
        private int overheadMarksCount;
        /// <summary>
        /// Set in OnEnable so the next LateUpdate refreshes the row once after it becomes active.
        /// </summary>
        private bool needLateRecalc;

        /// <summary>
        /// Button click subscriptions made in Awake and disposed only in OnDestroy; the timer
        /// subscription is instead dropped on disable and renewed on enable.
        /// </summary>
        private CompositeDisposable commonSubscription = new CompositeDisposable();
        private IDisposable timerSubscription;
        private IDisposable adapterSubscription;

        private static string ExploreString
        {
            get
            {
                return _buyString
                    ?? (_buyString = LocalizationUtils.Instance.GetString(exploreKey).ToUpperInvariant());
            }
        }

        private static string BuyRemainingString
        {
            get
            {
                return _buyRemainingString
                    ?? (_buyRemainingString = LocalizationUtils.Instance.GetString(buyRemainingKey).ToUpperInvariant());
            }
        }

        public TextButton SellButton
        {
            get
            {
                return sellButton;
            }
        }

        /// <summary>
        /// Assigning the same instance does nothing; any other value, null included, reruns
        /// UpdateAll, and null hides the row.
        /// </summary>
        public Resource Resource
        {
            get
            {
                return resource;
            }
            set
            {
                if (resource == value)
                {
                    return;
                }

                resource = value;

                UpdateAll();
            }
        }

        public HoldInfiniteAdapter Adapter
        {
            get
            {
                return adapter;
            }
            set
            {
                if (adapter == value)
                {
                    return;
                }

                // Drops the previous adapter's selection subscription before switching, so the row
                // stops reacting to an adapter it no longer belongs to.
                RxUtils.SafeUnsubscribe(ref adapterSubscription);

                adapter = value;

                if (adapter != null)
                {
                    adapterSubscription = adapter.OnSelectionUpdate.Subscribe(OnSelectionChanged);
                }
            }
        }

        [Inject]
        private void Inject
            (
                IGamingManager game,
                DropItemSystem dropSystem,
                GlobalDiscreteTimer timer,
                ResourceIconContainer iconContainer,
                IShopingManager shopingManager,
                SoundManager soundManager,
                ScreenSystem screenSystem
            )
        {
            this.soundManager = soundManager;
            this.timer = timer;
            gamingState = game.State;
            this.dropSystem = dropSystem;
            // The storage reference is read once here and used by every method below.
            storage = game.State.BathyscapheModule.ResourceStorage;
            this.iconContainer = iconContainer;
            this.shopingManager = shopingManager;
            this.screenSystem = screenSystem;
        }

        private void Awake()
        {
            // Count is formatted with no decimals and price with two; both format strings have a
            // second slot that the text components fill.
            countText.Truncate = true;
            countText.Format = "{0:0.}{1}";
            priceText.Truncate = true;
            priceText.Format = "{0:0.00}{1}";

            // The single sell button and the full-sell button both do a full sale;
            // CheckPartialSell decides which of them is visible.
            sellButton
                .OnClickAsObservable()
                .Subscribe(_ => OnSellButtonClicked())
                .AddTo(commonSubscription);

            fullSellButton
                .OnClickAsObservable()
                .Subscribe(_ => OnSellButtonClicked())
                .AddTo(commonSubscription);

            partialSaleButton
                .OnClickAsObservable()
                .Subscribe(_ => OnPartialSellButtonClicked())
                .AddTo(commonSubscription);

            buyLicenseSoftButton
                .OnClickAsObservable()
                .Subscribe(OnBuyLicenseSoftClicked)
                .AddTo(commonSubscription);

            buyLicenseHardButton
                .OnClickAsObservable()
                .Subscribe(OnBuyLicenseHardClicked)
                .AddTo(commonSubscription);

            dropButton
                .OnClickAsObservable()
                .Subscribe(OnDropButtonClicked)
                .AddTo(commonSubscription);

            purchaseButton
                .OnClickAsObservable()
                .Subscribe(OnPurchaseClicked)
                .AddTo(commonSubscription);

            overPartialSaleButton
                .OnClickAsObservable()
                .Subscribe(_ => OnOverPartialSaleButtonClick())
                .AddTo(commonSubscription);
        }

        /// <summary>
        /// OnEnable runs before Start, so a Resource assigned in between gets its timer
        /// subscription here.
        /// </summary>
        private void Start()
        {
            TrySubscribeToTimer();
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref commonSubscription);
            RxUtils.SafeUnsubscribe(ref adapterSubscription);
            RxUtils.SafeUnsubscribe(ref timerSubscription);
        }

        /// <summary>
        /// Sets the overlay straight to blinkAlpha and tweens its alpha to zero over blinkTime
        /// seconds.
        /// </summary>
        public void Blink()
        {
            var color = blinkImage.color;
            color.a = blinkAlpha;
            blinkImage.color = color;

            LeanTween.alphaGraphic(blinkImage, 0, blinkTime);
        }

        /// <summary>
        /// Refreshes count, price, fill, marks and button states from Resource; it reads license,
        /// which UpdateAll sets before calling it. The price of the whole amount decides
        /// pressability: a price of 0.6 leaves the sell buttons unpressable, while 1.0 makes them
        /// pressable.
        /// </summary>
        public void UpdatePriceCountAndButtons()
        {
            countText.Value = Resource.Amount;
            var price = storage.GetSellResourcePrice(license, Resource.Id, Resource.Amount);
            priceText.Value = price;

            UpdateFill(Resource.Amount);

            buyLicenseSoftButton.IsPositive = shopingManager.CanSpendSoftCurrency(license.baseData.softPrice);
            // Shows ExploreString when the soft price is affordable and BuyRemainingString
            // otherwise.
            buyLicenseSoftButton.Message = buyLicenseSoftButton.IsPositive ? ExploreString : BuyRemainingString;
            // Only visible buttons are touched; CheckPartialSell decides which are shown.
            if (sellButton.isActiveAndEnabled)
            {
                sellButton.Pressable = price >= 1;
            }
            // Partial sale also needs the subscription feature; without it, Pressable stays false
            // as CheckPartialSell set it.
            if (partialSaleButton.isActiveAndEnabled && shopingManager.State.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.PARTIAL_SALE))
            {
                partialSaleButton.Pressable = price >= 1;
            }
        }

        /// <summary>
        /// Hands marks at index and beyond back to the adapter pool and drops them from the list;
        /// an index at or past the count does nothing, and 0 clears all. With 5 marks and index 3,
        /// marks 3 and 4 go back and 3 remain.
        /// </summary>
        public void ReturnMarksFromIndex(int index)
        {
            if (index >= marks.Count)
            {
                return;
            }

            for (int i = index; i < marks.Count; i++)
            {
                adapter.ReturnMark(marks[i]);
            }

            marks.RemoveRange(index, marks.Count - index);
        }

        /// <summary>
        /// A full sale is attempted only with a bought license; on completion, OnSellCompleted
        /// plays the effects.
        /// </summary>
        public void OnSellButtonClicked()
        {
            if (storage.Licensor.IsBought(license))
            {
                storage.SellResource(resource.Id, false,
                    () => { OnSellCompleted(false); }
                    , null);
            }
        }

        private void OnPartialSellButtonClicked()
        {
            // Checked here as well because the subscription alert callback also reaches this
            // method.
            if (!shopingManager.State.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.PARTIAL_SALE))
            {
                return;
            }
            storage.SellResource(resource.Id, true, () => { OnSellCompleted(true); }, null);
        }

        private void OnEnable()
        {
            // Resource may already be set when the row is re-enabled, so the timer subscription is
            // renewed first.
            TrySubscribeToTimer();
            var color = blinkImage.color;
            color.a = 0;
            blinkImage.color = color;

            needLateRecalc = true;
        }

        private void OnDisable()
        {
            // Timer ticks stop while the row is disabled; OnEnable subscribes again.
            RxUtils.SafeUnsubscribe(ref timerSubscription);
        }

        private void LateUpdate()
        {
            if (!needLateRecalc)
            {
                return;
            }

            needLateRecalc = false;

            if (Resource != null)
            {
                UpdatePriceCountAndButtons();
            }
        }

        private void OnOverPartialSaleButtonClick()
        {
            // The cover button that leads here is shown only while the partial-sale feature is
            // unavailable; the alert receives the partial sale as its first callback.
            screenSystem.ShowSubscriptionAlert(SubscriptionFeature.PARTIAL_SALE,()=> { OnPartialSellButtonClicked(); }, null);

        }

        private void ResetFill()
        {
            // Passing normalized=true uses 0 directly as the fill, and animated=false snaps the
            // slider, so a reused row does not animate from the previous resource's level.
            UpdateFill((ResourceAmount)0, false, true);
        }

        /// <summary>
        /// Fill is inAmount divided by the supposed amount, unless normalized is set, in which case
        /// inAmount is already the ratio. A non-positive supposed amount becomes one, so the
        /// division is never by zero. For example, amount 30 with a supposed 120 gives a fill of
        /// 0.25. Marks are then laid out against the same supposed amount.
        /// </summary>
        private void UpdateFill(ResourceAmount inAmount, bool animated = true, bool normalized = false)
        {
            var supAmount = CalculateSupposedAmount();
            if (supAmount <= ResourceAmount.zero)
            {
                supAmount = ResourceAmount.one;
            }
            var fillAmount = normalized ? inAmount : inAmount / supAmount;
            amountSlider.currentFill = (float)fillAmount;
            amountSlider.UpdateValues(!animated);

            UpdateMarks(supAmount);
        }

        /// <summary>
        /// Estimates how much of this resource the hold would contain once full at current rates.
        /// For example, capacity 1000, 600 stored, level rate 2/s and speed 1 give 200 s to fill; a
        /// provider rate of 0.5/s with 40 already stored gives 0.5 × 1 × 200 + 40 = 140. Without a
        /// provider, the current amount is returned.
        /// </summary>
        private ResourceAmount CalculateSupposedAmount()
        {
            var metaLevel = gamingState.Journey.LevelProcessor.MetaLevel;
            var provider = metaLevel.GetProviderByResourceId(Resource.Id);

            if (provider == null)
            {
                return resource.Amount;
            }

            var extractSpeed = (ResourceAmount)gamingState.BathyscapheModule.Bathyscaphe.ExtractionSpeedParam.Value;
            var totalResourcePerLevel = metaLevel.TotalResourcePerSecond * extractSpeed;
            var consumeTime = (storage.Capacity - storage.TotalAmount) / totalResourcePerLevel;
            var supAmount = provider.ProductionSpeed * extractSpeed * consumeTime + storage.GetResourceAmount(resource.Id);

            return supAmount;
        }

        /// <summary>
        /// With nothing selected, marks go to every bathyscaphe and every detail; a selected
        /// bathyscaphe or a selected detail limits them to that item, and with both selected no
        /// mark is placed. markIndex counts the placed marks, and every mark after it is returned
        /// at the end.
        /// </summary>
        private void UpdateMarks(ResourceAmount supposedAmount)
        {
            if (adapter == null)
            {
                return;
            }

            // Reset before the pass because CheckForOverhead increments it once per need that is
            // too large.
            overheadMarksCount = 0;
            var markIndex = 0;

            if (adapter.SelectedDetail == null)
            {
                if (adapter.SelectedBathyscaphe != null)
                {
                    markIndex = SetMarkToBathyscaphe(adapter.SelectedBathyscaphe, markIndex, supposedAmount);
                }
                else
                {
                    foreach (var bathyscaphe in adapter.Bathyscaphes)
                    {
                        markIndex = SetMarkToBathyscaphe(bathyscaphe, markIndex, supposedAmount);
                    }
                }
            }

            if (adapter.SelectedBathyscaphe == null)
            {
                if (adapter.SelectedDetail != null)
                {
                    markIndex = SetMarkToDetail(adapter.SelectedDetail, markIndex, supposedAmount);
                }
                else
                {
                    foreach (var detail in adapter.Details)
                    {
                        markIndex = SetMarkToDetail(detail, markIndex, supposedAmount);
                    }
                }
            }

            // The foreground cover appears when a selection exists yet placed no mark on this row,
            // either because the item does not use this resource or because its need exceeded the
            // supposed amount.
            var isNecessaryToShowTheForeground = (markIndex == 0) && (adapter.SelectedDetail != null || adapter.SelectedBathyscaphe != null);
            foreground.SetActive(isNecessaryToShowTheForeground);

            if (overheadMarksCount > 0)
            {
                overheadMark.gameObject.SetActive(true);
                overheadText.text = string.Format("+{0}", overheadMarksCount);
            }
            else
            {
                overheadMark.gameObject.SetActive(false);
            }

            ReturnMarksFromIndex(markIndex);
        }

        /// <summary>
        /// Returns the next free mark index. It is unchanged when the craft pack lacks this
        /// resource or its need exceeds the supposed amount, which counts as overhead; otherwise a
        /// mark in the adapter's bathyscaphe color is placed and the index grows by one.
        /// </summary>
        private int SetMarkToBathyscaphe(Bathyscaphe bathyscaphe, int index, ResourceAmount supposedAmount)
        {
            ResourceAmount value;
            if (!bathyscaphe.BaseData.craftPack.TryGetValue(resource.Id, out value))
            {
                return index;
            }

            var percentage = CalculateMarkPercentage(value, supposedAmount);
            if (CheckForOverhead(percentage))
            {
                return index;
            }

            var mark = GetMarkWithIndex(index);
            mark.markImage.color = adapter.BathyscapheColor;
            SetupMarkPosition(mark, percentage);
            return ++index;
        }

        /// <summary>
        /// Same as SetMarkToBathyscaphe, but the mark color comes from the detail's type.
        /// </summary>
        private int SetMarkToDetail(Detail detail, int index, ResourceAmount supposedAmount)
        {
            ResourceAmount value;
            if (!detail.baseData.craftPack.TryGetValue(resource.Id, out value))
            {
                return index;
            }

            var percentage = CalculateMarkPercentage(value, supposedAmount);
            if (CheckForOverhead(percentage))
            {
                return index;
            }

            var mark = GetMarkWithIndex(index);
            mark.markImage.color = ColorUtils.FromHex(DetailsUtils.GetColorByDetailType(detail.Type));
            SetupMarkPosition(mark, percentage);
            return ++index;
        }

        /// <summary>
        /// Position along the bar is needed divided by supposed, clamped at zero from below only,
        /// so CheckForOverhead can see values above 1. A need of 30 against a supposed 120 gives
        /// 0.25.
        /// </summary>
        private float CalculateMarkPercentage(ResourceAmount needed, ResourceAmount supposed)
        {
            var result = (float)(needed / supposed);
            result = Mathf.Max(result, 0);
            return result;
        }

        private bool CheckForOverhead(float percentage)
        {
            if (percentage > 1)
            {
                overheadMarksCount++;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reuses the mark at index or takes a new one from the adapter pool; indexes arrive in
        /// order from 0, so a missing one is the next to append.
        /// </summary>
        private MarkItem GetMarkWithIndex(int index)
        {
            MarkItem mark;
            if (marks.Count <= index)
            {
                mark = adapter.TakeMark();
                marks.Add(mark);
            }
            else
            {
                mark = marks[index];
            }
            return mark;
        }

        /// <summary>
        /// Reparents the mark to the bar and sets its x to that fraction of the bar's width; 0.25
        /// on a bar 400 wide places it at 100.
        /// </summary>
        private void SetupMarkPosition(MarkItem mark, float percentage)
        {
            mark.RectTransform.SetParent(markParent);
            mark.RectTransform.anchoredPosition = new Vector2(markParent.rect.width * percentage, 0);
        }

        /// <summary>
        /// Subscribes only when Resource is set and the row is active and enabled; a call while
        /// already subscribed does nothing.
        /// </summary>
        private void TrySubscribeToTimer()
        {
            if (Resource == null)
            {
                return;
            }

            if (!isActiveAndEnabled || timerSubscription != null)
            {
                return;
            }

            timerSubscription =
                timer.OnSecondPassed.Subscribe(Tick);
        }

        /// <summary>
        /// Null hides the row, clears license and returns all marks. Otherwise the fill is reset
        /// first, and activating the row may run OnEnable, which subscribes to the timer now that
        /// Resource is set.
        /// </summary>
        private void UpdateAll()
        {
            if (Resource == null)
            {
                license = null;
                gameObject.SetActive(false);
                ReturnMarksFromIndex(0);
                return;
            }

            ResetFill();

            gameObject.SetActive(true);

            // license must be resolved before UpdateLicenseInfo and UpdatePriceCountAndButtons,
            // because both read it.
            license = storage.Licensor.GetLicenseById(Resource.LicenseId);

            buyLicenseSoftButton.Amount = license.baseData.softPrice;
            buyLicenseHardButton.Amount = license.baseData.hardPrice;


            UpdateLicenseInfo();
            UpdatePriceCountAndButtons();
        }

        /// <summary>
        /// Styles the row for a bought license (default colors, localized name, a random UI icon,
        /// the purchase button) or an unbought one (new colors, no icon, the drop button and the
        /// new-resource badge). Both paths rerun CheckPartialSell, so buying a license also brings
        /// up the sell buttons.
        /// </summary>
        private void UpdateLicenseInfo()
        {
            if (storage.Licensor.IsBought(license))
            {
                CheckPartialSell();
                newResourceContainer.SetActive(false);
                dropButton.gameObject.SetActive(false);
                backgroundBorder.color = defaultBorderColor;
                background.color = defaultBackgroundColor;
                fillImage.color = defaultFillColor;
                nameText.color = defaultNameColor;
                nameLocalize.SetTerm(Resource.CaptionKey);
                purchaseButton.gameObject.SetActive(true);

                ResourceIconContainer.ResourceIcons icons;
                if (iconContainer.TryGetResourceIcons(Resource.Id, out icons))
                {
                    iconImage.sprite = icons.GetRandomInUiSprite();
                }
                else
                {
                    iconImage.sprite = null;
                }
            }
            else
            {
                CheckPartialSell();
                newResourceContainer.SetActive(true);
                dropButton.gameObject.SetActive(true);
                backgroundBorder.color = newBorderColor;
                background.color = newBackgroundColor;
                fillImage.color = newFillColor;
                nameText.color = newNameColor;
                iconImage.sprite = null;
                purchaseButton.gameObject.SetActive(false);
            }

            // Without a sprite, the icon takes the locked tint.
            iconImage.color = iconImage.sprite != null ? Color.white : iconColorLocked;
        }

        private void Tick(Null _)
        {
            UpdatePriceCountAndButtons();
        }

        private void UpdateAllItemsAmount()
        {
            if (adapter != null)
            {
                adapter.UpdateAllItemsAmount();
            }
        }

        /// <summary>
        /// After a sale, the row plays the sound, puts the slider into empty mode, refreshes all
        /// rows through the adapter, and drops soft currency from the button used. A full sale
        /// starts from the full-sell button under the same condition CheckPartialSell uses to show
        /// it; otherwise it starts from the single sell button.
        /// </summary>
        private void OnSellCompleted(bool part)
        {
            soundManager.Play(TypesOfSound.SellResource);
            amountSlider.SetEmptySliderMode(sellEmptySliderStep, sellEmptySliderPeriod);

            UpdateAllItemsAmount();

            Vector3 softSaleStart = part ? softCurrencyPartDropStart.position : softCurrencyDropStart.position;

            if(!part)
                if (CanShowPartSale() || shopingManager.State.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.PARTIAL_SALE))
                    softSaleStart = softCurrencyFullDropStart.position;

            dropSystem.DropItem(
                new SoftCurrencyDropItemData(softSaleStart, null), null);
        }

        private void OnDropButtonClicked(Unit unit)
        {
            soundManager.Play(TypesOfSound.Tap);
            // Takes a single unit of this resource out of storage, then drains the slider and
            // refreshes all rows as a sale does, but without currency.
            storage.TakeoutResource(resource.Id, 1f);
            amountSlider.SetEmptySliderMode(sellEmptySliderStep, sellEmptySliderPeriod);
            UpdateAllItemsAmount();
        }

        private void OnBuyLicenseSoftClicked(Unit unit)
        {
            // On success only the row's styling is updated; prices refresh on the next timer tick.
            storage.Licensor.BuyLicenseBySoftCurrency(license.Id,
                () => { UpdateLicenseInfo(); }
                , null);
        }

        private void OnBuyLicenseHardClicked(Unit unit)
        {
            storage.Licensor.BuyLicenseByHardCurrency(license.Id,
                () => { UpdateLicenseInfo(); }
                , null);
        }

        private void OnSelectionChanged(Null _)
        {
            if (Resource != null)
            {
                UpdatePriceCountAndButtons();
            }
        }

        private void OnPurchaseClicked(Unit unit)
        {
            screenSystem.ShowPurchaseOfResources(resource.Id);
        }

        /// <summary>
        /// Shows the full and partial pair when the part-sale threshold is met or the subscription
        /// feature is owned, and otherwise the single sell button; with no bought license, none of
        /// the three is shown. Without the feature, the partial button is unpressable and the cover
        /// button over it is shown, sending clicks to the subscription alert.
        /// </summary>
        private void CheckPartialSell()
        {
            var showPartSale = CanShowPartSale() || shopingManager.State.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.PARTIAL_SALE);
            var isBoughtLicense = storage.Licensor.IsBought(license);

            fullSellButton.gameObject.SetActive(showPartSale && isBoughtLicense);
            partialSaleButton.gameObject.SetActive(showPartSale && isBoughtLicense);
            sellButton.gameObject.SetActive(!showPartSale && isBoughtLicense);
            partialSaleButton.Pressable = shopingManager.State.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.PARTIAL_SALE);
            overPartialSaleButton.gameObject.SetActive(!shopingManager.State.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.PARTIAL_SALE));
        }

        /// <summary>
        /// The threshold depends on the bathyscaphe id: below the configured id it returns false,
        /// above it true, and at exactly that id true only when an installed detail reaches the
        /// configured level. With id 3 and level 5, a level-5 detail on bathyscaphe 3 gives true,
        /// while details all at level 4 give false.
        /// </summary>
        private bool CanShowPartSale()
        {
            SubscriptionModule.Base data = shopingManager.State.SubscriptionModule.Data;
            if (gamingState.BathyscapheModule.Bathyscaphe.Id < data.showSellResourcesPartBathyscaphe)
            {
                return false;
            }
            else if (gamingState.BathyscapheModule.Bathyscaphe.Id > data.showSellResourcesPartBathyscaphe)
            {
                return true;
            }
            foreach (Detail detail in gamingState.BathyscapheModule.Bathyscaphe.InstalledDetails)
            {
                if (detail.Level >= data.showSellResourcesPartDetailLevel)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
