using TorroLor.Clans;
using UnityEngine;

namespace TorroLor.GameCore.Features.Clans
{
    /// <summary>
    /// The clans settings set in the inspector, and the RENRIRENFiles name of the clan parameters
    /// file.
    /// </summary>
    [System.Serializable]
    public class ClansFeatureConfig : FeatureConfig
    {
        [SerializeField]
        private string paramsFileName;
        [SerializeField]
        private ClanConfiguration configuration;

        internal string ParamsFileName => paramsFileName;
        internal ClanConfiguration Configuration => configuration;
    }
}
