/*
 * Holds default text assets set in the inspector and returns the first whose name matches exactly,
 * skipping null slots and returning null when none match.
 */
using UnityEngine;

namespace TorroLor.GameCore.Features.RENRIRENFiles
{
	[System.Serializable]
	public class RENRIRENFilesFeatureConfig : FeatureConfig
	{
		[SerializeField]
		private TextAsset[] defaultAssets;
		
		internal TextAsset AssetByName(string name)
		{
			foreach (var item in defaultAssets)
			{
				if (item == null)
				{
					continue;
				}
				if (item.name.Equals(name))
				{
					return item;
				}
			}
			return null;
		}
	}
}
