/*
 * Listener for app resume, which also carries a priority through IAppEventPriority.
 */
using TorroLor.GameCore.AppEvents;

namespace TorroLor.GameCore
{
    public interface IAppResumeListener : IAppEventPriority
    {
        void OnAppResumed();
    }
}
