/*
 * Atlas cache under the key "game". After the base initialization it also loads the bundle stored
 * for Scale.Undefined, if there is one. It also treats assets under the unscaled path as atlas
 * assets, on top of the ones the base accepts.
 */
using TorroLor.Bundler;
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using System.Collections;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Resources
{
	public class GameResourceCache : BaseAtlasCache
	{
		public const string key = "game";
		[SerializeField]
		private string unscaledPath = "Assets/Atlases/Unscaled";
		
		protected override string Key
		{
			get
			{
				return key;
			}
		}

		protected override IEnumerator InitializeAsync()
		{
			yield return base.InitializeAsync();

			BundleInfo info = Storage.GetBundleInfoForScale(Scale.Undefined);
			if (info == null) { yield break; }
			yield return LoadBundle(info);
		}

		protected override bool IsAtlasAsset(string assetName)
		{
			if (base.IsAtlasAsset(assetName)) { return true; }
			// The prefix test ignores case, so "assets/atlases/unscaled/x" matches too.
			if (assetName.StartsWith(unscaledPath, System.StringComparison.InvariantCultureIgnoreCase)) { return true; }

			return false;
		}
	}
}
