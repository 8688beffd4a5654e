/*
 * Turns the object 20° clockwise at a time. Each step lasts 0.55 s with an overshooting ease, and
 * its completion callback starts the next step.
 */
using UnityEngine;
namespace DrasaRa.Bathyscapher.Presentation.UI.Loader
{
    public class HourHandPartialSpinAnimator : MonoBehaviour
    {
        private RectTransform rectTransform;
        private bool started;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            Animate();
            started = true;
        }

        /// <summary>
        /// Skips the first enable, which runs before Start, so only one chain of steps exists.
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
            // Each step starts from the current Z angle, so a step cut short by OnDisable leaves
            // the hand at an in-between angle, and the next step continues from there. For
            // example, a Z of 30 gives a target of 10.
            var localRotation = rectTransform.localRotation.eulerAngles;
            float startZ = localRotation.z;
            float endZ = startZ - 20f;

            LeanTween
                .rotateZ(gameObject, endZ, 0.55f)
                .setEaseOutBack()
                .setOnComplete(() =>Animate());
        }
    }
}
