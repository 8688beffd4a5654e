namespace TorroLor.GameCore.Features.Rate
{
    /// <summary>
    /// The rate prompt takes no settings yet; the asset keeps a slot for them.
    /// </summary>
    [System.Serializable]
    public class RateFeatureConfig
    {
    }
}
