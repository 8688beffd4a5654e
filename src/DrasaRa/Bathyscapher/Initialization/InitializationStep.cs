/*
 * Immutable result of one game initialization run; only Success counts as success, so every other
 * state is a fail.
 */
using TorroLor.Bundler;

namespace DrasaRa.Bathyscapher.Initialization
{
	public class InitializationStep
	{
		public readonly InitGameState state;

		public InitializationStep(InitGameState state)
		{
			this.state = state;
		}
		
		public bool IsSuccess
		{
			get
			{
				return state == InitGameState.Success;
			}
		}

		public bool IsFail
		{
			get
			{
				return !IsSuccess;
			}
		}
	}
}
