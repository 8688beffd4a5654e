using UnityEngine;

namespace DrasaRa.Common.CameraUtils
{
    /// <summary>
    /// CanvasScaler's "scale with screen size" for the orthographic game camera: the scale blends
    /// width and height ratios to the reference resolution in log space, so matchWidthOrHeight 0
    /// fits the width, 1 the height. A 1080x1920 reference on a 540x960 screen gives 0.5.
    /// </summary>
    public class OrthographicScaler : MonoBehaviour, IScreenData
    {
        [SerializeField]
        private Vector2 referenceResolution = new Vector2(1080f, 1920f);

        [SerializeField]
        private float match;

        public float matchWidthOrHeight
        {
            get { return match; }
            set
            {
                match = Mathf.Clamp01(value);
                Apply();
            }
        }

        public float ScreenScale
        {
            get
            {
                float widthScale = Screen.width / referenceResolution.x;
                float heightScale = Screen.height / referenceResolution.y;
                return Mathf.Pow(widthScale, 1f - match) * Mathf.Pow(heightScale, match);
            }
        }

        public Vector2 ScreenSize
        {
            get { return new Vector2(Screen.width, Screen.height) / ScreenScale; }
        }

        private void Start()
        {
            Apply();
        }

        /// <summary>
        /// The camera on this object shows exactly ScreenSize and is centred on half of it, so
        /// the world origin is the screen's bottom-left corner.
        /// </summary>
        private void Apply()
        {
            var targetCamera = GetComponent<Camera>();
            if (targetCamera == null)
            {
                return;
            }

            Vector2 size = ScreenSize;
            targetCamera.orthographicSize = size.y / 2f;
            transform.position = new Vector3(size.x / 2f, size.y / 2f, transform.position.z);
        }
    }
}
