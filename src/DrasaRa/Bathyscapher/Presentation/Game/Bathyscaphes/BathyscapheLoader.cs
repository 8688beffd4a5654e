/*
 * Shows a loading overlay in place of the bathyscaphe, then cross-fades back. StartLoading hides
 * the bathyscaphe objects and shows the overlay at full opacity. EndLoading fades the overlay out
 * and fades the bathyscaphe in by tweening the colorizer's alpha.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    /// <summary>
    /// Скрипт для проиграывания загрузочной анимации для батискафа.
    /// </summary>
    public class BathyscapheLoader : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] bathyscapheObjects;

        [SerializeField]
        private BathyscapheColorizer colorizer;

        [SerializeField]
        private CanvasGroup loaderCanvas;

        [SerializeField]
        private float fadeTime = 0.2f;

        [SerializeField]
        private float pauseTime = 0.05f;

        /// <summary>
        /// Запуск анимации.
        /// </summary>
        public void StartLoading()
        {
            // Cancels both fades from an earlier EndLoading so they cannot keep running over the
            // new loading state.
            LeanTween.cancel(loaderCanvas.gameObject);

            LeanTween.cancel(gameObject);

            SetBathyscapheObjectsActive(false);

            loaderCanvas.gameObject.SetActive(true);

            loaderCanvas.alpha = 1f;
        }

        /// <summary>
        /// Конец анимации.
        /// </summary>
        public void EndLoading()
        {
            LeanTween.alphaCanvas(loaderCanvas, 0, fadeTime).setOnComplete(() => loaderCanvas.gameObject.SetActive(false));

            var color = colorizer.Color;
            // Alpha is set to 0 before the objects are activated, so they do not appear at full
            // opacity first.
            color.a = 0;
            colorizer.Color = color;

            SetBathyscapheObjectsActive(true);

            // With the defaults, the fade-in starts 0.05 s after the overlay fade begins and ends
            // at 0.25 s.
            LeanTween.value(gameObject, 0f, 1f, fadeTime).setDelay(pauseTime).setOnUpdate(UpdateColor);
        }

        private void UpdateColor(float value)
        {
            var color = colorizer.Color;
            // Only alpha changes; the colorizer's RGB is kept.
            color.a = value;
            colorizer.Color = color;
        }

        private void SetBathyscapheObjectsActive(bool active)
        {
            for (int i = 0; i < bathyscapheObjects.Length; i++)
            {
                bathyscapheObjects[i].SetActive(active);
            }
        }
    }
}
