/*
 * Listener for app pause, which also carries a priority through IAppEventPriority.
 */
using TorroLor.GameCore.AppEvents;

namespace TorroLor.GameCore
{
    public interface IAppPauseListener : IAppEventPriority
    {
        void OnAppPaused();
    }
}
