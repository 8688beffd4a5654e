/*
 * Plays a looping hint in which a hand image slides vertically while fading in, holding and fading
 * out, then waits and repeats. StartAnimation shows the object and schedules the first loop after
 * firstDelay. LoopAnimation starts the move and builds a LeanTween sequence that calls itself
 * again at its end. StopAnimation and OnDestroy cancel every tracked tween and the sequence, and
 * StopAnimation then fades the image out and deactivates the object. The `animated` and `loop`
 * flags stop a second cycle from starting while one is running.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.LuckyWheel
{
    public class LuckyWheelHandAnimation : MonoBehaviour
    {
        [SerializeField]
        private float maxDeviationAnchoredYPos = 100;
        [SerializeField]
        private float anchoredYPos = 100;
        [SerializeField]
        private float time = 2;
        [SerializeField]
        private float delay = 5;
        [SerializeField]
        private float firstDelay = 2;

        private RectTransform rectTransform;
        public RectTransform RectTransform
        {
            get { return rectTransform ?? (rectTransform = GetComponent<RectTransform>()); }
        }

        private Image image;
        public Image Image
        {
            get { return image ?? (image = GetComponent<Image>()); }
        }

        private bool animated;
        /// <summary>
        /// True from the start of a sequence until its final wait ends, so LoopAnimation returns
        /// early while a cycle is running.
        /// </summary>
        private bool loop;
        private LTSeq seq;
        /// <summary>
        /// IDs of the delayed call and move tweens, so CancelAnimations can stop them by ID.
        /// </summary>
        private List<int> idTweens = new List<int>();

        private void OnDestroy()
        {
            CancelAnimations();
        }

        public void StopAnimation()
        {
            if (!animated) return;

            CancelAnimations();

            // The 0.2 s fade-out is started after cancelling, so it is not among the tweens
            // cancelled here.
            LeanTween.alphaGraphic(Image, 0, .2f).setOnComplete(() => gameObject.SetActive(false));

            animated = false;
            loop = false;
        }

        public void StartAnimation()
        {
            if (animated) return;

            // Starts fully transparent so the first sequence step fades it in from zero.
            Image.color = new Color(1, 1, 1, 0);
            gameObject.SetActive(true);
            
            CancelAnimations();

            animated = true;
            idTweens.Add(LeanTween.delayedCall(gameObject, firstDelay, LoopAnimation).uniqueId);
        }

        private void LoopAnimation()
        {
            if (!animated) return;
            
            if (loop) return;

            if (RectTransform == null) return;

            // The move runs from anchoredYPos - max to anchoredYPos + max. With the defaults that
            // is 0 to 200 over `time`.
            RectTransform.anchoredPosition = new Vector2(RectTransform.anchoredPosition.x, anchoredYPos - maxDeviationAnchoredYPos);
            idTweens.Add(LeanTween.moveAnchoredY(RectTransform, anchoredYPos + maxDeviationAnchoredYPos, time).uniqueId);
            
            if (seq != null) seq.reset();
            seq = LeanTween.sequence(true);
            seq.append(() => loop = true);
            seq.append(LeanTween.alphaGraphic(Image, 1, time / 5));
            // With time=2 and delay=5: fade in 0.4 s, hold 1.2 s, fade out 0.4 s, then a 5 s gap,
            // so one cycle lasts 7 s. The move lasts the 2 s that the image is visible.
            seq.append(time / 5 * 3);
            seq.append(LeanTween.alphaGraphic(Image, 0, time / 5));
            seq.append(delay);
            seq.append(() => loop = false);
            // Clears `seq` before recursing, so the next LoopAnimation builds a fresh sequence
            // instead of resetting this one.
            seq.append(() =>
            {
                seq = null;
                LoopAnimation();
            });
        }

        private void CancelAnimations()
        {
            LeanTween.cancel(gameObject);
            
            foreach (var idTween in idTweens)
            {
                LeanTween.cancel(idTween);
            }
            
            idTweens.Clear();

            if (seq != null)
            {
                seq.reset();
                seq = null;
            }
        }
    }
}
