using UnityEngine;

namespace DrasaRa.Common.CameraUtils
{
    public interface IScreenData
    {
        /// <summary>
        /// Screen pixels per world unit.
        /// </summary>
        float ScreenScale { get; }

        /// <summary>
        /// The screen in world units: its pixel size divided by ScreenScale.
        /// </summary>
        Vector2 ScreenSize { get; }
    }
}
