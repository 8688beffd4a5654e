/*
 * Makes the icon drift and sway without end in four 1 s eased steps. Each step moves from the
 * current local position and rotates to a fixed angle. The step offsets (2,2), (-2,-2), (1,2) and
 * (-1,-2) add up to zero, so a cycle that runs uninterrupted ends where it began. The angles go
 * -1°, 4°, 2° and back to 0°.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Loader
{
    public class LoaderBathyscpheIconAnimator : MonoBehaviour
    {
        private bool started;

        private void Start()
        {
            StartAnimate();
            started = true;
        }

        /// <summary>
        /// Skips the first enable, which comes before Start, so two chains are not started.
        /// </summary>
        private void OnEnable()
        {
            if (started)
            {
                StartAnimate();
            }
        }

        /// <summary>
        /// Cancels the current step. Re-enabling starts again from step one, at wherever the icon
        /// stopped.
        /// </summary>
        private void OnDisable()
        {
            LeanTween.cancel(gameObject);
        }

        /// <summary>
        /// Only the rotation tween has the completion callback. The move has the same duration, so
        /// both finish together before the next step begins.
        /// </summary>
        private void StartAnimate()
        {
            var p1 = transform.localPosition + new Vector3(2f, 2f, 0f);
            LeanTween.moveLocal(gameObject, p1, 1f).setEaseInOutQuad();
            LeanTween.rotateZ(gameObject, -1f, 1f).setEaseInOutQuad().setOnComplete(AnimateStep2);
        }

        private void AnimateStep2()
        {
            var p1 = transform.localPosition + new Vector3(-2f, -2f, 0f);
            LeanTween.moveLocal(gameObject, p1, 1f).setEaseInOutQuad();
            LeanTween.rotateZ(gameObject, 4f, 1f).setEaseInOutQuad().setOnComplete(AnimateStep3);
        }

        private void AnimateStep3()
        {
            var p1 = transform.localPosition + new Vector3(1f, 2f, 0f);
            LeanTween.moveLocal(gameObject, p1, 1f).setEaseInOutQuad();
            LeanTween.rotateZ(gameObject, 2f, 1f).setEaseInOutQuad().setOnComplete(AnimateStep4);
        }

        private void AnimateStep4()
        {
            var p1 = transform.localPosition + new Vector3(-1f, -2f, 0f);
            LeanTween.moveLocal(gameObject, p1, 1f).setEaseInOutQuad();
            LeanTween.rotateZ(gameObject, 0f, 1f).setEaseInOutQuad().setOnComplete(StartAnimate);
        }
    }
}
