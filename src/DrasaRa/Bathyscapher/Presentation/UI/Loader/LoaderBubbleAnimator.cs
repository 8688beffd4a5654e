/*
 * Blinks a bubble Image in a loop: wait fadeInDelay, fade to full alpha over fadeInTime, wait
 * fadeOutDelay, then fade to zero over fadeOutTime. When the fade-out completes, the cycle starts
 * over.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Loader
{
    public class LoaderBubbleAnimator : MonoBehaviour
    {
        [SerializeField]
        private float fadeInDelay;

        [SerializeField]
        private float fadeOutDelay;

        [SerializeField]
        private float fadeInTime = 0.1f;

        [SerializeField]
        private float fadeOutTime = 0.2f;


        private Image image;
        private bool started;

        private void Awake()
        {
            image = GetComponent<Image>();
        }

        private void Start()
        {
            Animate();
            started = true;
        }

        /// <summary>
        /// Skips the first enable, which comes before Start, so only one chain of cycles runs.
        /// </summary>
        private void OnEnable()
        {
            if (started)
            {
                Animate();
            }
        }

        /// <summary>
        /// Leaves the alpha wherever the interrupted fade stopped; the next cycle fades from that
        /// value.
        /// </summary>
        private void OnDisable()
        {
            LeanTween.cancel(gameObject);
        }

        /// <summary>
        /// With the default times and zero delays, one cycle lasts 0.1 + 0.2 = 0.3 s.
        /// </summary>
        private void Animate()
        {
            var sequence = LeanTween.sequence();

            sequence.append(fadeInDelay);

            sequence.append(LeanTween.alphaGraphic(image, 1f, fadeInTime));

            sequence.append(fadeOutDelay);

            sequence.append(LeanTween.alphaGraphic(image, 0f, fadeOutTime).setOnComplete(() => Animate()));
        }
    }
}
