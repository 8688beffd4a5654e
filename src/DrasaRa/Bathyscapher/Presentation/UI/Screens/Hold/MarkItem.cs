/*
 * Pooled marker view that holds an image; its RectTransform is looked up once and then cached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Hold
{
    [RequireComponent(typeof(RectTransform))]
    public class MarkItem : MonoBehaviour
    {
        #region Serialized
        public Image markImage;
        #endregion

        #region Fields
        private RectTransform rectTransform = null;
        #endregion

        #region Properties
        public RectTransform RectTransform
        {
            get
            {
                // RequireComponent ensures this lookup always finds a RectTransform.
                return rectTransform ?? (rectTransform = GetComponent<RectTransform>());
            }
        }
        #endregion
    }
}
