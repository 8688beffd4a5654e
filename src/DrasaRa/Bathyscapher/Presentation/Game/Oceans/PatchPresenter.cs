/*
 * Colored bar image whose height and color are set from outside through UpdateView.
 */
using UnityEngine;
using UnityEngine.UI;
using DrasaRa.Common.CameraUtils;
using Zenject;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
    [RequireComponent(typeof(Image))]
    public class PatchPresenter : MonoBehaviour
    {
        private IScreenData screenData;
        private Image image;

        [Inject]
        private void Init(IScreenData screenData)
        {
            this.screenData = screenData;
        }

        private void Awake()
        {
            this.image = this.GetComponent<Image>();
        }

        /// <summary>
        /// Enables the image, sets the RectTransform height while keeping its width, and applies
        /// the color.
        /// </summary>
        public void UpdateView(Color color, int height)
        {
            this.image.enabled = true;

            var rect = this.GetComponent<RectTransform>();
            var delta = rect.sizeDelta;
            delta.y = height;

            rect.sizeDelta = delta;

            this.image.color = color;
        }
    }
}
