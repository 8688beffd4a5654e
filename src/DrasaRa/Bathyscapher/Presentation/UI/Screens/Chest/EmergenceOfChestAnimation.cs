/*
 * Plays the chest's entry: the chest rect starts one own height below its anchor and rises to zero
 * over 0.5 s with a circular ease-out. Over the same 0.5 s the keys and the content information
 * fade from 0 to 1.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Chest
{
	using UnityEngine;
	public class EmergenceOfChestAnimation : MonoBehaviour
	{
		[SerializeField]
		private CanvasGroup keys;
		[SerializeField]
		private CanvasGroup contentInformation;
		[SerializeField]
		private RectTransform chest;

		[SerializeField]
		private float topPositionChest;
		[SerializeField]
		private float bottomPositionKeys;

		private RectTransform rectTransform;

		private RectTransform RectTransform
		{
			get { return rectTransform ?? (rectTransform = GetComponent<RectTransform>()); }
		}

		public void StartAnimation()
		{
			chest.anchoredPosition = new Vector2(0, -chest.sizeDelta.y);

			contentInformation.GetComponent<CanvasGroup>().alpha = 0;
			keys.GetComponent<CanvasGroup>().alpha = 0;

			LeanTween.alphaCanvas(keys, 1, 0.5f);
			LeanTween.alphaCanvas(contentInformation, 1, 0.5f);
			LeanTween.moveAnchored(chest, new Vector2(0, 0), 0.5f).setEaseOutCirc();
		}
	}
}
