/*
 * Project asset holding one inspector-edited configuration per core feature, read by the framework
 * through internal getters; GCBehaviour passes it to BBGC.InternalInit at startup.
 */
using TorroLor.GameCore.Features.Alerts;
using TorroLor.GameCore.Features.AppUpdate;
using TorroLor.GameCore.Features.BBGames;
using TorroLor.GameCore.Features.Chronometer;
using TorroLor.GameCore.Features.Clans;
using TorroLor.GameCore.Features.CoreDefaults;
using TorroLor.GameCore.Features.GameServer;
using TorroLor.GameCore.Features.GDPR;
using TorroLor.GameCore.Features.Localization;
using TorroLor.GameCore.Features.Referals;
using TorroLor.GameCore.Features.Rate;
using TorroLor.GameCore.Features.RENRIREN;
using TorroLor.GameCore.Features.RENRIRENFiles;
using UnityEngine;
using TorroLor.GameCore.Features.Ads;
using TorroLor.GameCore.Features.Save;

namespace TorroLor.GameCore
{
    /// <summary>
    /// Lets the asset be created from the Create menu under TorroLor/GameCore Config, with
    /// GameCoreConfig as the default file name.
    /// </summary>
    [CreateAssetMenu(fileName = "GameCoreConfig", menuName = "TorroLor/GameCore Config", order = 1)]
    public sealed class GCConfig : ScriptableObject
    {
        [SerializeField]
        private LocalizationFeatureConfig localization;
        [SerializeField]
        private AlertsFeatureConfig alerts;
        [SerializeField]
        private ChronometerFeatureConfig chronometer;
        /// <summary>
        /// The type that RENRIRENFeature takes in its constructor; its Configuration is handed to
        /// the backend's Start.
        /// </summary>
        [SerializeField]
        private RENRIRENFeatureConfig renriren;
        [SerializeField]
        private AppUpdateFeatureConfig appUpdate;
        /// <summary>
        /// Supplies the fallback text assets that RENRIRENFilesFeature reads when the backend has
        /// no path for a file.
        /// </summary>
        [SerializeField]
        private RENRIRENFilesFeatureConfig renrirenFiles;
        [SerializeField]
        private CoreDefaultsFeatureConfig coreDefaults;
        [SerializeField]
        private GDPRFeatureConfig gdpr;
        [SerializeField]
        private RateFeatureConfig rate;
        [SerializeField]
        private AdsFeatureConfig ads;
        [SerializeField]
        private ReferalsFeatureConfig referals;
        [SerializeField]
        private GameServerFeatureConfig gameServer;
        [SerializeField]
        private BBGamesFeatureConfig bbGames;
        [SerializeField]
        private ClansFeatureConfig clans;
        /// <summary>
        /// Unlike the RENRIREN configs, SaveFeatureConfig is a plain serializable class rather than
        /// a FeatureConfig; it holds only the salt mixed into save hashes.
        /// </summary>
        [SerializeField]
        private SaveFeatureConfig save;

        /// <summary>
        /// Internal, so only code in this assembly reads the configs; each getter returns its
        /// serialized field as it is.
        /// </summary>
        internal LocalizationFeatureConfig Localization => localization;
        internal AlertsFeatureConfig Alerts => alerts;
        internal ChronometerFeatureConfig Chronometer => chronometer;
        internal RENRIRENFeatureConfig RENRIREN => renriren;
        internal RENRIRENFilesFeatureConfig RENRIRENFiles => renrirenFiles;
        internal CoreDefaultsFeatureConfig CoreDefaults => coreDefaults;
        internal GDPRFeatureConfig GDPR => gdpr;
        internal AppUpdateFeatureConfig AppUpdate => appUpdate;
        internal RateFeatureConfig Rate => rate;
        internal AdsFeatureConfig Ads => ads;
        internal ReferalsFeatureConfig Referals => referals;
        internal GameServerFeatureConfig GameServer => gameServer;
        internal BBGamesFeatureConfig BBGames => bbGames;
        internal ClansFeatureConfig Clans => clans;
        internal SaveFeatureConfig Save => save;
    }
}
