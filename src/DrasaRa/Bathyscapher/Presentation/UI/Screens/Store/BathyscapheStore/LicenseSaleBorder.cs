/*
 * Widens the element to the watched rect's width plus the minWidth it had at Awake. Recalculate
 * enables the component for one LateUpdate, which applies the width and disables it again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
	[RequireComponent(typeof(LayoutElement))]
	public class LicenseSaleBorder : MonoBehaviour
	{
		[SerializeField] RectTransform checkTransform;

		LayoutElement layout;
		float addWidth;

		void Awake()
		{
			layout = GetComponent<LayoutElement>();
			addWidth = layout.minWidth;
		}

		public void Recalculate()
		{
			enabled = true;
		}

		void LateUpdate()
		{
			enabled = false;
			layout.minWidth = checkTransform.rect.width + addWidth;
		}
	}
}
