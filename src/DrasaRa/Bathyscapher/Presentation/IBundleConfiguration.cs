/*
 * Holds one bundle configuration for each content group: ocean, bathyscaphe, common, big Spine
 * scenes, big sprites and tutorial.
 */
using TorroLor.Bundler;

namespace DrasaRa.Bathyscapher.Presentation
{
	public interface IBundleConfiguration
	{
		BundleConfiguration OceanConfiguration { get; }
		BundleConfiguration BathyscapheConfiguration { get; }
		BundleConfiguration CommonConfiguration { get; }
		BundleConfiguration BigSpineScenesConfiguration { get; }
		BundleConfiguration BigSpritesConfiguration { get; }
		BundleConfiguration TutorialConfiguration { get; }
	}
}
