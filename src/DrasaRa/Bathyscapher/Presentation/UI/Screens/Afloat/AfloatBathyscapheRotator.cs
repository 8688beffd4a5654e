/*
 * Rocks a UI element back and forth without end while the component is enabled, and eases it back
 * upright when disabled. Each cycle waits pauseTime, tilts to +angle, waits again, tilts to
 * -angle, then restarts itself from the last tween's completion. With the defaults one cycle takes
 * 0.1 + 1 + 0.1 + 1 = 2.2 s.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Afloat
{
    [RequireComponent(typeof(RectTransform))]
    public class AfloatBathyscapheRotator : MonoBehaviour
    {
        public float pauseTime = 0.1f;
        public float angle = 5f;
        public float rotateTime = 1f;

        /// <summary>
        /// Unity calls OnEnable before the first Start, so this flag keeps the first enable from
        /// starting a second loop next to the one Start begins.
        /// </summary>
        private bool started;

        private void Start()
        {
            Animate();
            started = true;
        }

        private void OnDisable()
        {
            // Cancelling every tween on the object breaks the loop, which only continues through
            // the last tween's completion; the object then eases upright over half a rotate time.
            LeanTween.cancel(gameObject);
            LeanTween.rotateZ(gameObject, 0, rotateTime / 2).setEaseInOutQuad();
        }

        private void OnEnable()
        {
            if (started) Animate();
        }

        private void Animate()
        {
            LTSeq sequence = LeanTween.sequence();
            sequence.append(pauseTime);
            sequence.append(LeanTween.rotateZ(gameObject, angle, rotateTime).setEaseInOutQuad());
            sequence.append(pauseTime);
            sequence.append(LeanTween.rotateZ(gameObject, -angle, rotateTime).setEaseInOutQuad().setOnComplete(Animate));
        }
    }
}
