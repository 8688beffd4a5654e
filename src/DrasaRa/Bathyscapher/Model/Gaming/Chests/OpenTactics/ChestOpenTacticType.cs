/*
 * Names the tactics that can be chosen for opening a chest.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.Chests.OpenTactics
{
	public enum ChestOpenTacticType
	{
		Fair,
		Probabilistic,
		AlwaysOpened
	}
}
