/*
 * Loads the texture of an atlas page from a path and unloads textures.
 */
namespace Spine {
	public interface TextureLoader {
		void Load (AtlasPage page, string path);
		void Unload (object texture);
	}
}
