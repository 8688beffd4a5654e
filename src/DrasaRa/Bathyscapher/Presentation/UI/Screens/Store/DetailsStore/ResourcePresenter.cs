/*
 * Shows one resource requirement in the details store: its name, icon, required amount, how much
 * of it storage already holds as a whole percentage, and the lock, lack, complete and purchase
 * markers. SetResourceData or SetNoResource picks what the slot shows, and OnEnable subscribes to
 * new-resource events and to the one-second timer so the fill keeps up with storage while the
 * object is active. The Full and Purchase setters change how the fill is drawn: Full animates the
 * percentage and then freezes it, and Purchase swaps the lack styling for the purchase highlight.
 * UpdateLock has to run before UpdateFill, because UpdateFill reads the lock marker's active
 * state.
 */
using System;
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.ViewModel;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
    public class ResourcePresenter : MonoBehaviour
    {
        [SerializeField] private Text nameText;
        [SerializeField] private I2.Loc.Localize nameLoc;
        [SerializeField] private Text countText;
        [SerializeField] private Text fillText;
        [SerializeField] private Image iconImage;
        [SerializeField] private Image background;

        [SerializeField] private Color lackBackgroundColor;
        [SerializeField] private Color currentPurchaseBackgroundColor;

        [SerializeField] private GameObject lockedObject;
        [SerializeField] private GameObject completeObject;
        [SerializeField] private GameObject lackObject;
        [SerializeField] private GameObject currentPurchase;
        [SerializeField] private GameObject active;
        [SerializeField] private GameObject inactive;

        [SerializeField] private Button button;

        private GlobalDiscreteTimer timer;
        private ResourceIconContainer iconContainer;
        private Model.Tutorial.TutorialManager tutorialManager;

        private ResourceStorage storage;
        private Atlas atlas;
        private CompositeDisposable disposable;
        /// <summary>
        /// Emits this presenter itself, so one listener can serve many slots and still know which
        /// one was pressed.
        /// </summary>
        private Subject<ResourcePresenter> onClick = new Subject<ResourcePresenter>();
        /// <summary>
        /// Holds the LeanTween id of the running fill animation, or -1 when no animation is
        /// running; UpdateFill uses it to ignore timer ticks during an animation.
        /// </summary>
        private int tweenId = -1;

        /// <summary>
        /// Holds -1 after SetNoResource, which makes the Full setter do nothing.
        /// </summary>
        private int resourceId;
        private ResourceAmount resourceAmount;
        private Resource storageResource;
        private License license;
        private bool full;
        private bool purchase;

        public IObservable<ResourcePresenter> OnClick => onClick;

        public bool Purchase
        {
            get { return purchase; }
            set
            {
                // Returns early so repeated assignments don't re-apply the highlight or recompute
                // the fill.
                if (purchase == value)
                    return;

                purchase = value;

                // Turning the highlight off goes through UpdateFill, which restores the lack
                // styling and hides the currentPurchase object.
                if (purchase)
                    SetCuttentPuchase();
                else
                    UpdateFill();
            }
        }

        public bool Full
        {
            get { return full; }
            set
            {
                // Stops here for an empty slot, because there are no storage or required amounts
                // to animate between.
                if (resourceId == -1)
                    return;
                
                full = value;

                // Cancels any running animation so two tweens never drive the fill at the same
                // time.
                if (tweenId != -1)
                    LeanTween.cancel(tweenId);

                // Animates over 0.2 s, and each frame passes an explicit value that gets past
                // UpdateFill's tween guard. For example, with 50 required and 20 stored, Full =
                // true runs the value from 20 to 50, so the text goes from 40% to 100%. After that
                // the fill stays frozen, because UpdateFill returns while full is set.
                if (full)
                    tweenId = LeanTween.value(gameObject,
                        curAmount => { UpdateFill(curAmount); },
                        (float) storageResource.Amount, Mathf.Ceil((float) resourceAmount.value), .2f)
                        .setOnComplete(() => { tweenId = -1; }).uniqueId;
                else
                    tweenId = LeanTween.value(gameObject,
                        curAmount => { UpdateFill(curAmount); },
                        (float) resourceAmount.value, Mathf.Ceil((float) storageResource.Amount), .2f)
                        .setOnComplete(() => { tweenId = -1; }).uniqueId;
            }
        }

        public int ResourceId => resourceId;
        public Vector3 IconPosition => iconImage.transform.position;

        [Inject]
        private void Inject(GameController game, GlobalDiscreteTimer timer, ResourceIconContainer iconContainer,
            Model.Tutorial.TutorialManager tutorialManager)
        {
            // Keeps only the bathyscaphe's resource storage, which every later lookup and
            // subscription uses.
            storage = game.GamingManager.State.BathyscapheModule.ResourceStorage;
            this.timer = timer;
            this.iconContainer = iconContainer;
            this.tutorialManager = tutorialManager;
        }

        private void Awake()
        {
            // The AddTo(this) subscription is tied to this component's lifetime, unlike the
            // enable-scoped disposable.
            button.OnClickAsObservable().Subscribe(_ => onClick.OnNext(this)).AddTo(this);
            atlas = UICache.Instance.TakeAtlas("game");
            // Is called again here because UpdateIcon does nothing until the atlas is taken, so
            // data set before Awake still gets its icon.
            UpdateIcon();
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref disposable);
            
            // Stops any tween on this object so its callbacks don't run after destruction.
            LeanTween.cancel(gameObject);
        }

        public void SetResourceData(int resourceId, ResourceAmount amount, bool purchase = false)
        {
            // Writes the field directly rather than through the setter, so SetCuttentPuchase isn't
            // called here; UpdateFill then stops before the lack, button and background updates
            // when this is true.
            this.purchase = purchase;
            this.resourceId = resourceId;
            resourceAmount = amount;
            storageResource = storage.GetResource(resourceId);
            // The resource may not be in storage yet; license then keeps its previous value, and
            // OnNewResource fills both in when the resource arrives.
            if (storageResource != null)
                license = storage.Licensor.GetLicenseById(storageResource.LicenseId);

            UpdateViews();

            active.SetActive(true);
            inactive.SetActive(false);
        }

        public void SetNoResource()
        {
            // The -1 id makes the Full setter and OnNewResource ignore this slot.
            resourceId = -1;
            resourceAmount = ResourceAmount.zero;

            active.SetActive(false);
            inactive.SetActive(true);
        }

        private void OnEnable()
        {
            // Drops any earlier subscriptions so that being enabled twice never leaves duplicate
            // handlers.
            RxUtils.SafeUnsubscribe(ref disposable);

            disposable = new CompositeDisposable
            {
                storage.OnNewResource.Subscribe(OnNewResource),
                timer.OnSecondPassed.Subscribe(_ => UpdateFill())
            };

            // Recomputes the lock first, so UpdateFill sees the current lock state.
            UpdateLock();
            UpdateFill();
        }

        private void OnDisable()
        {
            RxUtils.SafeUnsubscribe(ref disposable);

            // Clears the flag without animating, so the fill shows live values again once the
            // object is re-enabled.
            full = false;
        }

        private void OnNewResource(Resource resource)
        {
            // Reacts only to the resource this slot shows, and only then reloads it and its
            // license.
            if (resource == null || resource.Id != resourceId)
                return;

            storageResource = storage.GetResource(resourceId);
            license = storage.Licensor.GetLicenseById(storageResource.LicenseId);

            UpdateViews();
        }

        private void UpdateViews()
        {
            UpdateText();
            UpdateIcon();
            UpdateLock();
            UpdateFill();
        }

        private void UpdateText()
        {
            // While the resource is missing or not bought, the localizer is disabled so it can't
            // replace the "?" placeholder.
            if (storageResource == null || !storage.Licensor.IsBought(storageResource.Id))
            {
                nameLoc.enabled = false;
                nameLoc.SetTerm(null);
                nameText.text = "?";
            }
            else
            {
                nameLoc.SetTerm(storageResource.CaptionKey);
                nameLoc.enabled = true;
            }

            countText.text = AmountUtils.ToPrettyString(resourceAmount);
        }

        private void UpdateIcon()
        {
            // Skips ids of 0 or below, which includes the -1 empty slot, and the time before Awake
            // has taken the atlas.
            if (resourceId <= 0 || atlas == null)
                return;

            ResourceIconContainer.ResourceIcons resourceIcons = null;
            iconContainer.TryGetResourceIcons(resourceId, out resourceIcons);
            Sprite sprite = resourceIcons.GetRandomInUiSprite();
            iconImage.sprite = sprite;
        }

        private void UpdateLock()
        {
            // The lock shows when there is no license or when its license isn't bought.
            lockedObject.SetActive(license == null || !storage.Licensor.IsBought(license.Id));
        }

        private void UpdateFill(double resourceAmountValue = -1)
        {
            // While a tween runs, only the tween's own calls, which pass an explicit value, may
            // redraw the fill.
            if (tweenId != -1 && resourceAmountValue == -1)
                return;

            // Once a Full animation has finished, timer ticks leave the 100% display alone.
            if (tweenId == -1 && full)
                return;

            int filled = 0;

            // With no stored resource or a zero requirement, the fill stays at 0%, which also
            // avoids dividing by zero.
            if (storageResource != null && resourceAmount != ResourceAmount.zero)
            {
                // With this tutorial flag set, the fill counts the requirement plus stock. For
                // example, 10 required and 3 stored gives 13 / 10, which is 130%.
                if (tutorialManager.ShowNewBathyscapheResourcesCraft)
                    resourceAmountValue = resourceAmount + storageResource.Amount;

                double amount = resourceAmountValue != -1 ? resourceAmountValue : storageResource.Amount;

                // The percentage is truncated, so 49.7 stored against 50 required gives 99.4,
                // shown as 99.
                filled = (int) ((amount / resourceAmount) * 100);

                // For timer-driven updates, an amount still below the requirement is capped at
                // 99%, so the slot never reports complete too early.
                if (amount < resourceAmount && filled >= 100 && resourceAmountValue == -1)
                    filled = 99;
            }

            fillText.text = string.Format("{0}%", filled);

            completeObject.SetActive(filled >= 100);

            // While the slot is the current purchase, the styling set by SetCuttentPuchase stays
            // in place.
            if (Purchase)
                return;

            // The lack marker and the button show only when the fill is under 100% and the slot
            // isn't locked; the background uses the same test.
            lackObject.SetActive(filled < 100 && !lockedObject.activeSelf);
            button.gameObject.SetActive(filled < 100 && !lockedObject.activeSelf);

            background.color = filled < 100 && !lockedObject.activeSelf ? lackBackgroundColor : Color.white;

            if (currentPurchase.activeSelf)
                currentPurchase.SetActive(false);
        }

        private void SetCuttentPuchase()
        {
            // Hides the lack marker because the purchase highlight replaces it; UpdateFill undoes
            // this once Purchase is false.
            currentPurchase.SetActive(true);
            lackObject.SetActive(false);
            background.color = currentPurchaseBackgroundColor;
        }
    }
}
