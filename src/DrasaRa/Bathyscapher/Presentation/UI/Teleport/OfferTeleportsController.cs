/*
 * Plays the appearance of the teleport offer panel. PrepareAnimation hides the group and drops
 * each item to downYSos. StartShowAnimation then fades the group in and raises the items one after
 * another to topYPos, so PrepareAnimation must run first or the items start from wherever they
 * already are.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Teleport {
    public class OfferTeleportsController : MonoBehaviour {
        [SerializeField] CanvasGroup canvasGroup;
        [SerializeField] List<RectTransform> items;

        [SerializeField] float downYSos;
        [SerializeField] float topYPos;
        [SerializeField] float timeOfAppearance = .5f;
        [SerializeField] float lifetime = 5f;

        public void PrepareAnimation() {
            canvasGroup.alpha = 0;

            foreach (RectTransform item in items) {
                item.anchoredPosition = new Vector2(item.anchoredPosition.x, downYSos);
            }
        }

        public void StartShowAnimation() {
            LTSeq seq = LeanTween.sequence();
            
            seq.append(LeanTween.alphaCanvas(canvasGroup, 1, .2f));
            foreach (RectTransform item in items) {
                // Appended to the sequence, so each item rises only after the previous one
                // finishes; ease-out-back overshoots slightly before settling.
                seq.append(LeanTween.moveAnchoredY(item, topYPos, timeOfAppearance).setEaseOutBack());
            }

            // Appending a float adds a lifetime-second pause at the end of the sequence.
            seq.append(lifetime);
        }
    }
}
