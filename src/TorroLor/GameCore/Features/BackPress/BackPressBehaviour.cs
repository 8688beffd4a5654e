using UnityEngine;

namespace TorroLor.GameCore.Features.BackPress
{
    /// <summary>
    /// Watches the back button (Escape in Unity) every frame for the feature.
    /// </summary>
    internal class BackPressBehaviour : MonoBehaviour
    {
        internal BackPressFeature Feature { get; set; }

        private void Update()
        {
            if (Feature != null && Input.GetKeyDown(KeyCode.Escape))
            {
                Feature.OnBackPressed();
            }
        }
    }
}
