/*
 * Swaps the back button's image between a cross and a single arrow sprite, rotating the arrow to
 * point in four directions. The sprites come from the "game" atlas at Start. UpdateIcon remembers
 * the requested type, so a call made before the sprites load is replayed once they arrive.
 */
using UnityEngine.UI;
using UnityEngine;
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using DrasaRa.Bathyscapher.ViewModel.UI.NavigationBar;

namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.NavigationBar
{
    [RequireComponent(typeof(Image))]
    public class NavigationBarBackIconController : MonoBehaviour
    {
        [SerializeField] private string crossSpriteName;
        [SerializeField] private string arrowSpriteName;

        private NavigationBarType currentType;
        private Sprite crossSprite;
        private Sprite arrowSprite;
        private Image image;

        /// <summary>
        /// Fetches the Image lazily, so UpdateIcon works even when it is called before Start.
        /// </summary>
        private Image Image { get => image ?? (image = GetComponent<Image>()); }

        private void Start()
        {
            TakeIcons(UICache.Instance.TakeAtlas("game"));
        }

        public void UpdateIcon(NavigationBarType type)
        {
            currentType = type;

            if (type == NavigationBarType.Close)
            {
                Image.sprite = crossSprite;
                transform.localEulerAngles = Vector3.zero;
            }
            else
            {
                Image.sprite = arrowSprite;

                var eulerAngles = Vector3.zero;

                // LeftArrow keeps the sprite unrotated; TopArrow, RightArrow and BottomArrow turn
                // it by -90, -180 and -270 degrees about z. Any other value keeps zero rotation.
                switch (type)
                {
                    case NavigationBarType.LeftArrow: eulerAngles = Vector3.zero; break;
                    case NavigationBarType.TopArrow: eulerAngles = new Vector3(0, 0, -90); break;
                    case NavigationBarType.RightArrow: eulerAngles = new Vector3(0, 0, -180); break;
                    case NavigationBarType.BottomArrow: eulerAngles = new Vector3(0, 0, -270); break;
                }

                transform.localEulerAngles = eulerAngles;
            }

            // Resizes the Image to the chosen sprite's own pixel size, since the cross and the
            // arrow may differ.
            Image.SetNativeSize();
        }

        private void TakeIcons(Atlas atlas)
        {
            // With no atlas, the sprites stay null and the icon is not refreshed.
            if (atlas == null)
                return;

            crossSprite = atlas[crossSpriteName];
            arrowSprite = atlas[arrowSpriteName];

            UpdateIcon(currentType);
        }
    }
}
