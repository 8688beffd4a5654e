namespace TorroLor.GameCore.AppEvents
{
    /// <summary>
    /// Registration of pause, resume and quit listeners. Add returns false for null or for a
    /// listener already registered; Remove returns false when the listener was not there.
    /// </summary>
    public interface IAppEvents
    {
        bool AddAppPauseListener(IAppPauseListener listener);
        bool RemoveAppPauseListener(IAppPauseListener listener);
        bool AddAppResumeListener(IAppResumeListener listener);
        bool RemoveAppResumeListener(IAppResumeListener listener);
        bool AddAppQuitListener(IAppQuitListener listener);
        bool RemoveAppQuitListener(IAppQuitListener listener);
    }
}
