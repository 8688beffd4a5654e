using System.Collections.Generic;
using UnityEngine;

namespace TorroLor.Resolutor
{
    /// <summary>
    /// Read-only view of sprites by name; an unknown or null name gives null.
    /// </summary>
    public class Atlas
    {
        protected readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

        public Sprite this[string name]
        {
            get
            {
                if (name == null)
                {
                    return null;
                }
                Sprite sprite;
                return sprites.TryGetValue(name, out sprite) ? sprite : null;
            }
        }
    }
}
