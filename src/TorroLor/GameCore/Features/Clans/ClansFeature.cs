/*
 * Builds the clan core at startup from a parameters file and shared icon assets, then connects it
 * to the game once the adapters arrive. InitProcess finishes synchronously. The later connection
 * is driven by the one-shot event raised in CoreDefaultsFeature.ConnectWithGame. ClanCore produces
 * and restores the save data.
 */
using TorroLor.Clans;
using TorroLor.GameCore.Features.CoreDefaults;
using TorroLor.GameCore.Features.RENRIRENFiles;
using UnityEngine;

namespace TorroLor.GameCore.Features.Clans
{
    public sealed class ClansFeature : Feature, ISaveable
    {
        private const string saveKey = "clns";
        private ClansFeatureConfig config;

        public ClanCore Core { get; private set; }

        internal ClansFeature(ClansFeatureConfig config)
            : base((int)FeaturePriority.Clans, "Clans Feature")
        {
            this.config = config;
        }

        string ISaveable.SaveKey => saveKey;

        SimpleJSON.JSONNode ISaveable.GenerateSaveData()
        {
            return Core.ToJson();
        }

        void ISaveable.PrepareFromLoad(SimpleJSON.JSONNode saveData)
        {
            Core.InitState(saveData);
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            // Both lookups rely on RENRIRENFiles and CoreDefaults being started earlier in the
            // builder's order.
            RENRIRENFilesFeature renrirenFiles = FeatureStorageUtils.RENRIRENFiles(BBGC.Features);
            CoreDefaultsFeature coreDefaults = FeatureStorageUtils.CoreDefaults(BBGC.Features);
            string paramsFileContent = renrirenFiles.TextByName(config.ParamsFileName);
            ClanParams clanParams = new ClanParams(SimpleJSON.JSON.Parse(paramsFileContent));
            ClanFullSettings settings = new ClanFullSettings(
                config.Configuration, clanParams, coreDefaults.HardCurrencyIconPack, coreDefaults.ScoreIconPack,
                coreDefaults.SubscriptionSprites);
            Core = ClanCore.Init(settings);

            // CoreDefaultsFeature clears this event after raising it once, so this handler runs at
            // most once, and only if it was added before ConnectWithGame ran.
            coreDefaults.OnGameConnectedToCore += OnGameConnected;

            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }

        private void OnGameConnected()
        {
            CoreDefaultsFeature coreDefaults = FeatureStorageUtils.CoreDefaults(BBGC.Features);
            Core.ConnectWithGame(coreDefaults.GameAdapter, coreDefaults.AnalyticsAdapter);
        }
    }
}
