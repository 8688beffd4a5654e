/*
 * Kinds of reward handled by the lucky wheel code.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel
{
	public enum TypeReward
	{
		Sale,
		SoftPPS,
		Resource,
		Keys,
		Chest,
		HardCurrency,
		Teleport,
		Effect
	}
}
