/*
 * Exposes a renderer object typed as a plain object.
 */
namespace Spine {
	public interface IHasRendererObject {
		object RendererObject { get; }
	}
}
