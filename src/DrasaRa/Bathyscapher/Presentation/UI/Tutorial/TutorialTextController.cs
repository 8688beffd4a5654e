/*
 * Captain speech panel that shows a list of strings one at a time, hides itself after the last,
 * then runs a callback. A non-null strings list marks an active sequence: ShowText during one
 * appends its strings and replaces the callback, otherwise it starts a new sequence. The first
 * string slides the whole panel in after a delay. Later strings slide the text out and back in
 * while the panel resizes.
 */
using System.Collections;
using System.Collections.Generic;
using TorroLor;
using TorroLor.Utils.View.SafeArea;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Tutorial
{
    public class TutorialTextController : MonoBehaviour
    {
        [SerializeField]
        private Text           text;
        [SerializeField]
        private Button         nextButton;
        [SerializeField] 
        private CanvasGroup    captain;
        [SerializeField] 
        private RectTransform  rootRectTransform;
        [SerializeField] 
        private float          startDelay = 1f;
        [SerializeField] 
        private float          textTopOffset;
       
        /// <summary>
        /// True once the panel has finished sliding in; it picks the entrance or the swap animation
        /// and is reset when hiding starts.
        /// </summary>
        private bool                      showed;
        private SafeAreaData              safeAreaData;
        private List<string>              strings;
        private TorroLor.Block          callback;
        private int                       numberString;
        private Coroutine                 showCoroutine;
        private Coroutine                 hideCoroutine;
        private TorroLor.Block          hideCallback;
        private float                     textBottomOffset;

        private void Awake()
        {
            // Uses the safe area registered as "game"; its yMin divided by the scale factor is
            // added to heights and positions below.
            SafeAreaDataContainer.TryGetData("game", out safeAreaData);

            nextButton.OnClickAsObservable().Subscribe(_ => OnNextButtonClick()).AddTo(this);
            nextButton.gameObject.SetActive(false);

            // The text's initial y becomes the bottom padding reused in every layout below.
            textBottomOffset = text.rectTransform.anchoredPosition.y;
            rootRectTransform.anchoredPosition = new Vector2(rootRectTransform.anchoredPosition.x, -rootRectTransform.sizeDelta.y);
            captain.alpha = 0;
        }

        private void OnDestroy()
        {
            LeanTween.cancel(gameObject);
        }

        public void ShowText(List<string> strings, TorroLor.Block callback)
        {
            this.callback = callback;

            if (this.strings != null)
            {
                this.strings.AddRange(strings);
                return;
            }

            this.strings = strings;

            numberString = 0;

            // A new sequence interrupts a running hide and runs that hide's pending callback at
            // once, so the callback is not lost.
            if (hideCoroutine != null)
            {
                StopCoroutine(hideCoroutine);
                hideCoroutine = null;

                var pendingHideCallback = hideCallback;
                hideCallback = null;
                if (pendingHideCallback != null)
                {
                    pendingHideCallback.SafeInvoke();
                }
            }

            ShowString(strings[numberString]);
        }

        private void Hide(TorroLor.Block successCallback = null)
        {
            strings = null;

            // Kept so ShowText can run it if it interrupts this hide; once HideCoroutine ends,
            // hideCoroutine is null and it is not invoked a second time.
            hideCallback = successCallback;
            hideCoroutine = StartCoroutine(HideCoroutine(successCallback));
        }

        private void ShowString(string text)
        {
            if (showCoroutine != null)
            {
                StopCoroutine(showCoroutine);
            }

            showCoroutine = StartCoroutine(ShowTextCoroutine(text));
        }

        private IEnumerator ShowTextCoroutine(string text)
        {
            nextButton.gameObject.SetActive(false);

            if (!showed)
            {
                yield return new WaitForSeconds(startDelay);

                this.text.text = text;

                // Waits a frame before reading the text rect height, giving layout a frame to
                // update for the new text.
                yield return null;

                // Panel height is text height plus both offsets plus the scaled safe inset; e.g.
                // text 120, bottom 20, top 30 and yMin 60 at scale 2 give 120 + 20 + 30 + 30 =
                // 200.
                rootRectTransform.sizeDelta = new Vector2(rootRectTransform.sizeDelta.x, this.text.rectTransform.sizeDelta.y + textBottomOffset + textTopOffset + safeAreaData.Area.yMin / safeAreaData.ScaleFactor);

                yield return null;

                rootRectTransform.anchoredPosition = new Vector2(rootRectTransform.anchoredPosition.x, -rootRectTransform.sizeDelta.y);

                LeanTween.moveAnchoredY(rootRectTransform, safeAreaData.Area.yMin / safeAreaData.ScaleFactor, 0.3f)
                         .setEaseOutBack();

                yield return new WaitForSeconds(0.3f);

                LeanTween.alphaCanvas(captain, 1f, 0.3f);

                yield return new WaitForSeconds(0.3f);
                showed = true;
                nextButton.gameObject.SetActive(true);
            }
            else
            {
                // Moves the old text down by its own height plus one over 0.2 s before the swap.
                LeanTween.moveAnchoredY(this.text.rectTransform, -this.text.rectTransform.sizeDelta.y - 1, 0.2f);
                yield return new WaitForSeconds(0.2f);

                this.text.text = text;

                // Cleared for one frame while the new text lays out, then shown again once it is
                // placed below.
                this.text.color = Color.clear;

                yield return null;

                this.text.color = Color.white;

                this.text.rectTransform.anchoredPosition = new Vector2(this.text.rectTransform.anchoredPosition.x, -this.text.rectTransform.sizeDelta.y - 1);

                LeanTween.moveAnchoredY(this.text.rectTransform, textBottomOffset + safeAreaData.Area.yMin / safeAreaData.ScaleFactor, 0.2f)
                         .setEaseOutBack();

                var newSize = new Vector2(rootRectTransform.sizeDelta.x, this.text.rectTransform.sizeDelta.y + textBottomOffset + textTopOffset + safeAreaData.Area.yMin / safeAreaData.ScaleFactor);
                // Resizes the panel with the same formula used on entry, in step with the text
                // sliding back up.
                LeanTween.size(rootRectTransform, newSize, 0.2f)
                         .setEaseOutBack();

                yield return new WaitForSeconds(0.2f);
                nextButton.gameObject.SetActive(true);
            }
        }

        public IEnumerator HideCoroutine(TorroLor.Block successCallback)
        {
            nextButton.gameObject.SetActive(false);
            showed = false;
            LeanTween.alphaCanvas(captain, 0f, 0.2f);
            yield return new WaitForSeconds(0.2f);

            LeanTween.moveAnchoredY(rootRectTransform, -rootRectTransform.sizeDelta.y, 0.2f);
            yield return new WaitForSeconds(0.2f);
            hideCoroutine = null;

            if (successCallback != null)
            {
                successCallback.SafeInvoke();
            }
        }

        private void OnNextButtonClick()
        {
            numberString++;

            if (numberString < strings.Count)
            {
                ShowString(strings[numberString]);
            }
            else
            {
                // Past the last string the sequence ends, and the stored callback runs after the
                // hide animation.
                Hide(callback);
            }
        }
    }
}
