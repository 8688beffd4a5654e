/*
 * Scrolls a wave image vertically through its parent at 60 units per second and fades it according
 * to its position. Each Update first wraps the wave back to its start once it has passed the end,
 * then sets the alpha from the current position, and only then moves it. Moving down, the wave
 * runs from y = 0 to y = -(parent height + 30) and restarts at 0; moving up, it runs the other
 * way. The alpha peaks at 1 in the vertical middle of the parent and falls off linearly toward
 * either edge.
 */
using UnityEngine;
using UnityEngine.UI;
namespace DrasaRa.Bathyscapher.Presentation.UI.Loader
{
    public class LoaderWaveAnimator : MonoBehaviour
    {
        private const float speed = 60f;
        /// <summary>
        /// Extra travel beyond the parent height before the wave wraps.
        /// </summary>
        private const float distanceBetweenWaves = 30f;

        private Image image;
        private RectTransform rectTransform;
        private Rect parentRect;
        private float moveDistance;
        private float alphaPerPoint;

        /// <summary>
        /// Set by LoaderWavesController and read every frame, so flipping it reverses the wave at
        /// once.
        /// </summary>
        public bool IsDown { get; set; }

        private void Awake()
        {
            image = GetComponent<Image>();
            rectTransform = GetComponent<RectTransform>();
            // The parent rect is cached here, so later changes to the parent's size are not picked
            // up.
            var parentTransform = (RectTransform)transform.parent.transform;
            parentRect = parentTransform.rect;
            moveDistance = parentRect.height;
            // With a parent height of 200, the alpha changes by 0.01 per unit of distance from the
            // middle. A zero height makes this value infinite.
            alphaPerPoint = 1f / (moveDistance / 2f);
        }

        private void Update()
        {
            UpdateStartPosition();
            UpdateAlpha();

            var deltaTime = Time.deltaTime;
            UpdateAnchoredPosition(deltaTime);
        }

        private void UpdateStartPosition()
        {
            if (IsDown)
            {
                // Example with a height of 200: once y reaches -230 or lower, the wave jumps back
                // to 0.
                if (rectTransform.anchoredPosition.y <= -parentRect.height - distanceBetweenWaves)
                {
                    float startY = 0f;
                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, startY);
                }

                return;
            }

            if (rectTransform.anchoredPosition.y >= 0f)
            {
                float startY = -parentRect.height - distanceBetweenWaves;
                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, startY);
            }
        }

        private void UpdateAlpha()
        {
            // Example with a height of 200: the middle is y = -100, so y = -100 gives an alpha of
            // 1, y = -50 gives 0.5, y = 0 gives 0, and y = -230 gives -0.3.
            float height05Points = -parentRect.height / 2f;
            float anchoredY = rectTransform.anchoredPosition.y;

            float distance = Mathf.Abs(height05Points - anchoredY);

            float alpha = (moveDistance / 2f - distance) * alphaPerPoint;

            var color = image.color;
            color.a = alpha;
            image.color = color;
        }

        private void UpdateAnchoredPosition(float deltaTime)
        {
            // Scaled by frame time: at 60 frames per second, each frame moves the wave 1 unit.
            float motionSpeed = speed * deltaTime;
            float motionY = IsDown ? -motionSpeed : motionSpeed;

            var anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.anchoredPosition.y + motionY);
            rectTransform.anchoredPosition = anchoredPosition;
        }
    }
}
