/*
 * Turns one hold-screen button into a two-step "sell everything" control. The first press
 * cross-fades part1 out and part2 in as a confirmation, and the second press fades back and sells
 * every appeared resource. The partial-sale subscription feature gates the second step. Without
 * it, the first press locks out clicks and, after the fade, opens a subscription alert. Its
 * success callback re-enters OnClick on the selling branch, and its failure snaps the parts back.
 * showedPart1 tracks which step comes next, and subShowed blocks clicks while the alert is
 * pending.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Hold
{
    using DrasaRa.Bathyscapher.Model.Gaming;
    using DrasaRa.Bathyscapher.Model.Gaming.Shop;
    using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
    using DrasaRa.Bathyscapher.Model.Shoping;

    using UniRx;

    using UnityEngine;
    using UnityEngine.UI;

    using Zenject;

    public class SaleInTwoClicksController : MonoBehaviour
    {
        [SerializeField]
        private Button button;

        [SerializeField]
        private CanvasGroup part1;

        [SerializeField]
        private CanvasGroup part2;

        [SerializeField]
        private HoldScreen holdScreen;

        private ISubscriptionModule subscriptionModule;

        private ScreenSystem screenSystem;

        private ResourceStorage storage;

        /// <summary>
        /// Set on the first press by a user without the feature, and cleared when the alert
        /// resolves; OnClick ignores every press in between.
        /// </summary>
        private bool subShowed;

        [Inject]
        private void Inject(IGamingManager gamingManager, IShopingManager shopingManager, ScreenSystem system)
        {
            this.screenSystem = system;
            this.subscriptionModule = shopingManager.State.SubscriptionModule;
            this.storage = gamingManager.State.BathyscapheModule.ResourceStorage;
        }

        private void Awake()
        {
            this.button.OnClickAsObservable().Subscribe(_ => this.OnClick()).AddTo(this);
            // Part 2 starts invisible, so the button first shows its part 1 face.
            this.part2.alpha = 0.0f;
        }

        private void OnDestroy()
        {
            // Also stops the delayed ShowSubscription call, which is bound to this game object, so
            // it cannot fire after destruction.
            LeanTween.cancel(this.gameObject);
        }

        /// <summary>
        /// True while the next press is the first step; false once the confirmation face is
        /// showing.
        /// </summary>
        private bool showedPart1 = true;

        private void OnClick()
        {
            if (this.subShowed)
            {
                return;
            }

            if (this.showedPart1)
            {
                // Running fades and any pending delayed call are cancelled before new fades start,
                // so rapid presses never leave two tweens driving the same alpha.
                LeanTween.cancel(this.part1.gameObject);
                LeanTween.cancel(this.part2.gameObject);
                LeanTween.cancel(this.gameObject);
                LeanTween.alphaCanvas(this.part1, 0.0f, 0.2f);
                LeanTween.alphaCanvas(this.part2, 1.0f, 0.2f);

                if (this.subscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.PARTIAL_SALE))
                {
                    this.showedPart1 = false;
                }
                else
                {
                    this.subShowed = true;
                    // Waits the same 0.2 s as the cross-fade, so the alert opens once part2 is
                    // fully shown.
                    LeanTween.delayedCall(this.gameObject, 0.2f, this.ShowSubscription);
                }
            }
            else
            {
                LeanTween.cancel(this.part1.gameObject);
                LeanTween.cancel(this.part2.gameObject);
                LeanTween.cancel(this.gameObject);
                LeanTween.alphaCanvas(this.part2, 0.0f, 0.2f);
                LeanTween.alphaCanvas(this.part1, 1.0f, 0.2f);
                this.showedPart1 = true;
                // For each resource, a matching bound hold item sells through its own sell-button
                // handler. Otherwise the resource is sold straight through storage, and only if
                // its license is bought.
                foreach (Resource resource in this.storage.AppearedResources)
                {
                    bool found = false;
                    foreach (var item in this.holdScreen.HoldAdapter.BindedResItems)
                    {
                        if (item.Resource.Id == resource.Id)
                        {
                            item.OnSellButtonClicked();
                            found = true;
                            break;
                        }
                    }
                    if (found)
                    {
                        continue;
                    }

                    var license = this.storage.Licensor.GetLicenseById(resource.LicenseId);
                    if (this.storage.Licensor.IsBought(license))
                    {
                        this.storage.SellResource(resource.Id, false);
                    }
                }
            }
        }

        private void ShowSubscription()
        {
            this.screenSystem.ShowSubscriptionAlert(
                SubscriptionFeature.PARTIAL_SALE,
                () =>
                {
                    // Setting showedPart1 false and clearing subShowed makes the following OnClick
                    // take the selling branch at once, so a successful purchase also completes the
                    // sale.
                    this.showedPart1 = false;
                    this.subShowed = false;
                    this.OnClick();
                },
                (c, m) =>
                {
                    this.FailSub();
                });
        }

        /// <summary>
        /// Restores the part 1 face instantly, with no tween, after cancelling any fades so none
        /// can overwrite these alphas.
        /// </summary>
        private void FailSub()
        {
            this.subShowed = false;
            LeanTween.cancel(this.part1.gameObject);
            LeanTween.cancel(this.part2.gameObject);
            LeanTween.cancel(this.gameObject);
            this.part2.alpha = 0.0f;
            this.part1.alpha = 1.0f;
        }
    }
}
