/*
 * Builds the referral terms once, when the storage starts the feature, and Referals is null before
 * that. The RENRIRENFiles feature is used without a null check, so it has to be in the storage.
 */
using TorroLor.GameCore.Features.RENRIRENFiles;

namespace TorroLor.GameCore.Features.Referals
{
    /// <summary>
    /// Reads the referral terms from the RENRIREN files at start.
    /// </summary>
    public sealed class ReferalsFeature : Feature
    {
        private ReferalsFeatureConfig config;

        internal ReferalsFeature(ReferalsFeatureConfig config)
            : base((int)FeaturePriority.Referals, "Referals Feature")
        {
            this.config = config;
        }

        public ReferalsParams Referals { get; private set; }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            RENRIRENFilesFeature files = FeatureStorageUtils.RENRIRENFiles(BBGC.Features);
            // If parsing yields null, ReferalsParams reports an InviteReward of 0.
            Referals = new ReferalsParams(SimpleJSON.JSON.Parse(files.TextByName(config.ParamsFileName)));
            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }
    }
}
