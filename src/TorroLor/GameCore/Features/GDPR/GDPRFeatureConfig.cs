namespace TorroLor.GameCore.Features.GDPR
{
    /// <summary>
    /// The privacy check takes no settings yet; the asset keeps a slot for them.
    /// </summary>
    [System.Serializable]
    public class GDPRFeatureConfig
    {
    }
}
