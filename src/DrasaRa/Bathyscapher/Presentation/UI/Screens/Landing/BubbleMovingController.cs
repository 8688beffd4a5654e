/*
 * Animates a bubble in from, and back out to, a start anchor. Move records the bubble's layout
 * position on first use, puts it at the anchor with zero width and height, and tweens it back to
 * that position and to full scale, each after its own delay. Hide tweens it to the anchor and
 * shrinks it, reporting completion through a callback.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Landing
{
    using System;

    using UnityEngine;

    [RequireComponent(typeof(RectTransform))]
    public class BubbleMovingController : MonoBehaviour
    {
        [SerializeField]
        private Transform bubbleStartPositionTransform;

        [SerializeField]
        private float moveTime;

        [SerializeField]
        private float moveDelay;

        [SerializeField]
        private float scaleTime;

        [SerializeField]
        private float scaleDelay;

        [SerializeField]
        private LeanTweenType easeType;

        private Vector3 defaultPosition;

        private RectTransform rectTransform;

        private bool initiated;

        public LandingScreen Screen { get; set; }

        public void Move()
        {
            this.TryInit();
            this.PrepareAnimation();
            this.PerformAnimation();
        }

        public void Hide(System.Action onHided)
        {
            this.AnimateHide(onHided);
        }

        private void OnDisable()
        {
            // Any tween still running stops when the object is disabled, including a pending hide
            // together with its callback.
            LeanTween.cancel(this.gameObject);
        }

        private void TryInit()
        {
            if (this.initiated)
            {
                return;
            }

            this.initiated = true;
            this.rectTransform = (RectTransform)this.transform;
            // Captured only once, so every later Move returns to the position the bubble had on
            // its first Move, not wherever a Hide left it.
            this.defaultPosition = this.rectTransform.localPosition;
        }

        private void PrepareAnimation()
        {
            // Vector3.forward is (0, 0, 1): the zero x and y scale hides the bubble, while z stays
            // 1.
            this.rectTransform.localScale = Vector3.forward;
            this.rectTransform.localPosition = this.bubbleStartPositionTransform.localPosition;
        }

        private void PerformAnimation()
        {
            LeanTween.cancel(this.gameObject);

            this.gameObject.LeanMoveLocal(this.defaultPosition, this.moveTime).setDelay(this.moveDelay).setEase(this.easeType);
            this.gameObject.LeanScale(Vector3.one, this.scaleTime).setDelay(this.scaleDelay).setEase(this.easeType);
        }

        private void AnimateHide(System.Action onCompleted)
        {
            LeanTween.cancel(this.gameObject);

            // Only the move carries onCompleted. Both tweens last 0.3 s, so the callback fires as
            // the shrink also ends.
            this.gameObject
                .LeanMoveLocal(this.bubbleStartPositionTransform.localPosition, 0.3f)
                .setOnComplete(onCompleted);

            this.gameObject
                .LeanScale(Vector3.forward, 0.3f);
        }
    }
}
