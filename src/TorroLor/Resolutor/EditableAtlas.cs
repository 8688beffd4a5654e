using UnityEngine;

namespace TorroLor.Resolutor
{
    /// <summary>
    /// Atlas that a cache fills while it loads; a later sprite with the same name replaces the
    /// earlier one.
    /// </summary>
    public class EditableAtlas : Atlas
    {
        /// <summary>
        /// Objects that are not sprites (for example the texture a sprite sheet comes with) are
        /// skipped.
        /// </summary>
        public void AddSprites(Object[] assets)
        {
            if (assets == null)
            {
                return;
            }
            for (int i = 0; i < assets.Length; i++)
            {
                var sprite = assets[i] as Sprite;
                if (sprite != null)
                {
                    sprites[sprite.name] = sprite;
                }
            }
        }
    }
}
