/*
 * Picks one match value for canvas scaling from the screen aspect at Awake and stores it in a
 * static property. A width-to-height ratio below switchRatio selects lessMatchValue, and any other
 * ratio selects greaterMatchValue. For example, 1080x1920 gives 0.5625, which selects the greater
 * value, while 1080x2340 gives about 0.46, which selects the lesser one. This Awake must run
 * before any reader of the property.
 */
using UnityEngine;

namespace DrasaRa.Common.Scaling
{
    public class ScalePreferences : MonoBehaviour
    {
        [SerializeField]
        private float switchRatio = 0.56f;

        /// <summary>
        /// Only greaterMatchValue has an initializer, so lessMatchValue defaults to 0 unless it is
        /// set in the inspector.
        /// </summary>
        [SerializeField]
        private float lessMatchValue, greaterMatchValue = 1f;

        public static float MatchWidthOrHeight { get; private set; }

        private void Awake()
        {
            float screenRatio = ((float)Screen.width / (float)Screen.height);

            if (screenRatio < switchRatio)
            {
                MatchWidthOrHeight = lessMatchValue;
            }
            else
            {
                MatchWidthOrHeight = greaterMatchValue;
            }
        }
    }
}
