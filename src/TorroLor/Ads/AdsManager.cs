using System.Collections.Generic;

using JetBrains.Annotations;

using TorroLor.Ads.ApplovinAds;

using SimpleJSON;

namespace TorroLor.Ads
{
    /// <summary>
    /// Used for manage different networks.
    /// <para>Ads acquiring and shows is making automatically by calls ShowRewarded method.</para>
    /// </summary>
    public class AdsManager
    {
        [NotNull] private readonly AdsDefaults defaults;

        [CanBeNull] private          Distribution distribution;
        [NotNull]  private readonly  Dictionary<string, AdsNetModule> modulesByName = new Dictionary<string, AdsNetModule>();
        [NotNull]  private readonly List<string> nameBuffer = new List<string>();


        [UsedImplicitly]
        public AdsManager([NotNull] AdsSettings settings, [NotNull] string defaultsConfig, [NotNull] string country)
        {
            var node = JSON.Parse(defaultsConfig);
            defaults = new AdsDefaults(node, settings);

            distribution = defaults.GetDistribution(country);
            var modules = defaults.GetModulesForDistribution(distribution);
            if (modules != null)
            {
                foreach (var module in modules)
                {
                    if (module != null)
                    {
                        // Modules are keyed by name so ShowRewarded can map prioritized names back
                        // to modules.
                        modulesByName[module.name] = module;
                    }
                }
            }

            ActivateModules(modules);
        }

        private void ActivateModules([CanBeNull] List<AdsNetModule> modules)
        {
            if (modules == null)
            {
                return;
            }

            foreach (var module in modules)
            {
                module?.Activate();
            }
        }

        /// <summary>
        /// Show rewarded ads with ads modules in quality order. As soon as ready modules find, show ads.
        /// </summary>
        /// <param name="onPlatformSelected">Invokes, when platform of ads selected and ads is ready to show.</param>
        /// <param name="onSuccess">Invokes, when ads successfuly watched.</param>
        /// <param name="onSkip">Invokes, when ads was skipped.</param>
        /// <param name="onFail">Invokes, when ads show was failed.</param>
        public void ShowRewarded([CanBeNull] Block<string> onPlatformSelected, [NotNull] Block<string> onSuccess, [NotNull] Block onSkip, [NotNull] FailBlock onFail)
        {
            // With no distribution nothing was activated, so the request fails at once with code
            // -1.
            if (distribution == null)
            {
                DelegateUtils.SafeInvoke(onFail, -1L, "No distribution for show");
                return;
            }

            // Reorders nameBuffer by randomized weight each call, so the chosen network varies
            // between shows.
            distribution.PrioritizeAds(nameBuffer);
            foreach (var platformName in nameBuffer)
            {
                var module = GetModuleByName(platformName);
                // The first network in priority order that has an ad ready wins; later ones are
                // not tried.
                if (module != null && module.IsRewardedAvailable)
                {
                    DelegateUtils.SafeInvoke(onPlatformSelected, platformName);
                    // Wraps onSuccess so the caller learns which network delivered the reward.
                    module.ShowRewarded(() => DelegateUtils.SafeInvoke(onSuccess, platformName), onSkip, onFail);
                    return;
                }
            }

            // Code -2 means no allowed network had an ad ready.
            DelegateUtils.SafeInvoke(onFail, -2L, "No ads for show");
        }

        /// <summary>
        /// Only activated modules are in modulesByName, so disabled networks never see lifecycle
        /// calls.
        /// </summary>
        internal void OnAppPaused()
        {
            foreach (var module in modulesByName.Values)
            {
                module.OnAppPaused();
            }
        }

        internal void OnAppResumed()
        {
            foreach (var module in modulesByName.Values)
            {
                module.OnAppResumed();
            }
        }

        [CanBeNull]
        private AdsNetModule GetModuleByName([NotNull] string name)
        {
            modulesByName.TryGetValue(name, out var result);
            return result;
        }
    }
}
