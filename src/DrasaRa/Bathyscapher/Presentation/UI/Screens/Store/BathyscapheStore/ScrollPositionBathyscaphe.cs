/*
 * Shifts the preview horizontally as its page scrolls past xPosCenter. Its offset from the centre
 * is reshaped by a power curve, so the preview lingers near the centre and catches up toward the
 * edges.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.BathyscapheStore
{
	public class ScrollPositionBathyscaphe : MonoBehaviour
	{
		[SerializeField] RectTransform bathyscaphe;
		[SerializeField] RectTransform item;
		[SerializeField] float factor = 2;


		float xWidthItem;
		[System.NonSerialized] public float xPosCenter;

		void Start()
		{
			xWidthItem = item.sizeDelta.x;
		}

		void LateUpdate()
		{
			var distance = item.position.x + xWidthItem / 2 - xPosCenter;

			// Beyond one item width from the centre, the preview's position is left as it is.
			if (Mathf.Abs(distance) >= xWidthItem)
			{
				return;
			}

			var x = distance / xWidthItem;

			// For example, width 400, distance 200 and factor 2 give x = 0.5 and a move of 100.
			var move = xWidthItem * Mathf.Pow(Mathf.Abs(x), factor) * Mathf.Sign(x);

			bathyscaphe.position = new Vector3(xPosCenter + move, bathyscaphe.position.y, 0) ;
		}
	}
}
