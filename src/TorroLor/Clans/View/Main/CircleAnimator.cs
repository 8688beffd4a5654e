/*
 * Repeatedly scales and fades this object toward finish values over animTime. At the end of each
 * cycle it snaps back to the start scale and alpha and starts again. Only the first cycle waits
 * startDelay. Tweens are cancelled on disable and restarted on a later enable.
 */
namespace TorroLor.Clans.View.Main
{
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Image), typeof(RectTransform))]
    public class CircleAnimator : MonoBehaviour
    {
        [SerializeField]
        private float startAlpha;

        [SerializeField]
        private float startDelay;

        private Image image;
        private RectTransform rectTransform;
        /// <summary>
        /// Unity calls OnEnable before Start on the first enable, so this flag keeps that first
        /// enable from starting a second animation; later enables restart the tweens that OnDisable
        /// cancelled.
        /// </summary>
        private bool started;

        [SerializeField]
        private float startScale = 1.0f;

        [SerializeField]
        private float finishScale = 0.4f;

        [SerializeField]
        private float finishAlpha = 1.0f;

        [SerializeField]
        private float animTime = 2.0f;

        public CircleAnimator()
        {
        }

        private RectTransform RectTransform
        {
            get
            {
                if (this.rectTransform == null)
                {
                    this.rectTransform = this.GetComponent<RectTransform>();
                }

                return this.rectTransform;
            }
        }

        private Image Image
        {
            get
            {
                if (this.image == null)
                {
                    this.image = this.GetComponent<Image>();
                }
                return this.image;
            }
        }

        private void Start()
        {
            this.StartAnimate();
            this.started = true;
        }

        private void OnEnable()
        {
            if (this.started)
            {
                this.StartAnimate();
            }
        }

        private void OnDisable()
        {
            LeanTween.cancel(this.gameObject);
        }

        private void StartAnimate()
        {
            // Z stays at 1, so only width and height scale; with the defaults, scale goes from its
            // current value to 0.4 over 2 s.
            var targetScale = new Vector3(this.finishScale, this.finishScale, 1.0f);
            // Only the scale tween's completion restarts the cycle; the alpha tween runs alongside
            // it with the same delay and duration.
            LeanTween
            .scale(this.gameObject, targetScale, this.animTime)
            .setDelay(this.startDelay)
            .setOnComplete(this.EndAnimate);

            LeanTween.alphaGraphic(this.Image, this.finishAlpha, this.animTime)
                .setDelay(this.startDelay);
        }

        /// <summary>
        /// Zeroing the delay means only the first cycle waits; the first cycle also starts from
        /// whatever scale and alpha the object already had, because start values are applied only
        /// here.
        /// </summary>
        private void EndAnimate()
        {
            this.startDelay = 0.0f;
            Color color = this.Image.color;
            color.a = this.startAlpha;
            this.Image.color = color;
            var tmpScale = this.RectTransform.localScale;
            tmpScale.x = this.startScale;
            tmpScale.y = this.startScale;
            this.RectTransform.localScale = tmpScale;
            this.StartAnimate();
        }
    }
}
