/*
 * Shows a predefined clan icon on the attached Image, taking the big or small sprite from a
 * container by the icon's id, and hides the Image when there is nothing to show.
 */
namespace TorroLor.Clans.View.Icons
{
    using TorroLor.Clans.Model;
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Image))]
    internal class PredefinedIconView : MonoBehaviour
    {
        [SerializeField]
        private bool useBigIcon;

        /// <summary>
        /// Set on destroy so that SetIcon calls arriving afterwards do nothing.
        /// </summary>
        private bool disposed;
        private Image m_image;

        public PredefinedIconView()
        {
        }

        internal Color Color
        {
            get
            {
                return this.Image.color;
            }

            set
            {
                this.Image.color = value;
            }
        }

        private Image Image
        {
            get
            {
                // Looks the component up once and caches it; RequireComponent keeps an Image
                // present.
                return this.m_image ?? (this.m_image = this.GetComponent<Image>());
            }
        }

        private void OnDestroy()
        {
            this.disposed = true;
        }

        internal void SetIcon(Icon icon, PredefinedIconsContainer container)
        {
            if (this.disposed)
            {
                return;
            }

            PredefinedIcon preIcon = icon as PredefinedIcon;
            // Any icon that is not a PredefinedIcon, or a missing container, only disables the
            // Image and leaves the old sprite assigned.
            if (preIcon == null || container == null)
            {
                this.Image.enabled = false;
            }
            else
            {
                var spritePack = container.GetIconByIndexOrDefault(preIcon.Id);
                this.Image.sprite = this.useBigIcon ? spritePack.BigIcon : spritePack.SmallIcon;
                this.Image.enabled = true;
            }
        }

        /// <summary>
        /// Goes through the same null path, so clearing just disables the Image.
        /// </summary>
        internal void ClearIcon()
        {
            this.SetIcon(null, null);
        }
    }
}
