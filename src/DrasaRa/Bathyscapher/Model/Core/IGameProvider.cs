/*
 * Exposes one operation that forces the game to update its score.
 */
namespace DrasaRa.Bathyscapher.Model.Core
{
	public interface IGameProvider
	{
		void ForceUpdateScore();
	}
}
