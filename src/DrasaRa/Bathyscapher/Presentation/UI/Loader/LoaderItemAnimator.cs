/*
 * Slides a loader element between a hidden and a shown anchored position. Show first places it at
 * the hidden position, then moves it to the shown one after delay with an overshooting ease. Hide
 * moves it from wherever it is back to the hidden position, with no delay. Subclasses can override
 * CalculateShowedPos and CalculateHidedPos to derive the targets from the serialized positions.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Loader
{
    public class LoaderItemAnimator : MonoBehaviour, ILoaderItem
    {
        [SerializeField]
        private float appearanceTime = 0.4f;

        [SerializeField]
        private float disappearanceTime = 0.1f;

        [SerializeField]
        private float delay;

        /// <summary>
        /// Base positions that are passed through the Calculate methods instead of being used
        /// directly.
        /// </summary>
        [SerializeField]
        protected Vector2 hidedPos, showedPos;

        private RectTransform rectTransform;

        private RectTransform RectTransform
        {
            get
            {
                return rectTransform ?? (rectTransform = GetComponent<RectTransform>());
            }
        }

        public void Show()
        {
            PrepareAnimations();

            AnimateAppearance();
        }

        public void Hide()
        {
            AnimateDisappearance();
        }

        /// <summary>
        /// Placing the element at the hidden position first makes every Show start from the same
        /// place, even if an earlier appearance was cut short.
        /// </summary>
        private void PrepareAnimations()
        {
            RectTransform.anchoredPosition = CalculateHidedPos(hidedPos);
        }

        protected virtual Vector2 CalculateShowedPos(Vector2 defaultPos)
        {
            return defaultPos;
        }

        protected virtual Vector2 CalculateHidedPos(Vector2 defaultPos)
        {
            return defaultPos;
        }

        private void AnimateAppearance()
        {
            // Cancelling clears any running move, including one still waiting on its delay, so the
            // latest Show or Hide wins.
            LeanTween.cancel(gameObject);

            LeanTween
                .moveAnchored(RectTransform, CalculateShowedPos(showedPos), appearanceTime)
                .setDelay(delay)
                .setEaseOutBack();
        }

        private void AnimateDisappearance()
        {
            LeanTween.cancel(gameObject);

            LeanTween
                .moveAnchored(RectTransform, CalculateHidedPos(hidedPos), disappearanceTime);
        }
    }
}
