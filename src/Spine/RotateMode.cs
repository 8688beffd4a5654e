/*
 * Rotation mode choices for path constraints: Tangent, Chain and ChainScale.
 */
namespace Spine {
	public enum RotateMode {
		Tangent, Chain, ChainScale
	}
}
