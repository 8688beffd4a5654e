/*
 * Forwards Unity's OnApplicationPause to the assigned IApplicationManager: true means pause and
 * false means resume.
 */
using UnityEngine;

namespace TorroLor.RENRIREN.General
{
    /// <summary>
    /// Passes Unity's pause and resume notifications on to the manager.
    /// </summary>
    internal sealed class ApplicationBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Only this behaviour reads the manager; other code can only assign it.
        /// </summary>
        internal IApplicationManager ApplicationManager { private get; set; }

        private void OnApplicationPause(bool paused)
        {
            // Until a manager is assigned, pause and resume notifications are dropped.
            if (ApplicationManager == null)
            {
                return;
            }

            if (paused)
            {
                ApplicationManager.OnPauseApplication();
            }
            else
            {
                ApplicationManager.OnResumeApplication();
            }
        }
    }
}
