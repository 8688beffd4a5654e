using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Tutorial
{
    /// <summary>
    /// The tutorial's pointing hand: while enabled it bobs between its resting place and an offset
    /// from it.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class TutorialPointer : MonoBehaviour
    {
        [SerializeField]
        private Vector2 offset = new Vector2(0f, 20f);
        [SerializeField]
        private float halfPeriod = 0.4f;

        private RectTransform rectTransform;
        private Vector2 origin;
        private bool animating;

        private RectTransform RectTransform
        {
            get { return rectTransform ?? (rectTransform = GetComponent<RectTransform>()); }
        }

        private void OnEnable()
        {
            StartAnimation();
        }

        private void OnDisable()
        {
            StopAnimation(false);
        }

        /// <summary>
        /// Stops the bobbing and puts the pointer back at rest; hide also switches it off.
        /// </summary>
        public void StopAnimation(bool hide)
        {
            if (animating)
            {
                animating = false;
                LeanTween.cancel(gameObject);
                RectTransform.anchoredPosition = origin;
            }

            if (hide)
            {
                gameObject.SetActive(false);
            }
        }

        private void StartAnimation()
        {
            if (animating)
            {
                return;
            }

            animating = true;
            origin = RectTransform.anchoredPosition;
            Move(true);
        }

        private void Move(bool away)
        {
            if (!animating)
            {
                return;
            }

            LeanTween.moveAnchored(RectTransform, away ? origin + offset : origin, halfPeriod)
                     .setEaseInOutQuad()
                     .setOnComplete(() => Move(!away));
        }
    }
}
