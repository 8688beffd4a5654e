/*
 * Receives notifications when the application is paused and resumed.
 */
namespace TorroLor.RENRIREN.General
{
    internal interface IApplicationManager
    {
        void OnPauseApplication();

        void OnResumeApplication();
    }
}
