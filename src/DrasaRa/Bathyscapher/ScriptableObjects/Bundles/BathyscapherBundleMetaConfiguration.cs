/*
 * Aggregates six bundle configurations: ocean, bathyscaphes, common, big Spine scenes, big sprites
 * and tutorial. It builds the full bundle list and the force-cached subset by walking the
 * configurations in that fixed order. It also exposes each configuration through a read-only
 * property and routes a JSON patch to each one by key.
 */
using System.Collections;
using System.Collections.Generic;
using TorroLor;
using TorroLor.Bundler;
using DrasaRa.Bathyscapher.Presentation;
using UnityEngine;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.ScriptableObjects.Bundles
{
  public class BathyscapherBundleMetaConfiguration : BundleMetaConfiguration, IBundleConfiguration
  {
    [SerializeField]
    private BundleConfiguration oceanConfiguration;
    [SerializeField]
    private BundleConfiguration bathyscapheConfiguration;
    [SerializeField]
    private BundleConfiguration commonConfiguration;
    [SerializeField]
    private BundleConfiguration bigSpineScenesConfiguration;
    [SerializeField]
    private BundleConfiguration bigSpritesConfiguration;
    [SerializeField]
    private BundleConfiguration tutorialConfiguration;

    /// <summary>
    /// Concatenates without removing duplicates, so a bundle listed in two configurations appears
    /// twice. The list order follows the configuration order above, and callers that depend on the
    /// order see ocean bundles first and tutorial bundles last.
    /// </summary>
    public override List<BundleInfo> GenerateAllBundleInfoList()
    {
      List<BundleInfo> bundleInfos = new List<BundleInfo>();
      bundleInfos.AddRange(oceanConfiguration.AllBundleInfo);
      bundleInfos.AddRange(bathyscapheConfiguration.AllBundleInfo);
      bundleInfos.AddRange(commonConfiguration.AllBundleInfo);
      bundleInfos.AddRange(bigSpineScenesConfiguration.AllBundleInfo);
      bundleInfos.AddRange(bigSpritesConfiguration.AllBundleInfo);
      bundleInfos.AddRange(tutorialConfiguration.AllBundleInfo);

      return bundleInfos;
    }

    public override List<BundleInfo> GenerateBundleInfoToCacheList()
    {
      List<BundleInfo> bundleInfos = new List<BundleInfo>();
      // Only bundles whose IsForceCached flag is set go into the result, in the same configuration
      // order as the full list.
      FindBundlesToCache(oceanConfiguration.AllBundleInfo, bundleInfos);
      FindBundlesToCache(bathyscapheConfiguration.AllBundleInfo, bundleInfos);
      FindBundlesToCache(commonConfiguration.AllBundleInfo, bundleInfos);
      FindBundlesToCache(bigSpineScenesConfiguration.AllBundleInfo, bundleInfos);
      FindBundlesToCache(bigSpritesConfiguration.AllBundleInfo, bundleInfos);
      FindBundlesToCache(tutorialConfiguration.AllBundleInfo, bundleInfos);

      return bundleInfos;
    }

    public BundleConfiguration OceanConfiguration
    {
      get
      {
        return oceanConfiguration;
      }
    }

    public BundleConfiguration BathyscapheConfiguration
    {
      get
      {
        return bathyscapheConfiguration;
      }
    }

    public BundleConfiguration CommonConfiguration
    {
      get
      {
        return commonConfiguration;
      }
    }

    public BundleConfiguration BigSpineScenesConfiguration
    {
      get
      {
        return bigSpineScenesConfiguration;
      }
    }

    public BundleConfiguration BigSpritesConfiguration
    {
      get
      {
        return bigSpritesConfiguration;
      }
    }

    public BundleConfiguration TutorialConfiguration
    {
      get
      {
        return tutorialConfiguration;
      }
    }

    /// <summary>
    /// A null patch is ignored. Otherwise each configuration is patched with the child node under
    /// its own key, so ocean reads node["ocean"] and the bathyscaphe configuration reads
    /// node["bathyscaphes"]. Whatever the indexer returns for a missing key is passed on unchanged.
    /// </summary>
    public override void ApplyPatch(JSONNode node)
    {
      if (node == null)
      {
        return;
      }

      ApplyPatch(oceanConfiguration, node["ocean"]);
      ApplyPatch(bathyscapheConfiguration, node["bathyscaphes"]);
      ApplyPatch(commonConfiguration, node["common"]);
      ApplyPatch(bigSpineScenesConfiguration, node["big_spines"]);
      ApplyPatch(bigSpritesConfiguration, node["big_sprites"]);
      ApplyPatch(tutorialConfiguration, node["tutorial"]);
    }

    private void FindBundlesToCache(IEnumerable<BundleInfo> bundles, List<BundleInfo> resultList)
    {
      // A null bundle list adds nothing to resultList. Otherwise bundles are appended in their
      // enumeration order.
      if (bundles == null)
      {
        return;
      }

      foreach (var bundle in bundles)
      {
        if (bundle.IsForceCached)
        {
          resultList.Add(bundle);
        }
      }
    }
  }
}
