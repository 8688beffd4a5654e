/*
 * Drives the paywall repair bar: it shows the penalty countdown and price, sends a purchase when
 * either button is pressed, and plays a lift animation when the purchase succeeds. Injection
 * supplies the screen system, the once-per-second timer and the current paywall. Awake wires
 * screen events and buttons, Start records the bathyscaphe's resting height, and
 * OnEnable/OnDisable tie the once-per-second refresh to whether the bar is active. StartAnimation
 * runs only as the success callback of PurchasePaywall, and it always returns the view to its rest
 * state before animating.
 */
using System;
using TorroLor;
using TorroLor.GameCore.Graphic;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Views.Buttons;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.Afloat;
using TorroLor.Bundler;
using DrasaRa.Bathyscapher.Presentation.UI.DropItems;
using DrasaRa.Bathyscapher.SceneLoading;
using Spine.Unity;

namespace DrasaRa.Bathyscapher.Presentation.UI
{
    public class RepairBarController : MonoBehaviour
    {
        [SerializeField]
        private Text timerText;
        [SerializeField]
        private CurrencyButton button;
        [SerializeField]
        private Button subButton;
        [SerializeField]
        private ParticleSystem particles;
        [SerializeField]
        private RectTransform bathyscaphe;
        [SerializeField]
        private AfloatBathyscapheRotator afloatBathyscapheRotator;
        /// <summary>
        /// Changing this material's "_Paint" color tints every graphic that shares the material
        /// asset.
        /// </summary>
        [SerializeField]
        private Material bathyscapheMaterial;
        [SerializeField]
        private Color normalColor;
        [SerializeField]
        private Color lightColor;
        /// <summary>
        /// Receives the upper-cased time string, so "- {0}" with a time X gives "- X".
        /// </summary>
        [SerializeField]
        private string messageFormat = "- {0}";
        [SerializeField]
        private BoxCollider2D boxCollider;
        [SerializeField]
        private GameObject repairRoot;

        /// <summary>
        /// Bathyscaphe bounce sequence; null when no bounce is running, so a new purchase can tell
        /// whether an old one must be reset.
        /// </summary>
        private LTSeq sequence;
        private GlobalDiscreteTimer timer;
        private Model.Gaming.Paywall.PaywallManager paywallManager;
        private Model.Shoping.ISubscriptionModule subscriptionModule;
        private Screens.ScreenSystem screenSystem;
        /// <summary>
        /// Resting Y captured in Start, before any animation moves the bathyscaphe; every bounce
        /// step is measured from it.
        /// </summary>
        private float startYPosBathyscaphe;
        /// <summary>
        /// Per-second timer subscription, held only while the component is enabled.
        /// </summary>
        private IDisposable timerSubscription;

        [Inject]
        private void Inject(GlobalDiscreteTimer timer, Model.Gaming.IGamingManager gaming, Model.Shoping.IShopingManager shopingManager, Screens.ScreenSystem screenSystem)
        {
            this.screenSystem = screenSystem;
            this.timer = timer;
            paywallManager = gaming.State.PaywallManager;
            subscriptionModule = shopingManager.State.SubscriptionModule;
        }

        private void Awake()
        {
            // When the store screen comes on top, the repair bar is hidden, but only while the
            // paywall is enabled.
            screenSystem.OnScreenOnTop
                .Where(screen => screen.Type == ViewModel.UI.Screens.ScreenType.Store)
                .Subscribe(_ =>
                {
                    if (paywallManager.CurrentPaywall.IsEnabled)
                    {
                        repairRoot.SetActive(false);
                    }
                })
                .AddTo(this);

            // Once every screen has closed, the bar reappears, again only while the paywall is
            // enabled.
            screenSystem.OnAllScreenClosed
                .Subscribe(_ =>
                {
                    if (paywallManager.CurrentPaywall.IsEnabled)
                    {
                        repairRoot.SetActive(true);
                    }
                })
                .AddTo(this);

            // Both buttons lead to the same purchase; the sub button starts hidden and the
            // currency button visible.
            button.OnClickAsObservable().Subscribe(OnClick).AddTo(this);
            subButton.OnClickAsObservable().Subscribe(OnClick).AddTo(this);
            subButton.gameObject.SetActive(false);
            button.gameObject.SetActive(true);

            // Sizes the 2D collider to the RectTransform's current rect so its clickable area
            // matches the laid-out UI.
            Rect rect = boxCollider.GetComponent<RectTransform>().rect;
            boxCollider.size = new Vector2(rect.width, rect.height);
        }

        private void Start()
        {
            UpdateView();
            startYPosBathyscaphe = bathyscaphe.anchoredPosition.y;

        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref timerSubscription);
        }

        private void OnEnable()
        {
            // The view is refreshed at once as well as every second, so the countdown shown right
            // after enabling is current.
            timerSubscription = timer.OnSecondPassed.Subscribe(UpdateView);
            UpdateView();
        }

        private void OnDisable()
        {
            RxUtils.SafeUnsubscribe(ref timerSubscription);
        }

        private void UpdateView(Null _null = null)
        {
            // PenaltyTimer is passed to an HHMMSS formatter, so its value is a number of seconds.
            timerText.text = Common.TimeUtils.SecondsToHHMMSS(paywallManager.CurrentPaywall.PenaltyTimer);
            button.Amount = paywallManager.CurrentPaywall.BaseData.penaltyPeriodHardCost;
            string time = Localization.LocalizationUtils.Instance.GetTimeString(paywallManager.CurrentPaywall.BaseData.penaltyPeriodTime).ToUpperInvariant();
            button.Message = string.Format(messageFormat, time);
        }

        private void OnClick(Unit unit)
        {
            // StartAnimation is the success callback, so the bar animates only after a completed
            // purchase.
            paywallManager.CurrentPaywall.PurchasePaywall(StartAnimation, OnPurchaseFailed);
        }

        private void StartAnimation()
        {
            // A bounce still running is reset first so its remaining steps cannot fight the new
            // one.
            if (sequence != null) sequence.reset();

            particles.Play(true);
            LeanTween.cancel(gameObject);
            LeanTween.cancel(bathyscaphe);
            LeanTween.cancel(timerText.gameObject);
            // Snapping position, color and text offset back to their rest values lets a repeat
            // purchase start from the same pose even if the earlier bounce was cut short.
            bathyscaphe.anchoredPosition = new Vector2(bathyscaphe.anchoredPosition.x, startYPosBathyscaphe);
            UpdateColor(normalColor);
            timerText.rectTransform.anchoredPosition = new Vector2(0, timerText.rectTransform.anchoredPosition.y);
            sequence = LeanTween.sequence();
            // The rocking rotator is paused during the rise; disabling it also eases its rotation
            // back to zero.
            afloatBathyscapheRotator.enabled = false;

            // Shakes the timer text right 10, left 10, then back to 0 over 0.08 s, refreshing the
            // text partway so the new value appears during the shake.
            LeanTween.moveAnchoredX(timerText.rectTransform, 10, 0.02f).setOnComplete(() =>
            {
                UpdateView();
                LeanTween.moveAnchoredX(timerText.rectTransform, -10, 0.04f).setOnComplete(() => LeanTween.moveAnchoredX(timerText.rectTransform, 0f, 0.02f));
            });

            // The paint flashes from normal to light over 1 s, then fades back over 0.5 s.
            LeanTween.value(gameObject, UpdateColor, normalColor, lightColor, 1.0f).setEaseOutQuad().setOnComplete(() => LeanTween.value(gameObject, UpdateColor, lightColor, normalColor, 0.5f));

            // Bounce: rise 100 units in 1 s, hold 0.5 s, restart rocking, dip to 30 below rest,
            // rise to 5 above, then settle at rest; the steps take 2.7 s in total.
            sequence.append(LeanTween.moveAnchoredY(bathyscaphe, startYPosBathyscaphe + 100, 1f).setEaseInOutQuint());
            sequence.append(0.5f);
            sequence.append(() => afloatBathyscapheRotator.enabled = true);
            sequence.append(LeanTween.moveAnchoredY(bathyscaphe, startYPosBathyscaphe - 30, 0.5f).setEaseInOutQuad());
            sequence.append(LeanTween.moveAnchoredY(bathyscaphe, startYPosBathyscaphe + 5, 0.5f).setEaseInOutQuad());
            sequence.append(LeanTween.moveAnchoredY(bathyscaphe, startYPosBathyscaphe, 0.2f));
            // The last step clears the field, marking that no bounce is running.
            sequence.append(() => sequence = null);

        }

        private void OnPurchaseFailed(long errorCode, string errorMessage)
        {

        }

        private void UpdateColor(Color color)
        {
            bathyscapheMaterial.SetColor("_Paint", color);
        }



    }

}
