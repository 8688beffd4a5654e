/*
 * Loops a telegraph-key animation while the object is enabled. The button dips as the grip tilts,
 * the grip rocks back and forth, then both return, and the last step calls Animate again.
 * OnDisable cancels the tweens on both objects. Re-enabling restarts the loop from Animate, while
 * the first start is left to Start.
 */
using System;
using DrasaRa.Bathyscapher.Presentation.UI;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace DrasaRa.Bathyscapher.Presentation.UI.Notification
{
    public class TelegraphAnimator : MonoBehaviour
    {
        [SerializeField] private GameObject grip;
        [SerializeField] private GameObject btn;
        private bool started;

        private void Start()
        {
            Animate();
            // Set after the first Animate so that OnEnable, which runs before Start, does not
            // start a second loop on first activation.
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
            LeanTween.cancel(btn);
            LeanTween.cancel(grip);
        }

        private void Animate()
        {
            // Lowers the button by one local unit; AnimateStep3 raises it by the same unit.
            float y = btn.transform.localPosition.y - 1;
            LeanTween.moveLocalY(btn, y, 0.3f);

            LeanTween.rotateZ(grip, -6, 0.3f).setEaseOutBack().setOnComplete(AnimateStep2);
        }

        private void AnimateStep2()
        {
            LTSeq cs = LeanTween.sequence(true);
            cs.append(LeanTween.rotateZ(grip, 0, 0.3f).setEaseOutBack());
            cs.append(LeanTween.rotateZ(grip, -10, 0.3f).setEaseInQuad().setOnComplete(AnimateStep3));
        }

        private void AnimateStep3()
        {
            float y = btn.transform.localPosition.y + 1;
            LeanTween.moveLocalY(btn, y, 0.3f);

            LeanTween.rotateZ(grip, 0, 0.3f).setEaseOutQuad().setOnComplete(Animate);
        }
    }
}
