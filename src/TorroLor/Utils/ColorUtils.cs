using UnityEngine;

namespace TorroLor.Utils
{
    public static class ColorUtils
    {
        /// <summary>
        /// Reads 0xRRGGBBAA: 0x8D2109FF is opaque dark red.
        /// </summary>
        public static Color FromHex(uint rgba)
        {
            return new Color(
                ((rgba >> 24) & 0xFF) / 255f,
                ((rgba >> 16) & 0xFF) / 255f,
                ((rgba >> 8) & 0xFF) / 255f,
                (rgba & 0xFF) / 255f);
        }
    }
}
