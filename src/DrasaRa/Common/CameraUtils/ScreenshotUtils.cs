using System.IO;
using UnityEngine;

namespace DrasaRa.Common.CameraUtils
{
    public static class ScreenshotUtils
    {
        private const string FileName = "screenshot.png";

        /// <summary>
        /// Reads the screen pixels under area into a PNG in persistentDataPath and returns its
        /// path; call it at the end of a frame. World units times ScreenScale give pixels, as the
        /// world origin is the screen's bottom-left corner. The area is clipped to the screen.
        /// </summary>
        public static string CaptureScreenshot(RectTransform area, IScreenData screenData)
        {
            var corners = new Vector3[4];
            area.GetWorldCorners(corners);
            float scale = screenData.ScreenScale;

            // Corner 0 is the bottom-left one, corner 2 the top-right one.
            int xMin = Mathf.Clamp(Mathf.FloorToInt(corners[0].x * scale), 0, Screen.width);
            int yMin = Mathf.Clamp(Mathf.FloorToInt(corners[0].y * scale), 0, Screen.height);
            int xMax = Mathf.Clamp(Mathf.CeilToInt(corners[2].x * scale), xMin + 1, Screen.width);
            int yMax = Mathf.Clamp(Mathf.CeilToInt(corners[2].y * scale), yMin + 1, Screen.height);

            var texture = new Texture2D(xMax - xMin, yMax - yMin);
            texture.ReadPixels(new Rect(xMin, yMin, xMax - xMin, yMax - yMin), 0, 0);
            byte[] png = texture.EncodeToPNG();
            Object.Destroy(texture);

            string path = Path.Combine(Application.persistentDataPath, FileName);
            File.WriteAllBytes(path, png);
            return path;
        }
    }
}
