namespace TorroLor.GameCore.Features.Alerts
{
    /// <summary>
    /// The alerts take no settings yet; the asset keeps a slot for them.
    /// </summary>
    [System.Serializable]
    public class AlertsFeatureConfig
    {
    }
}
