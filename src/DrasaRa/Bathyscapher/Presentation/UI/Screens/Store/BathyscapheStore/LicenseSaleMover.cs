/*
 * Sets the layout group's right padding to the space the watched rect leaves inside its parent,
 * plus the padding it had at Awake. Recalculate enables the component for one LateUpdate, which
 * applies the padding and disables it again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
	[RequireComponent(typeof(LayoutGroup))]
	public class LicenseSaleMover : MonoBehaviour
	{
		[SerializeField] RectTransform checkTransform;

		RectTransform checkParentTransform;
		LayoutGroup layoutGroup;
		int addRightPadding;

		void Awake()
		{
			checkParentTransform = (RectTransform)checkTransform.parent;
			layoutGroup = GetComponent<LayoutGroup>();
			addRightPadding = layoutGroup.padding.right;
		}

		public void Recalculate()
		{
			enabled = true;
		}

		void LateUpdate()
		{
			enabled = false;
			// For example, a parent 300 wide, a child 200 wide and an original padding of 10 give
			// 110; the float sum is truncated to an int.
			float newPadding = checkParentTransform.rect.width - checkTransform.rect.width;
			layoutGroup.padding.right = (int)(newPadding + addRightPadding);
			// The group is marked for rebuild so the new padding is laid out.
			LayoutRebuilder.MarkLayoutForRebuild((RectTransform)layoutGroup.transform);
		}
	}
}
