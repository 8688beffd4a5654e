/*
 * Advances an object by the time step dt on each tick.
 */
namespace DrasaRa.Bathyscapher.Model
{
	public interface ITickable
	{
		void Tick(float dt);
	}
}
