/*
 * After app initialization, clears the cached ocean bundle for each ocean index except the current
 * location. The loop starts at 1, so index 0 is never cleared. The bound is the ocean count from
 * the game configuration, and the same index selects the bundle info; for example, with a count of
 * 4 and location 2, indexes 1 and 3 are cleared.
 */
using TorroLor.Bundler;
using DrasaRa.Bathyscapher.Presentation;
using UnityEngine;
using UniRx;
using Zenject;

namespace DrasaRa.Bathyscapher
{
	public class BundlerCleaner : MonoBehaviour
	{
		private BundlerManager bundler;
		private BundleConfiguration oceanBundleConfig;

		[Inject]
		private void Inject(AppController appController, BundlerManager bundler, IBundleConfiguration bundleConfig)
		{
			this.bundler = bundler;
			oceanBundleConfig = bundleConfig.OceanConfiguration;
			appController
				.OnInitalizeComplete
				.Subscribe(OnInitalizeComplete)
				.AddTo(this);
		}

		private void OnInitalizeComplete(AppController appController)
		{
			var gameController = appController.GameController;
			var oceanContainer = gameController.Configuration.collections.oceans;
			var locationId = gameController.GamingManager.State.Journey.LevelProcessor.MetaLevel.LocationId;
			
			for (int i = 1; i < oceanContainer.Count; i++)
			{
				var info = oceanBundleConfig[i];
				if (i != locationId)
				{
					bundler.ClearBundleCache(info);
				}
			}
		}
	}
}
