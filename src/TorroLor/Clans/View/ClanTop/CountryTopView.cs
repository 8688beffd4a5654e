/*
 * Shows one country entry as a flag image and a name label. SetView writes both, and the
 * properties read back what the Image and Text currently hold.
 */
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
namespace TorroLor.Clans.View.ClanTop
{
	internal class CountryTopView : MonoBehaviour
	{
		[SerializeField] private Image image;
		[SerializeField] private Text text;

		internal Sprite FlagSprite
		{
			get { return image.sprite; }
			private set { image.sprite = value; }
		}

		internal string CountryName
		{
			get { return text.text; }
			private set { text.text = value; }
		}

		internal void SetView(Sprite sprite, string text)
		{
			FlagSprite = sprite;
			CountryName = text;
		}
	}
}
