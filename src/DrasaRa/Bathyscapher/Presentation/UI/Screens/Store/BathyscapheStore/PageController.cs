/*
 * Writes a one-based page label; index 2 with length 5 shows "3/5".
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
	public class PageController : MonoBehaviour
	{
		[SerializeField] private Text text;

		public void SetData(int index, int length)
		{
			text.text = $"{index + 1}/{length}";
		}
	}
}
