/*
 * A Unity UI row for one resource. It shows the resource's icon and name, the amount held, its
 * sell price and a fill slider. A second slider previews how much a hard-currency purchase would
 * add, and marks show what each uncrafted bathyscaphe or detail needs compared with the free hold
 * space. SetResource stores the resource and runs UpdateAll, which sets a starting purchase price
 * from the smallest remaining craft requirement. After that, a once-per-second timer, a deferred
 * LateUpdate pass and the plus, minus and buy buttons all refresh the row through
 * UpdatePriceCountAndButtons. Mark views are pooled: they are reused by index and parked inactive
 * in unusedMarks when not needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorroLor;
using TorroLor.Utils;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Hold;
using DrasaRa.Bathyscapher.Views;
using DrasaRa.Bathyscapher.Views.Buttons;
using DrasaRa.Bathyscapher.Views.UI;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.PurchaseOfResources {

    public class PurchasedResource : MonoBehaviour {
        
        #region Fields

        [SerializeField] private Image iconImage;
        [SerializeField] private Text nameText;
        [SerializeField] private I2.Loc.Localize nameLocalize;
        [SerializeField] private SmoothResourceCountText countText;
        [SerializeField] private SmoothCurrencyCountText priceText;
        
        [SerializeField] private Image blinkImage;
        [SerializeField, Range(0, 1)] private float blinkAlpha = .5f;
        [SerializeField] private float blinkTime = .5f;

        [SerializeField] private float sellEmptySliderStep = 0.1f;
        [SerializeField] private float sellEmptySliderPeriod = 0.25f;
        
        [SerializeField] private AmountSlider amountSlider;
        [SerializeField] private AmountSlider amountSliderPurchase;
        [SerializeField] private RectTransform markParent;
        [SerializeField] private GameObject overheadMark;
        [SerializeField] private Text overheadText;
        [SerializeField] private MarkItem markPrefab;
        [SerializeField] private Color bathyscapheColor = ColorUtils.FromHex(0x05315AFF);
        
        [SerializeField] private TextButton plusPurchaseResources;
        [SerializeField] private TextButton minusPurchaseResources;
        [SerializeField] private CurrencyButton buyPurchaseResources;
        /// <summary>
        /// Step size for the plus and minus buttons, in hard currency. It is 1 until Inject
        /// replaces it with the configured resourcePurchaseStep.
        /// </summary>
        private CurrencyAmount PurchaseStep => purchaseBaseStep;
        
        [SerializeField] private Text countPurchase;
        [SerializeField] private Color countInactiveColor;
        [SerializeField] private Color countActiveColor;
        [SerializeField] private GameObject holdIsFull;
        
        /// <summary>
        /// Marks currently in use, in the order UpdateMarks places them. The running index there is
        /// a position in this list, and entries past the last used index go back to the pool.
        /// </summary>
        private List<MarkItem> marks = new List<MarkItem>();

        private bool firstUpdate = true;

        private CompositeDisposable commonSubscription = new CompositeDisposable();

        /// <summary>
        /// Pool of deactivated mark items. TakeMark reuses these before it instantiates a new
        /// prefab.
        /// </summary>
        private LinkedList<MarkItem> unusedMarks = new LinkedList<MarkItem>();
        
        private IGamingState gamingState;
        private IShopingManager shopingManager;
        
        private ResourceStorage storage;
        private ResourceFactory resourceFactory;
        
        /// <summary>
        /// Resource amount that the current purchasePrice would buy. It is evaluated on every
        /// access, so it shrinks as CheckPurhase lowers the price.
        /// </summary>
        private ResourceAmount PurchasedResources => storage.GetPurchaseAmountOfResourcesForHardCurrency(resource.Id, purchasePrice);

        private ResourceIconContainer iconContainer;
        private GlobalDiscreteTimer timer;
        private SoundManager soundManager;
        private GameController gameController;

        private CurrencyAmount purchaseBaseStep = 1;

        private BathyscapheModule module;
        private Resource resource;
        private License license;
        
        /// <summary>
        /// Counts requirements larger than the room available for this resource. It is reset at the
        /// start of each UpdateMarks pass and shown as "+N" instead of as individual marks.
        /// </summary>
        private int overheadMarksCount;
        private bool needLateRecalc;
        /// <summary>
        /// Hard currency the player is about to spend. UpdateAll seeds it, the buttons and
        /// CheckPurhase adjust it, and a completed purchase resets it to 1.
        /// </summary>
        private CurrencyAmount purchasePrice;
        
        #endregion

        private IDisposable timerSubscription;
        private IDisposable adapterSubscription;

        /// <summary>
        /// When only one of these two selections is set, marks and the needed amount consider just
        /// that item. If neither is set, every uncrafted item is considered. SetResource never
        /// clears them, because null arguments leave them unchanged.
        /// </summary>
        private Bathyscaphe selectedBathyscaphe = null;
        private Detail selectedDetail = null;
        
        #region Construction

        /// <summary>
        /// Caches services and the bathyscaphe module's resource storage. It also reads the
        /// purchase step from configuration.
        /// </summary>
        [Inject]
        private void Inject(GlobalDiscreteTimer timer, ResourceIconContainer iconContainer, SoundManager soundManager, ScreenSystem screenSystem, GameController gameController) {
            this.soundManager = soundManager;
            this.timer = timer;
            gamingState = gameController.GamingManager.State;
            module = gameController.GamingManager.State.BathyscapheModule;
            storage = module.ResourceStorage;
            this.iconContainer = iconContainer;
            shopingManager = gameController.ShopingManager;
            resourceFactory = gameController.GamingManager.State.ResourceFactory;
            this.gameController = gameController;
            purchaseBaseStep = gameController.Configuration.data.resourcePurchaseStep;
        }
        
        /// <summary>
        /// Counts are shown with no decimals and prices with two. The button subscriptions are tied
        /// to this component's lifetime through AddTo.
        /// </summary>
        private void Awake() {
            countText.Truncate = true;
            countText.Format = "{0:0.}{1}";
            priceText.Truncate = true;
            priceText.Format = "{0:0.00}{1}";
            plusPurchaseResources.OnClickAsObservable().Subscribe(_ => PlusPurchaseResources())
                .AddTo(this);
            minusPurchaseResources.OnClickAsObservable().Subscribe(_ => MinusPurchaseResources())
                .AddTo(this);
            buyPurchaseResources.OnClickAsObservable().Subscribe(_ => BuyPurchaseResources())
                .AddTo(this);
        }

        private void Start() {
            TrySubscribeToTimer();
        }

        /// <summary>
        /// Disposes the subscriptions that were not already bound with AddTo.
        /// </summary>
        private void OnDestroy() {
            RxUtils.SafeUnsubscribe(ref commonSubscription);
            RxUtils.SafeUnsubscribe(ref adapterSubscription);
            RxUtils.SafeUnsubscribe(ref timerSubscription);

        }

        #endregion
        
        #region Public methods

        /// <summary>
        /// The selection is updated before the equality check. Passing the same resource with a new
        /// detail or bathyscaphe therefore returns early without recomputing purchasePrice, and the
        /// new selection only reaches the marks on the next refresh.
        /// </summary>
        public void SetResource(Resource resource, Detail detail = null, Bathyscaphe bathyscaphe = null) {
            if (bathyscaphe != null) selectedBathyscaphe = bathyscaphe;
            if (detail != null) selectedDetail = detail;
            if (this.resource == resource) {
                return;
            }
            this.resource = resource;
            UpdateAll();
            TrySubscribeToTimer();
        }

        /// <summary>
        /// Вызывает эффект мигания элемента.
        /// </summary>
        public void Blink() {
            // Makes the highlight visible at once at blinkAlpha, then tweens it back to fully
            // transparent over blinkTime seconds.
            var color = blinkImage.color;
            color.a = blinkAlpha;
            blinkImage.color = color;
            LeanTween.alphaGraphic(blinkImage, 0, blinkTime);
        }

        /// <summary>
        /// Refreshes the displayed amount, the sell price for the whole held amount under the
        /// current license, the animated fill and the purchase button states. Tick, LateUpdate and
        /// each button handler call this.
        /// </summary>
        public void UpdatePriceCountAndButtons() {
            countText.Value = resource.Amount;
            var price = storage.GetSellResourcePrice(license, resource.Id, resource.Amount);
            priceText.Value = price;
            UpdateFill(resource.Amount, true);
            CheckPurhase();
        }

        /// <summary>
        /// Pools every mark from index onward and trims the list. For example, with 5 marks and
        /// index 2, marks 2, 3 and 4 are returned and the list keeps 2.
        /// </summary>
        public void ReturnMarksFromIndex(int index) {
            if (index >= marks.Count) return;
            for (int i = index; i < marks.Count; i++) {
                ReturnMark(marks[i]);
            }
            marks.RemoveRange(index, marks.Count - index);
        }

        #endregion

        #region Monobehaviour


        /// <summary>
        /// Hides any leftover blink and defers the refresh to LateUpdate. The timer only resumes if
        /// a resource is already set.
        /// </summary>
        private void OnEnable() {
            TrySubscribeToTimer();
            var color = blinkImage.color;
            color.a = 0;
            blinkImage.color = color;
            needLateRecalc = true;
        }

        private void OnDisable() {
            RxUtils.SafeUnsubscribe(ref timerSubscription);
        }

        /// <summary>
        /// Runs the deferred refresh at most once per enable.
        /// </summary>
        private void LateUpdate() {
            if (!needLateRecalc) return;
            needLateRecalc = false;
            if(resource != null) UpdatePriceCountAndButtons();
        }

        #endregion

        #region Utils

        /// <summary>
        /// With normalized set, zero is used directly as the fill. The slider jumps to empty
        /// without animation.
        /// </summary>
        private void ResetFill() {
            UpdateFill(ResourceAmount.zero, false, true);
        }

        /// <summary>
        /// Fill is the share of the "supposed" capacity for this resource. For example, with 20
        /// held, capacity 100 and 60 stored in total, supposed is 60, so the fill is 20/60 ≈ 0.33.
        /// If the purchase adds 30, the purchase slider reads 0.33 + 30/60 ≈ 0.83.
        /// </summary>
        private void UpdateFill(ResourceAmount inAmount, bool animated = true, bool normalized = false) {
            ResourceAmount supposedAmount = CalculateSupposedAmount();
            // A supposed amount of zero or less becomes one, so the divisions below never divide
            // by zero.
            if (supposedAmount <= ResourceAmount.zero) {
                supposedAmount = ResourceAmount.one;
            }
            ResourceAmount sliderAmount = normalized ? inAmount : inAmount / supposedAmount;
            amountSlider.currentFill = (float) (double) sliderAmount;
            amountSlider.UpdateValues(!animated);
            ResourceAmount sliderPurchaseAmount = storage.GetPurchaseAmountOfResourcesForHardCurrency(resource.Id, purchasePrice);
            amountSliderPurchase.currentFill = (float)(double)(sliderAmount + sliderPurchaseAmount / supposedAmount);
            amountSliderPurchase.UpdateValues(!animated);
            countPurchase.text = sliderPurchaseAmount.value.Value.ToPrettyString(false);
            buyPurchaseResources.Amount = purchasePrice;
            UpdateMarks(supposedAmount);
        }

        /// <summary>
        /// The most this resource could reach: what is held now plus the free space left in
        /// storage.
        /// </summary>
        private ResourceAmount CalculateSupposedAmount() {
            return resource.Amount + storage.Capacity - storage.TotalAmount;
        }

        /// <summary>
        /// Places a mark for each relevant craft requirement, then shows or hides the "+N" label
        /// and pools the marks that were not used this pass. When both a detail and a bathyscaphe
        /// are selected, neither branch runs, so no marks appear.
        /// </summary>
        private void UpdateMarks(ResourceAmount supposedAmount) {
            overheadMarksCount = 0;
            int index = 0;
            if (selectedDetail == null && selectedBathyscaphe != null)
                index = SetMarkToBathyscaphe(selectedBathyscaphe, index, supposedAmount);
            else if(selectedDetail == null)
                foreach (var bathyscaphe in module.NotCraftedBathyscaphes)
                    index = SetMarkToBathyscaphe(bathyscaphe, index, supposedAmount); 
            if (selectedBathyscaphe == null && selectedDetail != null)
                index = SetMarkToDetail(selectedDetail, index, supposedAmount);
            else if(selectedBathyscaphe == null)
                foreach (var detail in module.Bathyscaphe.NotCraftedDetails)
                    index = SetMarkToDetail(detail, index, supposedAmount);

            if (overheadMarksCount <= 0) {
                overheadMark.gameObject.SetActive(false);
            } else {
                overheadMark.gameObject.SetActive(true);
                overheadText.text = $"+{overheadMarksCount}";
            }
            ReturnMarksFromIndex(index);
        }

        /// <summary>
        /// Returns the next free mark index. The index stays the same when this bathyscaphe does
        /// not need the resource or its need exceeds the available room.
        /// </summary>
        private int SetMarkToBathyscaphe(Bathyscaphe bathyscaphe, int index, ResourceAmount supposedAmount) {
            bool craftPackContainRecource =
                bathyscaphe.BaseData.craftPack.TryGetValue(resource.Id, out ResourceAmount needed);
            if (!craftPackContainRecource) {
                return index;
            }
            // For example, a need of 30 with 60 supposed gives 0.5, which places the mark halfway
            // across markParent.
            float value = CalculateMarkPercentage(needed, supposedAmount);
            bool overhead = CheckForOverhead(value);
            if (overhead) return index;
            var markItem = GetMarkWithIndex(index);
            markItem.markImage.color = bathyscapheColor;
            SetupMarkPosition(markItem, value);
            return ++index;
        }

        /// <summary>
        /// Same as the bathyscaphe version, except the mark takes a color based on the detail's
        /// type.
        /// </summary>
        private int SetMarkToDetail(Detail detail, int index, ResourceAmount supposedAmount) {
            bool craftPackContainRecource = detail.baseData.craftPack.TryGetValue(resource.Id, out ResourceAmount needed);
            if (!craftPackContainRecource) {
                return index;
            }
            float value = CalculateMarkPercentage(needed, supposedAmount);
            bool overhead = CheckForOverhead(value);
            if (overhead) return index;
            var markItem = GetMarkWithIndex(index);
            markItem.markImage.color = ColorUtils.FromHex(DetailsUtils.GetColorByDetailType(detail.Type));
            SetupMarkPosition(markItem, value);
            return ++index;
        }

        /// <summary>
        /// Ratio of need to supposed amount. A negative ratio is clamped to 0.
        /// </summary>
        private float CalculateMarkPercentage(ResourceAmount needed, ResourceAmount supposed) {
            var value = (float)(double) (needed / supposed);
            value = Mathf.Max(value, 0f);
            return value;
        }

        /// <summary>
        /// A ratio above 1 cannot fit on the slider, so it is only counted for the "+N" label.
        /// </summary>
        private bool CheckForOverhead(float percentage) {
            if (percentage > 1f) {
                overheadMarksCount++;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reuses the existing mark at this index, or appends a pooled or new one when the list is
        /// too short.
        /// </summary>
        private MarkItem GetMarkWithIndex(int index) {
            MarkItem markItem;
            if (marks.Count <= index) {
                markItem = TakeMark();
                marks.Add(markItem);
            } else {
                markItem = marks[index];
            }
            return markItem;
        }

        /// <summary>
        /// Before layout has run, markParent's width is zero. In that case positioning waits one
        /// frame in a coroutine.
        /// </summary>
        private void SetupMarkPosition(MarkItem mark, float percentage) {
            mark.RectTransform.SetParent(markParent);
            if (markParent.rect.width > 0) {
                mark.RectTransform.anchoredPosition = new Vector2(markParent.rect.width * percentage, 0);
            } else {
                StartCoroutine(SetupMarkPositionCorutine(mark, percentage));
            }
        }

        private IEnumerator SetupMarkPositionCorutine(MarkItem mark, float percentage) {
            yield return null;
            mark.RectTransform.anchoredPosition = new Vector2(markParent.rect.width * percentage, 0);
        }

        /// <summary>
        /// Only one timer subscription may exist at a time. It needs both a resource and an active
        /// component, so it is attempted from Start, OnEnable and SetResource.
        /// </summary>
        private void TrySubscribeToTimer() {
            if (resource == null) return;
            if (!isActiveAndEnabled) return;
            if (timerSubscription != null) return;
            timerSubscription = timer.OnSecondPassed.Subscribe(Tick);
        }

        /// <summary>
        /// A null resource hides the row and pools every mark. Otherwise the fill is reset without
        /// animation first, so the refresh at the end animates up from zero.
        /// </summary>
        private void UpdateAll() {
            if (resource == null) {
                license = null;
                gameObject.SetActive(false);
                ReturnMarksFromIndex(0);
                return;
            }
            ResetFill();
            gameObject.SetActive(true);
            license = storage.Licensor.GetLicenseById(resource.LicenseId);
            // For example, with a smallest requirement of 50 and 20 held, the price is set to buy
            // 30. If nothing needs the resource, GetNeededAmount gives zero, the difference is not
            // positive, and one step is used instead.
            ResourceAmount neededAmount = GetNeededAmount() - resource.Amount;
            purchasePrice = neededAmount > 0 ? storage.GetPricePurchaseResurces(resource.Id, neededAmount) : PurchaseStep;
            UpdateLicenseInfo();
            UpdatePriceCountAndButtons();
        }

        /// <summary>
        /// Name and icon are only set for a bought license. Otherwise the icon is cleared and the
        /// name term is left as it was.
        /// </summary>
        private void UpdateLicenseInfo() {
            if (storage.Licensor.IsBought(license)) {
                nameLocalize.SetTerm(resource.CaptionKey);
                ResourceIconContainer.ResourceIcons resourceIcons;
                if (iconContainer.TryGetResourceIcons(resource.Id, out resourceIcons)) {
                    iconImage.sprite = resourceIcons.GetRandomInUiSprite();
                } else {
                    iconImage.sprite = null;
                }
            } else {
                iconImage.sprite = null;
            }
        }

        /// <summary>
        /// Timer callback, once per second while enabled.
        /// </summary>
        private void Tick(Null @null) {
            UpdatePriceCountAndButtons();
        }

        /// <summary>
        /// Reactivates a pooled mark, or instantiates the prefab when the pool is empty.
        /// </summary>
        private MarkItem TakeMark() {
            MarkItem item;
            if (unusedMarks.Count > 0) {
                item = unusedMarks.First.Value;
                unusedMarks.RemoveFirst();
                item.gameObject.SetActive(true);
            } else {
                item = Instantiate(markPrefab);
            }
            return item;
        }

        /// <summary>
        /// Keeps the mark's parent and only deactivates it, so TakeMark can reuse it as is.
        /// </summary>
        private void ReturnMark(MarkItem item) {
            if (item == null) return;
            unusedMarks.AddLast(item);
            item.gameObject.SetActive(false);
        }

        /// <summary>
        /// Disables plus when one more step would overflow capacity or the hold is full. In that
        /// case it also lowers the price by 1 at a time, down to a floor of 1, until the current
        /// purchase fits. For example, with capacity 100, 90 stored and a price that buys 15, the
        /// price drops until it buys 10 or less.
        /// </summary>
        private void CheckPurhase() {
            ResourceAmount resourceAmount = storage.GetPurchaseAmountOfResourcesForHardCurrency(resource.Id, PurchaseStep);
            if (storage.TotalAmount + PurchasedResources + resourceAmount > storage.Capacity || storage.IsFull) {
                while (storage.TotalAmount + PurchasedResources > storage.Capacity) {
                    purchasePrice -= 1;
                    if (purchasePrice <= 1f) {
                        purchasePrice = 1f;
                        break;
                    }
                }
                plusPurchaseResources.interactable = false;
            }
            else if (!plusPurchaseResources.interactable)
                plusPurchaseResources.interactable = true;
            holdIsFull.SetActive(storage.IsFull);
            buyPurchaseResources.gameObject.SetActive(!storage.IsFull);
            // Minus is only usable while there is room and the price is above 1.
            minusPurchaseResources.interactable = !storage.IsFull && purchasePrice > 1;
            countPurchase.color = storage.IsFull ? countInactiveColor : countActiveColor;
        }

        /// <summary>
        /// CheckPurhase runs after the increment and may pull the price back down if the larger
        /// purchase would overflow.
        /// </summary>
        void PlusPurchaseResources() {
            purchasePrice += PurchaseStep;
            CheckPurhase();
            UpdatePriceCountAndButtons();
        }
        
        /// <summary>
        /// The floor of 1 is applied before CheckPurhase re-evaluates the buttons.
        /// </summary>
        void MinusPurchaseResources() {
            purchasePrice -= PurchaseStep;
            if (purchasePrice < 1) {
                purchasePrice = 1;
            }
            CheckPurhase();
            UpdatePriceCountAndButtons();
        }

        /// <summary>
        /// The price is trimmed to fit before purchasing. On completion the callback reports
        /// analytics, using 0 for a missing selection, then resets the price to 1 and refreshes the
        /// row.
        /// </summary>
        void BuyPurchaseResources() {
            CheckPurhase();
            storage.PurchaseResources(resource.Id, purchasePrice, () => {
                AnalyticsManager.Instance.PurchaseOfResources(resource.Id, purchasePrice, selectedDetail?.Id ?? 0, selectedBathyscaphe?.Id ?? 0); //Аналитика- Покупка ресурсов в никах
                purchasePrice = 1;
                UpdatePriceCountAndButtons();
            });
        }

        /// <summary>
        /// Returns the smallest craft requirement for this resource among the considered items.
        /// ResourceAmount.max serves as the "none found" sentinel and becomes zero on return. As
        /// with the marks, selecting both a detail and a bathyscaphe skips both branches and yields
        /// zero.
        /// </summary>
        ResourceAmount GetNeededAmount() {
            ResourceAmount neededAmount = ResourceAmount.max;
            if (selectedDetail == null && selectedBathyscaphe != null)
                neededAmount = selectedBathyscaphe.BaseData.craftPack.TryGetValue(resource.Id, out ResourceAmount bathyscapheNeeded) ? bathyscapheNeeded : neededAmount;
            else if(selectedDetail == null)
                foreach (var bathyscaphe in module.NotCraftedBathyscaphes)
                    if(bathyscaphe.BaseData.craftPack.ContainsKey(resource.Id))
                        if(neededAmount > bathyscaphe.BaseData.craftPack[resource.Id])
                            neededAmount = bathyscaphe.BaseData.craftPack[resource.Id];
            if (selectedBathyscaphe == null && selectedDetail != null)
                neededAmount = selectedDetail.baseData.craftPack.TryGetValue(resource.Id, out ResourceAmount detailNeeded) ? detailNeeded : neededAmount;
            else if(selectedBathyscaphe == null)
                foreach (var detail in module.Bathyscaphe.NotCraftedDetails)
                    if(detail.baseData.craftPack.ContainsKey(resource.Id))
                        if(neededAmount > detail.baseData.craftPack[resource.Id])
                            neededAmount = detail.baseData.craftPack[resource.Id];
            
            return neededAmount == ResourceAmount.max? ResourceAmount.zero : neededAmount;
        }

        #endregion

    }
    
}
