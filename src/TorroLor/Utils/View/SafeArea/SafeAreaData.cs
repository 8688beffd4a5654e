using UnityEngine;

namespace TorroLor.Utils.View.SafeArea
{
    /// <summary>
    /// The screen's safe area in pixels and the canvas scale that turns pixels into canvas units
    /// (pixels / ScaleFactor). A default value has a zero area and scale.
    /// </summary>
    public struct SafeAreaData
    {
        public SafeAreaData(Rect area, float scaleFactor)
        {
            Area = area;
            ScaleFactor = scaleFactor;
        }

        public Rect Area { get; }
        public float ScaleFactor { get; }
    }
}
