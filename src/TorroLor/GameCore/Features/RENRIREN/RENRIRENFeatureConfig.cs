using UnityEngine;

namespace TorroLor.GameCore.Features.RENRIREN
{
    /// <summary>
    /// Wraps the RENRIREN backend configuration set in the inspector.
    /// </summary>
    [System.Serializable]
    public class RENRIRENFeatureConfig : FeatureConfig
    {
        [SerializeField]
        private TorroLor.RENRIREN.Configuration renrirenConfiguration;

        internal TorroLor.RENRIREN.Configuration Configuration => renrirenConfiguration;
    }
}
