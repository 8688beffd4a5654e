using UnityEngine;

namespace DrasaRa.Common
{
    public static class ColorUtils
    {
        /// <summary>
        /// Reads 0xRRGGBBAA, so 0x05315AFF is opaque dark blue and 0xFFFFFF00 is clear white.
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
