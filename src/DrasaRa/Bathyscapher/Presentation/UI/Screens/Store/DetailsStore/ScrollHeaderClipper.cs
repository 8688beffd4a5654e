/*
 * Moves a header with the scroll content up to a cap and fades in its shadow as the content
 * scrolls; DetailsStorePanel calls UpdatePosition on each scroll.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollHeaderClipper : MonoBehaviour
	{
		public float offset;
		public float maxClipping;
		public float shadowOffset;

		[SerializeField] private ScrollRect scrollRect;
		[SerializeField] private Image shadow;

		private RectTransform rect;

		private void Awake()
		{
			rect = GetComponent<RectTransform>();
		}

		public void UpdatePosition()
		{
			var pos = scrollRect.content.anchoredPosition;
			// The header's y follows content y plus offset but never goes above maxClipping.
			rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, Mathf.Min(pos.y + offset, maxClipping));
			var color = shadow.color;
			// With offset 0 and shadowOffset 20, content y 10 gives alpha 0.5, and any y of 20 or
			// more gives full shadow.
			color.a = Mathf.Clamp((pos.y + offset) / shadowOffset, 0, 1);
			shadow.color = color;
		}

		private void OnDisable()
		{
			LeanTween.alphaGraphic(shadow, 0, 0.2f);
		}

		private void OnEnable()
		{
			UpdatePosition();
		}

		private void OnScroll(Vector2 scroll)
		{
			UpdatePosition();
		}
	}
}
