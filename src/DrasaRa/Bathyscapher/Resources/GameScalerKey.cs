/*
 * Supplies the "game" key to the ScalerKey base.
 */
using TorroLor.GameCore.Graphic;

namespace DrasaRa.Bathyscapher.Resources
{
	public class GameScalerKey : ScalerKey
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
