/*
 * Loops a glow on a CanvasGroup, fading in over 0.4 s and out over 1.5 s, until stopped.
 * StopAnimation cancels the glow's tweens and fades it out in 0.2 s.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Effects {
    public class BoostButtonGlowAnimation : MonoBehaviour {
        [SerializeField]
        private CanvasGroup glow = null;
        private bool animated = false;

        public void StartAnimation () {
            if (animated) {
                return;
            }
            
            animated = true;
            
            LoopAmination();
        }

        public void StopAnimation () {
            animated = false;
            LeanTween.cancel(glow.gameObject);
            LeanTween.alphaCanvas(glow, 0.0f, 0.2f);
        }

        private void LoopAmination () {
            if (!animated) {
                return;
            }
            
            LTSeq seq = LeanTween.sequence(true);
            seq.append(LeanTween.alphaCanvas(glow, 1.0f, 0.4f));
            seq.append(LeanTween.alphaCanvas(glow, 0.0f, 1.5f));
            // Each cycle schedules the next from its last step, and the flag check at the top ends
            // the chain after StopAnimation.
            seq.append(LoopAmination);
        }
    }
}
