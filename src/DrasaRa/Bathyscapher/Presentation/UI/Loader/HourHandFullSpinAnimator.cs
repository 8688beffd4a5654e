/*
 * Spins the object through a full turn in a loop: a 0.1 s pause, a 0.5 s ease-in to 180°, then a
 * 0.5 s overshooting ease to 360°. The completion callback then starts the next cycle. Start
 * launches the first cycle, OnEnable restarts it after a disable, and OnDisable cancels it.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Loader
{
    public class HourHandFullSpinAnimator : MonoBehaviour
    {
        private bool started;

        private void Start()
        {
            Animate();
            started = true;
        }

        /// <summary>
        /// The started flag skips the first OnEnable, which comes before Start, so only one loop is
        /// launched.
        /// </summary>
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
            var sequence = LeanTween.sequence();

            sequence.append(0.1f);

            sequence.append(
                LeanTween.rotateZ(gameObject, 180f, 0.5f)
                    .setEaseInQuad());

            sequence.append(LeanTween
                .rotateZ(gameObject, 360f, 0.5f)
                .setEase(LeanTweenType.easeOutBack)
                .setOnComplete(() => Animate()));
        }
    }
}
