using TorroLor.Ads;
using TorroLor.GameCore.AppEvents;
using TorroLor.GameCore.Features.RENRIREN;
using TorroLor.GameCore.Features.RENRIRENFiles;

namespace TorroLor.GameCore.Features.Ads
{
    /// <summary>
    /// Starts the ads networks for the device's country and shows rewarded videos through them;
    /// pause and resume reach the networks through the app events.
    /// </summary>
    public sealed class AdsFeature : Feature, IAppPauseListener, IAppResumeListener, IAppEventPriority
    {
        private AdsFeatureConfig config;
        private IAppEvents appEvents;
        private AdsManager manager;

        internal AdsFeature(IAppEvents appEvents, AdsFeatureConfig config)
            : base((int)FeaturePriority.Ads, "Ads Feature")
        {
            this.appEvents = appEvents;
            this.config = config;
        }

        int IAppEventPriority.Priority => (int)AppEventPriority.Ads;

        /// <summary>
        /// onPlatformSelected and onSuccess get the name of the network that shows the video.
        /// </summary>
        public void ShowRewarded(Block<string> onPlatformSelected, Block<string> onSuccess, Block onSkip, FailBlock onFail)
        {
            manager.ShowRewarded(onPlatformSelected, onSuccess, onSkip, onFail);
        }

        void IAppPauseListener.OnAppPaused()
        {
            manager.OnAppPaused();
        }

        void IAppResumeListener.OnAppResumed()
        {
            manager.OnAppResumed();
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            RENRIRENFilesFeature files = FeatureStorageUtils.RENRIRENFiles(BBGC.Features);
            RENRIRENFeature renriren = FeatureStorageUtils.RENRIREN(BBGC.Features);
            // An unknown country takes the defaults' "default" distribution.
            string country = renriren != null ? renriren.CurrentLocale : string.Empty;
            manager = new AdsManager(config.Settings, files.TextByName(config.ConfigName), country ?? string.Empty);

            appEvents.AddAppPauseListener(this);
            appEvents.AddAppResumeListener(this);

            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }
    }
}
