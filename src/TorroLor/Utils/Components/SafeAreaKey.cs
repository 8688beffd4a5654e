using TorroLor.Utils.View.SafeArea;
using UnityEngine;

namespace TorroLor.Utils.Components
{
    /// <summary>
    /// Publishes the screen's safe area with the scale of the canvas above it under Key, on Awake,
    /// so views of that key can read it from SafeAreaDataContainer.
    /// </summary>
    public abstract class SafeAreaKey : MonoBehaviour
    {
        protected abstract string Key { get; }

        protected virtual void Awake()
        {
            var canvas = GetComponentInParent<Canvas>();
            var scaleFactor = canvas != null ? canvas.scaleFactor : 1f;
            SafeAreaDataContainer.SetData(Key, new SafeAreaData(Screen.safeArea, scaleFactor));
        }
    }
}
