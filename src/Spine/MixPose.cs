/*
 * Mix pose choices: Setup, Current and CurrentLayered.
 */
namespace Spine {
	public enum MixPose {
		Setup, Current, CurrentLayered
	}
}
