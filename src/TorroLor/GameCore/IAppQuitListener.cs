/*
 * Listener for app quit, which also carries a priority through IAppEventPriority.
 */
using TorroLor.GameCore.AppEvents;

namespace TorroLor.GameCore
{
    public interface IAppQuitListener : IAppEventPriority
    {
        void OnAppQuit();
    }
}
