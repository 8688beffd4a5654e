using UnityEngine;

namespace DrasaRa.Common
{
    /// <summary>
    /// Corners of the visible screen in world units (pixels / scale). The world origin is the
    /// screen's bottom-left corner, so bottom-left is (0, 0) and a 1080x1920 screen at scale 2
    /// has its top-right at (540, 960).
    /// </summary>
    public static class PositioningUtils
    {
        public static Vector2 GetTopLeftPosition(float scale)
        {
            return new Vector2(0f, Screen.height / scale);
        }

        public static Vector2 GetTopRightPosition(float scale)
        {
            return new Vector2(Screen.width / scale, Screen.height / scale);
        }

        public static Vector2 GetBottomLeftPosition(float scale)
        {
            return Vector2.zero;
        }

        public static Vector2 GetBottomRightPosition(float scale)
        {
            return new Vector2(Screen.width / scale, 0f);
        }

        /// <summary>
        /// The sprite overloads push the corner outwards by k times half the sprite's larger side
        /// in world units, so with k = 1 a sprite placed there sits just off screen.
        /// </summary>
        public static Vector2 GetTopLeftPosition(Sprite sprite, float scale, float k)
        {
            float offset = GetOffset(sprite, k);
            return GetTopLeftPosition(scale) + new Vector2(-offset, offset);
        }

        public static Vector2 GetTopRightPosition(Sprite sprite, float scale, float k)
        {
            float offset = GetOffset(sprite, k);
            return GetTopRightPosition(scale) + new Vector2(offset, offset);
        }

        public static Vector2 GetBottomLeftPosition(Sprite sprite, float scale, float k)
        {
            float offset = GetOffset(sprite, k);
            return GetBottomLeftPosition(scale) + new Vector2(-offset, -offset);
        }

        private static float GetOffset(Sprite sprite, float k)
        {
            float side = Mathf.Max(sprite.rect.width, sprite.rect.height) / sprite.pixelsPerUnit;
            return side * 0.5f * k;
        }
    }
}
