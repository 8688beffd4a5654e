using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.GameCore.Configurations
{
    /// <summary>
    /// Shows one size of a SpritePack on the Image next to it.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class SpritePackView : MonoBehaviour
    {
        [SerializeField]
        private bool useBigIcon;

        private Image image;

        /// <summary>
        /// A null pack hides the image instead of keeping a stale sprite.
        /// </summary>
        public void SetSpritePack(SpritePack pack)
        {
            if (image == null)
            {
                image = GetComponent<Image>();
            }
            if (pack == null)
            {
                image.enabled = false;
                return;
            }
            image.sprite = useBigIcon ? pack.BigIcon : pack.SmallIcon;
            image.enabled = true;
        }
    }
}
