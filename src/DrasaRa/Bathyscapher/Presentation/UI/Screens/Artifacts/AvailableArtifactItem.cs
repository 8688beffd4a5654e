/*
 * Row for an artifact that can be bought with soft or hard currency. A click sets that button's
 * flag and asks the screen to activate the artifact. On failure the row restores its buttons and
 * clears its flags. Otherwise the screen watches the flags and the click animation to decide when
 * to rebuild. The animationClickFinished flag lets the screen treat an animation that ended before
 * its check as already done. UpdateView sets up both buttons from the costs and re-enables the
 * component, so Update fits the layout padding for one frame.
 */
using System;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.Views.Buttons;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Artifacts
{
    public class AvailableArtifactItem : ArtifactItem
    {
        [SerializeField] private CurrencyButton softButton;
        [SerializeField] private CurrencyButton hardButton;
        [SerializeField] private TextButton timerButton;
        [SerializeField] private HorizontalLayoutGroup layoutGroup;
        [SerializeField] private RectTransform buttonsRoot;

        /// <summary>
        /// Read by the screen's CheckItemsButtons and cleared by DisableClick or by a failed
        /// request.
        /// </summary>
        private bool hardButtonCliked = false;
        private bool softButtonCliked = false;
        /// <summary>
        /// Reset on each click and set when either button's click animation ends.
        /// </summary>
        private bool animationClickFinished = false;

        private CompositeDisposable subscription = new CompositeDisposable();
        private const string buyKey = "BUY";
        private const string buyRemainingKey = "BUY_REMAINING_GOLD";
        /// <summary>
        /// Looked up on first access, then cached in static fields shared by every row.
        /// </summary>
        private static string _buyString;
        private static string _buyRemainingString;
        private static string BuyString
        {
            get { return _buyString ?? (_buyString = LocalizationUtils.Instance.GetString(buyKey).ToUpperInvariant()); }
        }
        private static string BuyRemainingString
        {
            get { return _buyRemainingString ?? (_buyRemainingString = LocalizationUtils.Instance.GetString(buyRemainingKey).ToUpperInvariant()); }
        }

        public CurrencyButton SoftButton => softButton;
        public CurrencyButton HardButton => hardButton;

        public bool HardButtonCliked => hardButtonCliked;
        public bool SoftButtonCliked => softButtonCliked;
        public bool AnimationClickFinished => animationClickFinished;


        private void Awake()
        {
            softButton.OnClickAsObservable().Subscribe(OnSoftButtonClick)
                .AddTo(subscription);

            hardButton.OnClickAsObservable().Subscribe(OnHardButtonClick)
                .AddTo(subscription);

            softButton.ClickAnimation.OnAnimationFinished
                .Subscribe(_ =>
            {
                animationClickFinished = true;

            }).AddTo(this);

            hardButton.ClickAnimation.OnAnimationFinished
                .Subscribe(_ =>
                {
                    animationClickFinished = true;

                }).AddTo(this);
        }

        private void OnDestroy()
        {
            subscription.SafeUnsubscribe();
        }

        public void EnableButtons()
        {
            hardButton.Pressable = true;
            softButton.Pressable = true;
        }

        public void DisableButtons()
        {
            hardButton.Pressable = false;
            softButton.Pressable = false;
        }

        public void DisableClick()
        {
            softButtonCliked = false;
            hardButtonCliked = false;
        }

        #region Update View
        protected override void UpdateView()
        {
            base.UpdateView();
            if (Artifact == null) {
                return;
            }
            // A cost at or below zero hides the button entirely.
            if(Artifact.baseData.softCost <= CurrencyAmount.zero) {
                softButton.gameObject.SetActive(false);
            } else {
                // Affordability drives both the positive style and the label: BuyString when the
                // cost can be spent, BuyRemainingString otherwise.
                softButton.IsPositive = screen.ShopingManager.CanSpendSoftCurrency(Artifact.baseData.softCost);
                if(softButton.IsPositive) {
                    softButton.Message = BuyString;
                } else {
                    softButton.Message = BuyRemainingString;
                }

                softButton.Amount = Artifact.baseData.softCost;
            }

            if(Artifact.baseData.hardCost <= CurrencyAmount.zero) {
                hardButton.gameObject.SetActive(false);
            } else {
                // The hard button only gets its amount; no affordability check or label is set
                // here.
                hardButton.Amount = Artifact.baseData.hardCost;
            }
            // Re-enabling the component lets Update run once to fit the padding to the buttons'
            // new width.
            enabled = true;
        }
        
        protected override void SetTime(string time)
        {
            timerButton.Label = time;
        }
        #endregion

        private void Update()
        {
            // Reserves right padding equal to the buttons' width plus 24, so the text does not run
            // under them; a width of 180 gives padding 204. The component then disables itself
            // until the next UpdateView.
            layoutGroup.padding.right = (int)(buttonsRoot.rect.width + 24);
            LayoutRebuilder.MarkLayoutForRebuild((RectTransform)layoutGroup.transform);
            enabled = false;
        }

        private void OnSoftButtonClick(Unit unit)
        {
            softButtonCliked = true;
            animationClickFinished = false;
            // The success callback is null; success is picked up by the screen through the click
            // flag and animation. On failure the buttons become pressable and the flags are
            // cleared, so the screen stops waiting on this row.
            screen.ActivateBySoftCurrencyRequest(this, null, (c, m) =>
            {
                EnableButtons();
                DisableClick();
            });
        }

        private void OnHardButtonClick(Unit unit)
        {
            // Mirrors the soft path, but with the hard-currency request.
            animationClickFinished = false;
            hardButtonCliked = true;
            screen.ActivateByHardCurrencyRequest(this, null, (c, m) =>
            {
                EnableButtons();
                DisableClick();
            });
        }
    }
}
