/*
 * Adjusts a layout element once so that controllingTransform comes out at requiredHeight, and
 * publishes the difference for the info panel's background offsets. LateUpdate measures the
 * height; if it differs from requiredHeight, it adds the difference to minHeight, pushes it
 * through the reactive property and disables itself. It therefore acts at most once per enable.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.Info
{
    [RequireComponent(typeof(RectTransform))]
    public class BathyscapheInfoStoreWindowController : MonoBehaviour
    {
        [SerializeField] private LayoutElement controllerElement;
        [SerializeField] private RectTransform controllingTransform;
        [SerializeField] private float requiredHeight = 420;
        
        private FloatReactiveProperty offset = new FloatReactiveProperty();
        public IObservable<float> OnOffsetChanged { get { return this.offset; } }

        private void OnDestroy()
        {
            this.offset?.Dispose();
            this.offset = null;
        }

        private void LateUpdate()
        {
            var panelHeight = this.controllingTransform.rect.height;

            if (Mathf.Approximately(this.requiredHeight, panelHeight))
                return;

            // For example, a measured height of 500 against the required 420 gives 80, which is
            // added to minHeight and published.
            var requiredMinHeight = panelHeight - this.requiredHeight;
            this.controllerElement.minHeight += requiredMinHeight;
            this.offset.Value = requiredMinHeight;

            this.enabled = false;
        }
    }
}
