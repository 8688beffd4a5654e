/*
 * Supplies the "game" key to the SafeAreaKey base component.
 */
using TorroLor.Utils.Components;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Components
{
	public class SafeAreaGameKey : SafeAreaKey
	{
		protected override string Key
		{
			get
			{
				return "game";
			}
		}
	}
}
