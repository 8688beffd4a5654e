/*
 * Contract for an achievement that exposes a numeric id and a name.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.Achievements
{
	public interface IAchievement
	{
		int Id { get; }
		string Name { get; }
	}
}
