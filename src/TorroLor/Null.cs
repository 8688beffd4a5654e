/*
 * Sealed class with only a private constructor, so code elsewhere cannot create instances of it.
 */
using UnityEngine;

namespace TorroLor
{
	public sealed class Null
	{
		Null()
		{
		}

	}
}
