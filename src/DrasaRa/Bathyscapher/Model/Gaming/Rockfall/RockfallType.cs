/*
 * Rockfall variants: a standard kind and a hard kind.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.Rockfall
{
	public enum RockfallType
	{
		Standart,
		Hard
	}
}
