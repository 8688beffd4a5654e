/*
 * Parses the ads JSON config into per-country Distribution entries and one module object per
 * supported network. It then answers which distribution applies to a country and which modules
 * that distribution may use. AdsManager builds it once from the parsed config, asks for the
 * country's distribution and passes that result straight back here to get the modules to activate.
 */
using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using SimpleJSON;

namespace TorroLor.Ads
{
    internal class AdsDefaults
    {
#region Private fields

        /// <summary>
        /// Key of the fallback entry in the distribution map; stored keys are lowercased, so the
        /// JSON key may use any case.
        /// </summary>
        private const string defaultDistibutionKey = "default";

        internal const string unityAdsKey      = "unity";
        internal const string applovinAdsKey   = "applovin";
        internal const string facebookAdsKey   = "facebook";

        [NotNull] private readonly Dictionary<string, Distribution> distributionByCountry = new Dictionary<string, Distribution>();
        [NotNull] private readonly List<AdsNetModule>               modules               = new List<AdsNetModule>();

#endregion

        internal AdsDefaults([NotNull] JSONNode node, [NotNull] AdsSettings settings)
        {
            var distributionNode = node["distribution"];
            foreach (var pair in distributionNode.ChildsWithKeys)
            {
                // Keys are lowercased here and in GetDistribution so lookups ignore case; two JSON
                // keys differing only in case leave the later one.
                distributionByCountry[pair.Key.ToLowerInvariant()] = new Distribution(pair.Value);
            }

            // The order of this list is the order GetModulesForDistribution returns modules in; a
            // network missing from the config still gets a module, but a disabled one.
            modules.Add(new UnityAdsNetModule(node[unityAdsKey]));
            modules.Add(new ApplovinAds.ApplovinAdsNetModule(node[applovinAdsKey], settings.ApplovinKey));
            modules.Add(new FacebookdAdsNetModule(node[facebookAdsKey]));
        }

        [CanBeNull]
        internal Distribution GetDistribution([NotNull] string country)
        {
            country = country.ToLowerInvariant();

            distributionByCountry.TryGetValue(country, out var distribution);
            // A miss on the default key ends the recursion, so a lookup takes at most two steps:
            // "FR" tries "fr", then "default", then returns null.
            if (distribution == null && string.Equals(country, defaultDistibutionKey))
            {
                return null;
            }

            return distribution ?? GetDistribution(defaultDistibutionKey);
        }

        [NotNull]
        internal List<AdsNetModule> GetModulesForDistribution([CanBeNull] Distribution distribution)
        {
            var result = new List<AdsNetModule>();
            if (distribution != null)
            {
                foreach (var module in modules)
                {
                    // Only enabled modules whose priority in this distribution is non-negative are
                    // kept; a null distribution yields an empty list.
                    if (module == null || module.enabled == false)
                    {
                        continue;
                    }

                    if (distribution.IsModuleAvailable(module.name) == false)
                    {
                        continue;
                    }

                    result.Add(module);
                }
            }

            return result;
        }
    }
}
