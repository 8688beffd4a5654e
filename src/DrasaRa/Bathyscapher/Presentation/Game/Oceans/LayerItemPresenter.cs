using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
    /// <summary>
    /// One sprite of a parallax layer; the layer moves it and drops it once it has left the screen.
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer))]
    public class LayerItemPresenter : MonoBehaviour
    {
        private SpriteRenderer render;

        private SpriteRenderer Render => render ?? (render = GetComponent<SpriteRenderer>());

        public Sprite Sprite
        {
            set { Render.sprite = value; }
        }

        public Material Material
        {
            set
            {
                if (value != null)
                {
                    Render.material = value;
                }
            }
        }

        /// <summary>
        /// Width in world units: the sprite's pixel width over its pixels per unit, times the scale.
        /// </summary>
        public float Width => Render.sprite == null ? 0f : Render.sprite.rect.width / Render.sprite.pixelsPerUnit * transform.localScale.x;
    }
}
