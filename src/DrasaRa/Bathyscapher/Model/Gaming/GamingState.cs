/*
 * Keeps the game's saved subsystems together in one object and builds them in one of two ways. The
 * first constructor reads them from a save node, or starts fresh when the node is null. The copy
 * constructor rebuilds each subsystem from another state's ToJSON output against a new
 * configuration. Construction order is fixed by dependencies: the factories come first, then the
 * achievement and effect processors, then artifacts, the bathyscaphe module, the journey, the
 * paywall and rockfall, each taking earlier ones as arguments. In the loading constructor, the
 * achievement processor's PostInit runs last, after every other subsystem exists. ToJSON writes
 * each part under the same short key the loading constructor reads it from.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Achievements;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using DrasaRa.Bathyscapher.Model.Gaming.Quests;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using TorroLor.Chronometer;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.LocalNotification;
using DrasaRa.Bathyscapher.Model.Repeller;
using DrasaRa.Bathyscapher.Model.Rockets;
using DrasaRa.Common;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
    public class GamingState : IGamingState, IEncodable
    {
        #region Fields
        #region Constants

        /// <summary>
        /// These are the JSON keys used by both ToJSON and the loading constructor. Changing one
        /// means existing saves are no longer read back for that part.
        /// </summary>
        private const string effectProcessorKey = "ffctPrcssr";
        private const string bathyscapheModuleKey = "bthscphMdl";
        private const string journeyKey = "jrny";
        private const string paywallKey = "pwll";
        private const string repellerKey = "rpllr";
        private const string achievementProcessorKey = "achvmntPrcssr";
        private const string artifactProcessorKey = "artfctsPrcssr";
        private const string boxProcessorKey = "bxPrcssr";
        private const string questManagerKey = "qsrMngr";
        private const string totalSessionTimeKey = "ttl_sssn_tm";
        private const string firstStartTimeKey = "frst_strt_tm";
        private const string postInstallReportedKey = "pst_nstl";
        private const string luckyWheelKey = "lck_whl";

        #endregion
        #endregion

        #region Public properties

        /// <summary>
        /// On a first run this is the construction time; after that it is whatever the save holds,
        /// so it keeps the original install moment across sessions.
        /// </summary>
        public long FirstStartTime { get; private set; }

        /// <summary>
        /// Always the moment this object was built. It is not written by ToJSON, so every load
        /// starts a new session clock.
        /// </summary>
        public long SessionStartTime { get; private set; }

        public bool PostInstallReported { get; set; }

        public long TotalSessionTime { get; set; }

        /// <summary>
        /// Starts at 0 in the loading constructor and is not saved, unlike TotalSessionTime.
        /// </summary>
        public long CurrentSessionTime { get; set; }

        public OfflineStatistic OfflineStatistic { get; private set; }

        public ResourceFactory ResourceFactory { get; private set; }

        public EffectsFactory EffectsFactory { get; private set; }

        public Journey Journey { get; private set; }

        public BathyscapheModule BathyscapheModule { get; private set; }

        public AchievementProcessor AchievementProcessor { get; private set; }

        public ArtifactProcessor ArtifactProcessor { get; private set; }

        public EffectProcessor EffectProcessor { get; private set; }

        public PaywallManager PaywallManager { get; private set; }

        public OceanRewardProcessor OceanRewardProcessor { get; private set; }

        public RocketsProcessor RocketsProcessor { get; private set; }

        public RockfallModule Rockfall { get; private set; }
        
        public Model.LuckyWheel.LuckyWheelManager LuckyWheelManager { get; private set; }

        public QuestManager QuestManager { get; private set; }
        
        public RepellerProcessor RepellerProcessor { get; private set; }
        
        #endregion

        #region Internal methods

        /// <summary>
        /// A null saveData means a new game. Every subsystem then receives null instead of its own
        /// sub-node, and the scalar fields take their defaults.
        /// </summary>
        internal GamingState(
            IProvidersRepository repository,
            JSONNode saveData)
        {
            // Reads the saved time with AsLong; without a save, the current TimeModule time is
            // used.
            this.FirstStartTime = saveData != null ? saveData[firstStartTimeKey].AsLong : TimeModule.ActualTime;
            this.SessionStartTime = TimeModule.ActualTime;
            this.PostInstallReported = saveData != null ? saveData[postInstallReportedKey].AsBool : false;
            this.TotalSessionTime = saveData != null ? saveData[totalSessionTimeKey].AsLong : 0;
            this.CurrentSessionTime = 0;
            this.OfflineStatistic = new OfflineStatistic();
            this.ResourceFactory = new ResourceFactory(repository.GameConfiguration.collections.resources);
            this.EffectsFactory = new EffectsFactory(repository.GameConfiguration.collections.effects);
            // Built before the artifact processor, which takes it as an argument. It also receives
            // this state.
            this.AchievementProcessor = new AchievementProcessor(repository.GameConfiguration.collections.achievements,
                saveData != null ? saveData[achievementProcessorKey] : null, this);
            this.EffectProcessor = new EffectProcessor(EffectsFactory,
                saveData != null ? saveData[effectProcessorKey] : null);
            this.OceanRewardProcessor = new OceanRewardProcessor(repository.GameConfiguration.data.oceanReward, this, repository);
            this.RocketsProcessor = new RocketsProcessor(repository.GameConfiguration.data.rocketsProcessor, this, repository);
            // Must follow both EffectProcessor and AchievementProcessor, because it takes both
            // instances.
            this.ArtifactProcessor = new ArtifactProcessor(repository, repository.GameConfiguration.collections.artifacts, this.EffectProcessor,
                this.AchievementProcessor, saveData != null ? saveData[artifactProcessorKey] : null);
            this.BathyscapheModule = new BathyscapheModule(this, repository, repository.GameConfiguration, ResourceFactory,
                this.EffectProcessor, saveData != null ? saveData[bathyscapheModuleKey] : null);
            // Takes the BathyscapheModule just created, so the module has to be built first.
            this.Journey = new Journey(this.BathyscapheModule, this, repository, repository.GameConfiguration, ResourceFactory, saveData != null ? saveData[journeyKey] : null);
            this.PaywallManager = new PaywallManager(this.Journey, repository, repository.GameConfiguration.collections.paywalls, repository.GameConfiguration.data.paywall, saveData != null ? saveData[paywallKey] : null);
            // Rockfall depends on the PaywallManager, the module's OxygenStorage and the Journey,
            // so it is built only after all three exist.
            this.Rockfall = new RockfallModule(repository.GameConfiguration.data.rockfallPlayer, this.PaywallManager, this.BathyscapheModule.OxygenStorage, Journey);
            this.LuckyWheelManager = new Model.LuckyWheel.LuckyWheelManager(repository, saveData != null ? saveData[luckyWheelKey] : null);

            // Gets its own sub-node from the save, or null on a new game, like the other
            // subsystems.
            this.QuestManager = new QuestManager(
                this
                , repository
                , saveData != null ? saveData[questManagerKey] : null);
            
            this.RepellerProcessor = new RepellerProcessor(
                this.Journey
                , repository
                , repository.GameConfiguration.data.repeller
                , saveData != null ? saveData[repellerKey] : null);

            ((IPostInitiable) this.AchievementProcessor).PostInit();
        }

        /// <summary>
        /// Each rebuilt subsystem is constructed from the source subsystem's ToJSON output and the
        /// given configuration. Repository arguments are passed as null here.
        /// </summary>
        internal GamingState(GamingState state, GameConfiguration gameConfiguration)
        {
            this.FirstStartTime = state.FirstStartTime;
            this.TotalSessionTime = state.TotalSessionTime;
            this.CurrentSessionTime = state.CurrentSessionTime;

            this.ResourceFactory = new ResourceFactory(gameConfiguration.collections.resources);
            this.EffectsFactory = new EffectsFactory(gameConfiguration.collections.effects);

            this.AchievementProcessor = new AchievementProcessor(gameConfiguration.collections.achievements,
                ((IEncodable) state.AchievementProcessor).ToJSON(), this);

            this.EffectProcessor = new EffectProcessor(EffectsFactory,
                ((IEncodable) state.EffectProcessor).ToJSON());

            this.ArtifactProcessor = new ArtifactProcessor(null, gameConfiguration.collections.artifacts, this.EffectProcessor,
                this.AchievementProcessor, ((IEncodable) state.ArtifactProcessor).ToJSON());
            this.BathyscapheModule = new BathyscapheModule(this, null, gameConfiguration, ResourceFactory,
                this.EffectProcessor, ((IEncodable) state.BathyscapheModule).ToJSON());
            this.Journey = new Journey(this.BathyscapheModule, this, null, gameConfiguration, ResourceFactory,  ((IEncodable) state.Journey).ToJSON());
            this.PaywallManager = new PaywallManager(this.Journey, null, gameConfiguration.collections.paywalls, gameConfiguration.data.paywall, ((IEncodable) state.PaywallManager).ToJSON());
            this.Rockfall = new RockfallModule(gameConfiguration.data.rockfallPlayer, this.PaywallManager, this.BathyscapheModule.OxygenStorage, Journey);
            this.RepellerProcessor = new RepellerProcessor(
                this.Journey
                , null
                , gameConfiguration.data.repeller
                , ((IEncodable) state.RepellerProcessor).ToJSON());
        }

        /// <summary>
        /// Explicit interface member that exposes the same OfflineStatistic through the
        /// IGamingState interface type.
        /// </summary>
        IOfflineStatistic IGamingState.OfflineStatistic => this.OfflineStatistic;
        
        #endregion

        #region IEncodable implementation

        /// <summary>
        /// Writes PostInstallReported, FirstStartTime and TotalSessionTime, followed by each
        /// subsystem's own ToJSON under its key. The long times are cast to numeric JSON values and
        /// read back with AsLong on load.
        /// </summary>
        public JSONNode ToJSON() =>
            new JSONObject
            {
                 { postInstallReportedKey, PostInstallReported }
                ,{ firstStartTimeKey, (double) FirstStartTime }
                ,{ totalSessionTimeKey, (float) TotalSessionTime }
                ,{ effectProcessorKey, ((IEncodable) EffectProcessor).ToJSON() }
                ,{ artifactProcessorKey, ((IEncodable) ArtifactProcessor).ToJSON() }
                ,{ achievementProcessorKey, ((IEncodable) AchievementProcessor).ToJSON() }
                ,{ bathyscapheModuleKey, ((IEncodable) BathyscapheModule).ToJSON() }
                ,{ journeyKey, ((IEncodable) Journey).ToJSON() }
                ,{ paywallKey, ((IEncodable) PaywallManager).ToJSON() }
                ,{ questManagerKey, ((IEncodable) QuestManager).ToJSON() }
                ,{ luckyWheelKey, ((IEncodable) LuckyWheelManager).ToJSON() }
                ,{ repellerKey, ((IEncodable) RepellerProcessor).ToJSON() }
            };

        #endregion
    }
}
