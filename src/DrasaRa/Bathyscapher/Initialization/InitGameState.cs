/*
 * Result of game initialization: Undefined is the zero default, and two separate codes cover cache
 * failures.
 */
namespace DrasaRa.Bathyscapher.Initialization
{
	public enum InitGameState
	{
		Undefined = 0,
		Success = 1,
		BundlerCacheError = 2,
		GameCacheError = 3,
	}
}
