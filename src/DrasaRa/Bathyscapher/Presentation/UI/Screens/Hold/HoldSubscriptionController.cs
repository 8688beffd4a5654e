/*
 * Loops a hint animation on a panel that offers the partial-sale subscription feature. Pressing
 * its button opens the subscription alert for that feature, and the panel hides itself after
 * success. Start records the mask's size and starts PartialSaleAnimation, which flashes the sale
 * button three times while fading slider fill parts 6, 5 and 4 out one by one, then restores them
 * and hands over to SaleInTwoClick. That coroutine flashes the hold hint, shrinks the mask's
 * height in tenths down to zero, resets it and starts PartialSaleAnimation again, so the two
 * alternate while the object is active.
 */
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Hold
{
    public class HoldSubscriptionController : MonoBehaviour
    {
        #region Serialize Fields
        [SerializeField]
        private Button button = null;
        [SerializeField]
        private Image saleButton = null;
        [SerializeField]
        private Image sliderFillPart4 = null;
        [SerializeField]
        private Image sliderFillPart5 = null;
        [SerializeField]
        private Image sliderFillPart6 = null;
        [SerializeField]
        private Image clickHold = null;
        [SerializeField]
        private RectTransform maskHold = null;
        #endregion

        #region Fields
        private const float delay = 1.00f;
        /// <summary>
        /// Captured in Start before any tween changes it; SaleInTwoClick scales from this size and
        /// restores it.
        /// </summary>
        private Vector2 maskHoldStartSize = Vector2.zero;
        private ScreenSystem screenSystem = null;
        #endregion

        #region Zenject Inject
        [Inject]
        private void Inject(ScreenSystem system)
        {
            screenSystem = system;
        }
        #endregion

        #region Unity Life Cycle
        /// <summary>
        /// AddTo ties the button subscription to this component's lifetime.
        /// </summary>
        private void Awake()
        {
            button.OnClickAsObservable().Subscribe(_ =>
            {
                screenSystem.ShowSubscriptionAlert(SubscriptionFeature.PARTIAL_SALE, OnSuccess);
            }).AddTo(this);
        }

        private void Start()
        {
            maskHoldStartSize = maskHold.sizeDelta;
            StartCoroutine(PartialSaleAnimation());
        }

        /// <summary>
        /// Cancels pending tweens on every animated object so none of them outlives the component.
        /// </summary>
        private void OnDestroy()
        {
            LeanTween.cancel(gameObject);
            LeanTween.cancel(sliderFillPart4.gameObject);
            LeanTween.cancel(sliderFillPart5.gameObject);
            LeanTween.cancel(sliderFillPart6.gameObject);
            LeanTween.cancel(clickHold.gameObject);
            LeanTween.cancel(maskHold.gameObject);
        }
        #endregion

        #region Animation
        /// <summary>
        /// One pass lasts 1.5 s: three steps, each 0.2 s before the fade and 0.3 s after it. Each
        /// ClickSaleButton runs alongside for 0.4 s. The restore fades take 0.5 s and overlap the
        /// start of SaleInTwoClick.
        /// </summary>
        private IEnumerator PartialSaleAnimation()
        {
            StartCoroutine(ClickSaleButton());
            yield return new WaitForSeconds(0.2f);
            LeanTween.alphaGraphic(sliderFillPart6, 0, 0.2f);
            yield return new WaitForSeconds(0.3f);
            StartCoroutine(ClickSaleButton());
            yield return new WaitForSeconds(0.2f);
            LeanTween.alphaGraphic(sliderFillPart5, 0, 0.2f);
            yield return new WaitForSeconds(0.3f);
            StartCoroutine(ClickSaleButton());
            yield return new WaitForSeconds(0.2f);
            LeanTween.alphaGraphic(sliderFillPart4, 0, 0.2f);
            yield return new WaitForSeconds(0.3f);
            LeanTween.alphaGraphic(sliderFillPart4, 1, 0.5f);
            LeanTween.alphaGraphic(sliderFillPart5, 1, 0.5f);
            LeanTween.alphaGraphic(sliderFillPart6, 1, 0.5f);
            StartCoroutine(SaleInTwoClick());
        }

        /// <summary>
        /// Fades the sale overlay in over 0.2 s and out over 0.2 s. The waits match the tween
        /// lengths, so the two fades never overlap.
        /// </summary>
        private IEnumerator ClickSaleButton()
        {
            LeanTween.alphaGraphic(saleButton, 1, 0.2f);
            yield return new WaitForSeconds(0.2f);
            LeanTween.alphaGraphic(saleButton, 0, 0.2f);
            yield return new WaitForSeconds(0.2f);
        }

        /// <summary>
        /// Lasts about 2.05 s: 0.5 s for the hint, nine 0.15 s steps from 90% down to 10% of the
        /// start height, then 0.2 s after the shrink to zero. The width follows the current
        /// sizeDelta.x. Each coroutine ends right after starting the next one, so only one chain
        /// runs at a time.
        /// </summary>
        private IEnumerator SaleInTwoClick()
        {
            LeanTween.alphaGraphic(clickHold, 1, 0.3f);
            yield return new WaitForSeconds(0.3f);
            LeanTween.alphaGraphic(clickHold, 0, 0.2f);
            yield return new WaitForSeconds(0.2f);
            LeanTween.size(maskHold, new Vector2(maskHold.sizeDelta.x, maskHoldStartSize.y * 0.9f), 0.1f);
            yield return new WaitForSeconds(0.15f);
            LeanTween.size(maskHold, new Vector2(maskHold.sizeDelta.x, maskHoldStartSize.y * 0.8f), 0.1f);
            yield return new WaitForSeconds(0.15f);
            LeanTween.size(maskHold, new Vector2(maskHold.sizeDelta.x, maskHoldStartSize.y * 0.7f), 0.1f);
            yield return new WaitForSeconds(0.15f);
            LeanTween.size(maskHold, new Vector2(maskHold.sizeDelta.x, maskHoldStartSize.y * 0.6f), 0.1f);
            yield return new WaitForSeconds(0.15f);
            LeanTween.size(maskHold, new Vector2(maskHold.sizeDelta.x, maskHoldStartSize.y * 0.5f), 0.1f);
            yield return new WaitForSeconds(0.15f);
            LeanTween.size(maskHold, new Vector2(maskHold.sizeDelta.x, maskHoldStartSize.y * 0.4f), 0.1f);
            yield return new WaitForSeconds(0.15f);
            LeanTween.size(maskHold, new Vector2(maskHold.sizeDelta.x, maskHoldStartSize.y * 0.3f), 0.1f);
            yield return new WaitForSeconds(0.15f);
            LeanTween.size(maskHold, new Vector2(maskHold.sizeDelta.x, maskHoldStartSize.y * 0.2f), 0.1f);
            yield return new WaitForSeconds(0.15f);
            LeanTween.size(maskHold, new Vector2(maskHold.sizeDelta.x, maskHoldStartSize.y * 0.1f), 0.1f);
            yield return new WaitForSeconds(0.15f);
            LeanTween.size(maskHold, new Vector2(maskHold.sizeDelta.x, 0), 0.1f);
            yield return new WaitForSeconds(0.2f);
            maskHold.sizeDelta = maskHoldStartSize;
            StartCoroutine(PartialSaleAnimation());
        }
        #endregion

        #region Methods
        /// <summary>
        /// Deactivating the object stops its running coroutines, which ends the animation loop.
        /// </summary>
        private void OnSuccess()
        {
            gameObject.SetActive(false);
        }
        #endregion
    }
}
