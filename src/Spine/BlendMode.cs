/*
 * Blend modes for drawing: normal, additive, multiply and screen.
 */
namespace Spine {
	public enum BlendMode {
		Normal, Additive, Multiply, Screen
	}
}
