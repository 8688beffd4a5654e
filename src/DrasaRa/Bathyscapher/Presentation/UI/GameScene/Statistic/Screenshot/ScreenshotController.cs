using System.Globalization;
using DrasaRa.Bathyscapher.Model.Gaming;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.Statistic.Screenshot
{
    /// <summary>
    /// The card drawn into the shared screenshot: the vessel's name, the distance travelled and
    /// its main figures. It stays transparent until the capture makes it visible.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class ScreenshotController : MonoBehaviour
    {
        [SerializeField] private Text nameText;
        [SerializeField] private Text kilometersText;
        [SerializeField] private Text powerText;
        [SerializeField] private Text weightText;

        private RectTransform rectTransform;
        private CanvasGroup canvasGroup;

        public RectTransform RectTransform => rectTransform ?? (rectTransform = GetComponent<RectTransform>());
        public CanvasGroup CanvasGroup => canvasGroup ?? (canvasGroup = GetComponent<CanvasGroup>());

        private void Awake()
        {
            CanvasGroup.alpha = 0;
        }

        /// <summary>
        /// Kilometres are written with a space between thousands, e.g. 1234567 reads "1 234 567".
        /// </summary>
        public void SetInfo(BathyscapheInfo info, long km)
        {
            var numberFormat = (NumberFormatInfo) CultureInfo.InvariantCulture.NumberFormat.Clone();
            numberFormat.NumberGroupSeparator = " ";

            nameText.text = ScriptLocalization.Get(info.name).ToUpperInvariant();
            kilometersText.text = km.ToString("#,0", numberFormat);
            powerText.text = info.power.ToString("0.");
            weightText.text = info.weight.ToString("0.");
        }
    }
}
