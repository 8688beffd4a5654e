/*
 * Holds no settings; AppUpdateFeature's constructor takes none either.
 */
namespace TorroLor.GameCore.Features.AppUpdate
{
    [System.Serializable]
    public class AppUpdateFeatureConfig : FeatureConfig
    {
    }
}
