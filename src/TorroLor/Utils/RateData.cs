namespace TorroLor.Utils
{
    /// <summary>
    /// What the store's rating page is opened with: the app's id in the store.
    /// </summary>
    public class RateData
    {
        public string appId;
    }
}
