namespace TorroLor.GameCore.Features.Localization
{
    /// <summary>
    /// Gives the framework's own texts (alerts of the features) through the configured localizator.
    /// </summary>
    public sealed class LocalizationFeature : Feature
    {
        private LocalizationFeatureConfig config;

        internal LocalizationFeature(LocalizationFeatureConfig config)
            : base((int)FeaturePriority.Localization, "Localization Feature")
        {
            this.config = config;
        }

        /// <summary>
        /// Without a localizator in the config the key itself is returned.
        /// </summary>
        public string Get(string key)
        {
            var localizator = config != null ? config.Localizator : null;
            return localizator != null ? localizator.Get(key) : key;
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }
    }
}
