/*
 * Slides one hold row up from a screen height below into place, and each row starts later
 * according to its index.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Hold
{
    public class ResourceItemShowAnimator : MonoBehaviour
    {
        [HideInInspector]
        public int currentIndex = 0;

        [SerializeField]
        private RectTransform itemTransform;
        [SerializeField]
        private float startDelay = 0.2f;
        [SerializeField]
        private float indexDelay = 0.1f;
        [SerializeField]
        private float animationTime = 0.2f;

        /// <summary>
        /// The delay is startDelay plus indexDelay per index: index 3 waits 0.2 + 0.3 = 0.5 s.
        /// </summary>
        public void Animate(float screnHeight)
        {
            itemTransform.anchoredPosition = new Vector2(0, -screnHeight);
            LeanTween.moveAnchored
                (itemTransform, Vector2.zero, animationTime)
                .setDelay(startDelay + indexDelay * currentIndex)
                .setEaseOutCirc();
        }
    }
}
