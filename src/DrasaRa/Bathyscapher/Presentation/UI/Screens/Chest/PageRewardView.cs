using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Chest
{
    /// <summary>
    /// One page of the opened chest's rewards. ChestContentController fills the fields directly;
    /// each page has its own dot.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class PageRewardView : MonoBehaviour
    {
        public Image icon;
        public Text centerText;
        public Localize bottomText;
        public LocalizationParamsManager bottomTextL10nParams;
        public GameObject bottom;
        public GameObject bottomTextLine;
        public GameObject backdropDetail;
        public GameObject recipe;
        public GameObject teleportText;
        public Image level;
        public Text levelText;
        public PagePointView pagePointView;

        /// <summary>
        /// Ties the page to its dot and makes it as wide as the visible area, one page per screen.
        /// </summary>
        public void SetParametrs(PagePointView pagePointView, float width)
        {
            this.pagePointView = pagePointView;
            var rectTransform = GetComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);
        }
    }
}
