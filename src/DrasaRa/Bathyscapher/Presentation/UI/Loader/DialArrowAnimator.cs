/*
 * Loops a small pointer motion: the object rises by yOffset over forwardTime, returns to its
 * recorded rest position over backwardTime, and repeats from the completion callback. Disabling
 * cancels the loop and enabling restarts it.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Loader
{
    public class DialArrowAnimator : MonoBehaviour
    {
        [SerializeField]
        private float yOffset = 4f;

        [SerializeField]
        private float forwardTime = 0.5f;

        [SerializeField]
        private float backwardTime = 0.1f;


        /// <summary>
        /// Captured once in Start. Every later cycle returns here, so a cycle cut short by a
        /// disable does not shift the rest point.
        /// </summary>
        private Vector3 defaultPosition;
        private float endPositionY;
        private RectTransform rectTransform;
        private bool started;

        private void Start()
        {
            rectTransform = (RectTransform)transform;
            defaultPosition = rectTransform.localPosition;
            // Example: a rest y of 10 with yOffset 4 gives a target y of 14.
            endPositionY = defaultPosition.y + yOffset;

            StartAnimation();
            started = true;
        }

        /// <summary>
        /// On the first activation OnEnable runs before Start, while the rest position is not yet
        /// recorded, so only later re-enables restart the loop here.
        /// </summary>
        private void OnEnable()
        {
            if (started)
            {
                StartAnimation();
            }
        }

        private void OnDisable()
        {
            LeanTween.cancel(gameObject);
        }

        private void StartAnimation()
        {
            var sequence = LeanTween.sequence();

            sequence.append(LeanTween.moveLocalY(gameObject, endPositionY, forwardTime));

            sequence.append(LeanTween
                .moveLocal(gameObject, defaultPosition, backwardTime)
                .setOnComplete(() => StartAnimation()));
        }
    }
}
