/*
 * Scrolls its RectTransform left at speed units per second and wraps back every half of its own
 * width, giving an endless loop.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.View.ClanHelp
{
	[RequireComponent(typeof(RectTransform))]
	internal class NewMessagesLineAnimator : MonoBehaviour
	{
		private RectTransform rt = null;
		
		[SerializeField] private float speed = 100;

        private void Awake()
        {
            rt = GetComponent<RectTransform>();
        }

        private void Update()
		{
			// Example: with width 400, x at -190 and a step of 20, Repeat(210, 200) is 10, so x
			// becomes -10.
			var xPos = -Mathf.Repeat (-rt.anchoredPosition.x + Time.deltaTime * speed, rt.rect.width * .5f);
			rt.anchoredPosition = new Vector2 (xPos, rt.anchoredPosition.y);
		}
	}
}
