using System;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    /// <summary>
    /// The "+amount" that rises from a collected resource and fades out, then goes back to its
    /// dispenser's pool. While the ads artifact is active it shows its boost mark too.
    /// </summary>
    public class SpiritOfResourceBehaviour : MonoBehaviour
    {
        [SerializeField] private Text amountText;
        [SerializeField] private GameObject adsArtifactMark;
        [SerializeField] private float riseHeight = 1f;
        [SerializeField] private float riseTime = 0.8f;
        [SerializeField] private float fadeTime = 0.3f;

        [NonSerialized]
        public SpiritOfResourceDispencer dispencer;

        private LTSeq sequence;

        public void SetData(ResourceAmount amount, bool adsArtifactActive)
        {
            if (amountText != null)
            {
                amountText.text = "+" + amount.ToPrettyString();
                var color = amountText.color;
                color.a = 1f;
                amountText.color = color;
            }

            if (adsArtifactMark != null)
            {
                adsArtifactMark.SetActive(adsArtifactActive);
            }

            Animate();
        }

        private void Animate()
        {
            Stop();

            // Rises for riseTime; the fade takes the last fadeTime of the rise.
            LeanTween.moveLocal(gameObject, transform.localPosition + Vector3.up * riseHeight, riseTime)
                .setEaseOutQuad();

            sequence = LeanTween.sequence();
            sequence.append(Mathf.Max(0f, riseTime - fadeTime));
            if (amountText != null)
            {
                sequence.append(LeanTween.alphaGraphic(amountText, 0f, fadeTime));
            }
            sequence.append(() =>
            {
                sequence = null;
                // The dispenser counts live behaviours, so each one is handed back exactly once.
                if (this != null && dispencer != null)
                {
                    dispencer.HideBehaviour(this);
                }
            });
        }

        private void Stop()
        {
            if (sequence != null)
            {
                sequence.reset();
                sequence = null;
            }

            LeanTween.cancel(gameObject);
        }

        private void OnDestroy()
        {
            Stop();
        }
    }
}
