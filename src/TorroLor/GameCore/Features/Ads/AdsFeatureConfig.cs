using TorroLor.Ads;
using UnityEngine;

namespace TorroLor.GameCore.Features.Ads
{
    /// <summary>
    /// The ads networks' settings and the RENRIRENFiles name of the ads defaults (per-country
    /// distribution and the networks' nodes).
    /// </summary>
    [System.Serializable]
    public class AdsFeatureConfig : FeatureConfig
    {
        [SerializeField]
        private AdsSettings settings;
        [SerializeField]
        private string configName;

        internal AdsSettings Settings => settings;
        internal string ConfigName => configName;
    }
}
