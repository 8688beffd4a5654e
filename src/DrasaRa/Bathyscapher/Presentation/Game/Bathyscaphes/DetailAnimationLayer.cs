/*
 * Animation layers given bit values 1 and 2; no member has value zero.
 */
namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
	public enum DetailAnimationLayer
	{
		Idle = 1 << 0,
		Active = 1 << 1
	}
}
