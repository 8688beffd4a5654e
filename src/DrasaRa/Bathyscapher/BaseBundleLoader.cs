/*
 * Loads every asset bundle in the common configuration, one after another in a coroutine, then
 * calls the callback. A null list calls back at once. Null entries and failed loads are skipped,
 * so the callback runs however many loads fail.
 */
using TorroLor.Bundler;
using DrasaRa.Bathyscapher.Presentation;
using System;
using System.Collections;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher
{
	public class BaseBundleLoader : MonoBehaviour
	{
		private BundlerManager bundler;
		private BundleConfiguration commonBundleConfig;

		[Inject]
		private void Init(BundlerManager bundler, IBundleConfiguration bundleConfig)
		{
			this.bundler = bundler;
			commonBundleConfig = bundleConfig.CommonConfiguration;
		}

		public void LoadBaseBundles(Action onFinish)
		{
			StartCoroutine(LoadCommonBundle(onFinish));
		}

		private IEnumerator LoadCommonBundle(Action onFinish)
		{
			var infos = commonBundleConfig.AllBundleInfo;
			if (infos == null)
			{
				onFinish?.Invoke();
				yield break;
			}

			foreach (var info in infos)
			{
				if (info == null)
				{
					continue;
				}

				var request = bundler.LoadAssetBundleAsync(info);
				// Waiting on each request keeps the loads strictly one at a time.
				yield return request.Load();
				if (request.IsFailed)
				{
					continue;
				}
			}

			onFinish?.Invoke();
		}
	}
}
