using UnityEngine;

namespace TorroLor.GameCore.Features.Referals
{
    /// <summary>
    /// The RENRIRENFiles name of the referrals params JSON.
    /// </summary>
    [System.Serializable]
    public class ReferalsFeatureConfig : FeatureConfig
    {
        [SerializeField]
        private string paramsFileName;

        internal string ParamsFileName => paramsFileName;
    }
}
