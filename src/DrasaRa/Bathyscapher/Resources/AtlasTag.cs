/*
 * Tags for atlases; UI is the only member and has value zero.
 */
using UnityEngine;

namespace DrasaRa.Bathyscapher.Resources
{
	public enum AtlasTag
	{
		UI
	}
}
