/*
 * Expands and collapses a panel by tweening its LayoutElement's minimum height with LeanTween.
 * Rolling down grows the panel to the content LayoutGroup's preferred height and fades out the
 * roll-down button. Rolling up shrinks it to unrolledHeight and fades the button back in.
 * IsRollup, true by default, plays the matching animation only when its value changes, and the
 * buttons call the animations directly.
 */
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.View.Common
{
    internal class RollableItem : MonoBehaviour
    {
        [SerializeField] private LayoutElement layoutElement = null;

        [SerializeField] private Button rolldownButton = null;
        [SerializeField] private CanvasGroup rolldownCanvas = null;
        
        [SerializeField] private Button rollupButton = null;
        [SerializeField] private float unrolledHeight = 0;

        [SerializeField] private RectTransform content = null;

        private LayoutGroup contentLayoutGroup = null;

        private RectTransform rectTransform = null;

        private bool isRollup = true;

        internal bool IsRollup
        {
            get { return isRollup; }
            set
            {
                if (isRollup == value)
                {
                    return;
                }
                isRollup = value;
                if (value)
                {
                    Rollup();
                }
                else
                {
                    Rolldown();
                }
            }
        }

        private RectTransform RectTransform
        {
            get { return rectTransform ?? (rectTransform = GetComponent<RectTransform>()); }
        }

        private void Awake()
        {
            contentLayoutGroup = content.GetComponent<LayoutGroup>();
            rolldownButton.onClick.AddListener( () => Rolldown() );
            if (rollupButton != null)
            {
                rollupButton.onClick.AddListener(Rollup);
            }
        }

        private void OnDisable()
        {
            // Stops any running tweens so none keeps animating the panel while it is disabled.
            CancelTweenAnimations();
        }

        protected virtual void Rolldown()
        {
            // Cancelling first keeps a new animation from competing with one still in flight, for
            // example a roll-up clicked in the middle of a roll-down.
            CancelTweenAnimations();
            
            var animDuration = 0.3f;
            // This is a quick 0.1 s fade, and the button is deactivated only once it has fully
            // faded.
            LeanTween.alphaCanvas(rolldownCanvas, 0, 0.1f)
                     .setOnComplete(() => rolldownButton.gameObject.SetActive(false));
            // The width stays at the current sizeDelta.x; only the minimum height changes.
            LeanTween.sizeMin(layoutElement, new Vector2(RectTransform.sizeDelta.x, contentLayoutGroup.preferredHeight), animDuration)
                .setEaseOutQuad();
        }

        protected virtual void Rollup()
        {
            CancelTweenAnimations();
            
            rolldownButton.gameObject.SetActive(true);
            var animDuration = 0.3f;
            // The fade-in waits half the duration (0.15 s), so the button reappears while the
            // panel is mostly collapsed.
            LeanTween.alphaCanvas(rolldownCanvas, 1, animDuration)
                .setDelay(animDuration * 0.5f)
                .setEaseOutQuad();
            LeanTween.sizeMin(layoutElement, new Vector2(RectTransform.sizeDelta.x, unrolledHeight), animDuration)
                .setEaseOutQuad();
        }

        protected virtual void CancelTweenAnimations()
        {
            LeanTween.cancel(layoutElement.gameObject);
            LeanTween.cancel(rolldownCanvas.gameObject);
        }
    }
}
