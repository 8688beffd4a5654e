/*
 * Exposes the sprite of an inspector-assigned Image, so callers can set a flag picture without
 * touching the Image.
 */
namespace TorroLor.Clans.View
{
    using UnityEngine;
    using UnityEngine.UI;

    internal class FlagView : MonoBehaviour
    {
        [SerializeField]
        private Image image;

        public FlagView()
        {
        }

        internal Sprite Sprite
        {
            get
            {
                return this.image.sprite;
            }

            set
            {
                this.image.sprite = value;
            }
        }
    }
}
