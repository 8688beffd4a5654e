/*
 * Fades a loader backdrop Image in to activeAlpha or out to zero, over the serialized show and
 * hide times.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Loader
{
    [RequireComponent(typeof(Image))]
    public class LoaderBackgroundAnimator : MonoBehaviour, ILoaderItem
    {
        private Image image;

        [SerializeField]
        private float showTime = 0.1f;

        [SerializeField]
        private float hideTime = 0.1f;
        
        public float activeAlpha = 1f;

        /// <summary>
        /// Fetched lazily so that Show or Hide work even when called before this component's own
        /// lifecycle methods have run.
        /// </summary>
        private Image Image
        {
            get
            {
                return image ?? (image = GetComponent<Image>());
            }
        }

        public void Show()
        {
            // Cancelling first means a Hide that arrives during a show takes over from the current
            // alpha, instead of two fades competing.
            LeanTween.cancel(gameObject);

            LeanTween.alphaGraphic(Image, activeAlpha, showTime);
        }

        public void Hide()
        {
            LeanTween.cancel(gameObject);

            LeanTween.alphaGraphic(Image, 0f, hideTime);
        }
    }
}
