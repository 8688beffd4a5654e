namespace TorroLor.GameCore.Features.CoreDefaults.Analytics
{
    /// <summary>
    /// Extra parameters an analytics event asks for: the day number and the current session count.
    /// The default adds neither.
    /// </summary>
    public struct AdditionalProps
    {
        public bool day;
        public bool currentSession;
    }
}
