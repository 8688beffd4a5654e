/*
 * Holds the game core features, finds them by type and starts them one after another.
 * FeatureStorageBuilder creates each feature from the core config, skipping optional ones whose
 * config is missing or disabled, and hands the list to FeatureStorage. Initialize walks the stored
 * array by index, starting each feature only after the previous one reports success, and stops at
 * the first failure. Lookups return the first feature of the requested type or null, so callers
 * must handle features that were never added. Initialization runs at most once at a time and can
 * be retried after a failure.
 */
using System;
using System.Collections.Generic;
using TorroLor.GameCore.AppEvents;
using TorroLor.GameCore.Exceptions;
using TorroLor.GameCore.Features.Alerts;
using TorroLor.GameCore.Features.BackPress;
using TorroLor.GameCore.Features.Chronometer;
using TorroLor.GameCore.Features.CoreDefaults;
using TorroLor.GameCore.Features.Emulator;
using TorroLor.GameCore.Features.GameServer;
using TorroLor.GameCore.Features.GDPR;
using TorroLor.GameCore.Features.JellyB;
using TorroLor.GameCore.Features.Localization;
using TorroLor.GameCore.Features.Notifications;
using TorroLor.GameCore.Features.Rate;
using TorroLor.GameCore.Features.Referals;
using TorroLor.GameCore.Features.RENRIREN;
using TorroLor.GameCore.Features.RENRIRENFiles;
using TorroLor.GameCore.Features.Clans;
using TorroLor.GameCore.Features.Save;
using TorroLor.GameCore.Features.AppUpdate;
using TorroLor.GameCore.Features.Ads;
using TorroLor.GameCore.Features.BBGames;

namespace TorroLor.GameCore.Features
{
    public sealed class FeatureStorage
    {
        /// <summary>
        /// The state moves from NotInitialized to Initializing to Initialized, or back to
        /// NotInitialized on failure.
        /// </summary>
        private InitializeState initState;
        private Feature[]       features;

        internal FeatureStorage(Feature[] features)
        {
            if (features == null)
            {
                // A null input gives an empty storage, where every lookup returns null and
                // Initialize succeeds at once.
                this.features = new Feature[0];
            }
            else
            {
                // The array is copied, so later changes to the caller's array do not change which
                // features are stored.
                this.features = new Feature[features.Length];
                features.CopyTo(this.features, 0);
                Array.Sort(features);
            }
        }

        internal IEnumerable<Feature> AllFeatures => features;

        /// <summary>
        /// A linear scan returns the first feature that is a TFeature, including a subclass, or
        /// null when none matches or the storage is empty.
        /// </summary>
        public TFeature GetFeature<TFeature>()
            where TFeature : Feature
        {
            if (features == null || features.Length == 0)
                return null;

            TFeature result = null;
            var len = features.Length;
            for (var i = 0; i < len; i++)
            {
                result = features[i] as TFeature;
                if (result != null)
                    break;
            }
            return result;
        }

        internal void Initialize(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            // A call made while initializing or after success returns without invoking either
            // callback.
            if (initState != InitializeState.NotInitialized)
                return;

            initState = InitializeState.Initializing;
            // onFail is wrapped so the state resets before the caller's callback runs.
            InitializeFeature(0, initData, onSuccess, (c, m) =>
            {
                OnInitializeFailed(c, m, onFail);
            });
        }

        /// <summary>
        /// The recursion runs through the success callback: feature i+1 starts only inside feature
        /// i's onSuccess. With three features, indexes 0, 1 and 2 start in turn and index 3 ends
        /// the chain. On failure onFail is passed straight through, and the remaining features
        /// never start.
        /// </summary>
        private void InitializeFeature(int featureIndex, FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            if (featureIndex >= features.Length)
            {
                initState = InitializeState.Initialized;
                DelegateUtils.SafeInvoke(onSuccess);
            }
            else
            {
                var f = features[featureIndex];
                f.Initialize(initData, () =>
                {
                    InitializeFeature(featureIndex + 1, initData, onSuccess, onFail);
                }, onFail);
            }
        }

        private void OnInitializeFailed(long errorCode, string errorMessage, FailBlock onFail)
        {
            // Resetting to NotInitialized allows Initialize to be called again, and the new
            // attempt restarts from the first feature.
            initState = InitializeState.NotInitialized;
            DelegateUtils.SafeInvoke(onFail, errorCode, errorMessage);
        }
    }

    /// <summary>
    /// Shortcut extension methods; each returns null when that feature was not added, for example
    /// because its config is disabled.
    /// </summary>
    public static class FeatureStorageUtils
    {
        public static ChronometerFeature Chronometer(this FeatureStorage storage)
        {
            return storage.GetFeature<ChronometerFeature>();
        }
        public static GameServerFeature GameServer(this FeatureStorage storage)
        {
            return storage.GetFeature<GameServerFeature>();
        }
        public static ClansFeature Clans(this FeatureStorage storage)
        {
            return storage.GetFeature<ClansFeature>();
        }
        public static RENRIRENFeature RENRIREN(this FeatureStorage storage)
        {
            return storage.GetFeature<RENRIRENFeature>();
        }
        public static RENRIRENFilesFeature RENRIRENFiles(this FeatureStorage storage)
        {
            return storage.GetFeature<RENRIRENFilesFeature>();
        }
        public static AlertsFeature Alerts(this FeatureStorage storage)
        {
            return storage.GetFeature<AlertsFeature>();
        }
        public static LocalizationFeature Localization(this FeatureStorage storage)
        {
            return storage.GetFeature<LocalizationFeature>();
        }
        public static BackPressFeature BackPress(this FeatureStorage storage)
        {
            return storage.GetFeature<BackPressFeature>();
        }
        public static CoreDefaultsFeature CoreDefaults(this FeatureStorage storage)
        {
            return storage.GetFeature<CoreDefaultsFeature>();
        }
    }

    internal class FeatureStorageBuilder
    {
        private GCConfig       config;
        private IAppEvents appEvents;

        internal FeatureStorageBuilder(GCConfig config, IAppEvents appEvents)
        {
            this.config = config;
            this.appEvents = appEvents;
        }

        internal FeatureStorage Build()
        {
            // Without a config nothing can be built, so this throws instead of returning an empty
            // storage.
            if (config == null)
                throw new NoGameCoreConfigException("Set the GCSettings to GCBehaviour object.");

            // The order of this list is the start order. Later features look up earlier ones
            // (CoreDefaults needs Chronometer and RENRIRENFiles, Clans needs CoreDefaults and
            // RENRIRENFiles, Emulator needs Alerts and Localization), so moving a line can break
            // startup.
            var features = new List<Feature>();
            /*core*/AddLocalizationFeature(features);
            /*core*/AddJellyBFeature(features);
            /*core*/AddAlertsFeature(features);
            /*core*/AddNotificationsFeature(features);
            /*core*/AddBackPressFeature(features);
            /*core*/AddEmulatorFeature(features);
            /*core*/AddChronometerFeature(features);
            /*core*/AddRENRIRENFeature(features);
            /*core*/AddRENRIRENFilesFeature(features);
            /*plugin core*/AddCoreDefaultsFeature(features);
            /*plugin core*/AddGDPRFeature(features);
            /*plugin core*/AddAppUpdateFeature(features);
            /*plugin core*/AddRateFeature(features);
            /*plugin core*/AddPurchasesFeature(features);
            /*plugin core*/AddReferalsFeature(features);
            /*plugin core*/AddGameServerFeature(features);
            /*plugin core*/AddBBGamesFeature(features);
            /*plugin core*/AddClansFeature(features);
            /*core*/AddSaveFeature(features);
            // ToArray passes a snapshot, which FeatureStorage copies again.
            return new FeatureStorage(features.ToArray());
        }

        private void AddLocalizationFeature(List<Feature> features)
        {
            var cfg = config.Localization;
            features.Add(new LocalizationFeature(cfg));
        }

        private void AddJellyBFeature(List<Feature> features)
        {
            features.Add(new JellyBFeature());
        }

        private void AddAlertsFeature(List<Feature> features)
        {
            features.Add(new AlertsFeature(config.Alerts));
        }

        private void AddNotificationsFeature(List<Feature> features)
        {
            features.Add(new NotificationsFeature());
        }

        private void AddBackPressFeature(List<Feature> features)
        {
            features.Add(new BackPressFeature());
        }

        private void AddEmulatorFeature(List<Feature> features)
        {
            features.Add(new EmulatorFeature());
        }

        /// <summary>
        /// This feature is added only when its config exists and is enabled; the same rule applies
        /// to RENRIREN, RENRIRENFiles, AppUpdate, Ads, Referals, GameServer and Clans.
        /// </summary>
        private void AddChronometerFeature(List<Feature> features)
        {
            var cfg = config.Chronometer;
            if (cfg != null && cfg.Enabled)
                features.Add(new ChronometerFeature(cfg, appEvents));
        }

        private void AddRENRIRENFeature(List<Feature> features)
        {
            var cfg = config.RENRIREN;
            if (cfg != null && cfg.Enabled)
                features.Add(new RENRIRENFeature(cfg));
        }

        private void AddRENRIRENFilesFeature(List<Feature> features)
        {
            var cfg = config.RENRIRENFiles;
            if (cfg != null && cfg.Enabled)
                features.Add(new RENRIRENFilesFeature(cfg));
        }

        private void AddCoreDefaultsFeature(List<Feature> features)
        {
            // Added without a check, like Localization, JellyB, Alerts, Notifications, BackPress,
            // Emulator, GDPR, Rate and Save; the config value is passed on as it is.
            features.Add(new CoreDefaultsFeature(config.CoreDefaults, appEvents));
        }

        private void AddGDPRFeature(List<Feature> features)
        {
            features.Add(new GDPRFeature(config.GDPR));
        }

        private void AddAppUpdateFeature(List<Feature> features)
        {
            var cfg = config.AppUpdate;
            if (cfg != null && cfg.Enabled)
            {
                features.Add(new AppUpdateFeature());
            }
        }

        private void AddRateFeature(List<Feature> features)
        {
            features.Add(new RateFeature(config.Rate));
        }

        private void AddPurchasesFeature(List<Feature> features)
        {
            var cfg = config.Ads;
            if (cfg != null && cfg.Enabled)
            {
                features.Add(new AdsFeature(appEvents, cfg));
            }
        }

        private void AddReferalsFeature(List<Feature> features)
        {
            var cfg = config.Referals;
            if (cfg != null && cfg.Enabled)
            {
                features.Add(new ReferalsFeature(cfg));
            }
        }

        private void AddGameServerFeature(List<Feature> features)
        {
            var cfg = config.GameServer;
            if (cfg != null && cfg.Enabled)
            {
                features.Add(new GameServerFeature(cfg));
            }
        }

        private void AddBBGamesFeature(List<Feature> features)
        {
            var cfg = config.BBGames;
            // Only a null config leaves this feature out; there is no Enabled check.
            if (cfg != null)
            {
                features.Add(new BBGamesFeature(cfg.DataUrl));
            }
        }
        private void AddClansFeature(List<Feature> features)
        {
            var cfg = config.Clans;
            if (cfg != null && cfg.Enabled)
            {
                features.Add(new ClansFeature(cfg));
            }
        }

        private void AddSaveFeature(List<Feature> features)
        {
            // Save is added last, so it starts after every other feature.
            features.Add(new SaveFeature(appEvents, config.Save));
        }
    }
}
