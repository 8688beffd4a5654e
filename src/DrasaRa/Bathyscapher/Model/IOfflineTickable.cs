/*
 * Advances an object by the elapsed time dt while the game is offline.
 */
namespace DrasaRa.Bathyscapher.Model
{
	public interface IOfflineTickable
	{
		void OfflineTick(float dt);
	}
}
