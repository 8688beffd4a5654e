/*
 * Loops a blinking alpha pulse on an Image. Each cycle is an optional flash to full opacity, a dip
 * to mediumAlpha, and a return to the image's starting alpha, each after its own delay, with the
 * last tween restarting the cycle. The starting alpha is captured once in Start. Disabling the
 * object cancels its tweens, and re-enabling it starts a fresh cycle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Notification
{
    public class MorseSignAnimator : MonoBehaviour
    {
        private Image image;

        
        [SerializeField]
        private float fullAlphaDelay;
        [SerializeField]
        private float fullAlphaTime = 0.1f;
        [SerializeField]
        private bool isFullAlphaDisable;
        [SerializeField]
        private float mediumAlpha = 0.4f;
        [SerializeField]
        private float mediumAlphaDelay = 0.2f;
        [SerializeField]
        private float mediumAlphaTime = 0.1f;
        [SerializeField]
        private float normalAlphaDelay;
        [SerializeField]
        private float normalAlphaTime = 0.3f;

        private float normalAlpha;

        /// <summary>
        /// Unity calls OnEnable before Start, so this flag keeps the first cycle waiting until
        /// Start has captured normalAlpha.
        /// </summary>
        private bool started;

        private void Awake()
        {
            image = GetComponent<Image>();
        }

        private void Start()
        {

            normalAlpha = image.color.a;
            Animate();
            started = true;
        }

        private void OnEnable()
        {
            if (started)
            {
                Animate();
            }
        }

        private void OnDisable()
        {
            LeanTween.cancel(gameObject);
        }

        private void Animate()
        {
            // With the default values the cycle is a flash to full alpha over 0.1 s, a 0.2 s wait,
            // a fade to 0.4 over 0.1 s, then a return to normal over 0.3 s, or 0.7 s in total.
            var seq = LeanTween.sequence(true);

            if (!isFullAlphaDisable)
            {
                seq.append(fullAlphaDelay);
                seq.append(LeanTween.alphaGraphic(image, 1f, fullAlphaTime));
            }

            seq.append(mediumAlphaDelay);
            seq.append(LeanTween.alphaGraphic(image, mediumAlpha, mediumAlphaTime));
            seq.append(normalAlphaDelay);
            // The completion callback calls Animate again, which builds a new sequence for every
            // cycle.
            seq.append(LeanTween.alphaGraphic(image, normalAlpha, normalAlphaTime).setOnComplete(Animate));
        }
    }
}
