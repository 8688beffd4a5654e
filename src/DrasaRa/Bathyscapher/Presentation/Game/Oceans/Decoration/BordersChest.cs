/*
 * Sizes four thin 2D colliders around this object's rect when it wakes. The side borders are 2
 * wide and 300 taller than the rect, and the top and bottom borders are 2 tall and 300 wider. For
 * example, a 1080 by 1920 rect gives sides of 2 by 2220 and top and bottom of 1380 by 2. Only
 * sizes are set here, not positions.
 */
namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration
{
    public class BordersChest : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private UnityEngine.BoxCollider2D leftBorder;

        [UnityEngine.SerializeField]
        private UnityEngine.BoxCollider2D rightBorder;

        [UnityEngine.SerializeField]
        private UnityEngine.BoxCollider2D topBorder;

        [UnityEngine.SerializeField]
        private UnityEngine.BoxCollider2D bottomBorder;

        private UnityEngine.RectTransform rectTransform;

        private UnityEngine.RectTransform RectTransform
        {
            // Looked up once on first use and cached afterwards.
            get { return rectTransform ?? (rectTransform = GetComponent<UnityEngine.RectTransform>()); }
        }

        private void Awake()
        {
            leftBorder.size = new UnityEngine.Vector2(2, RectTransform.rect.height + 300);
            rightBorder.size = new UnityEngine.Vector2(2, RectTransform.rect.height + 300);
            topBorder.size = new UnityEngine.Vector2(RectTransform.rect.width + 300, 2);
            bottomBorder.size = new UnityEngine.Vector2(RectTransform.rect.width + 300, 2);
        }
    }
}
