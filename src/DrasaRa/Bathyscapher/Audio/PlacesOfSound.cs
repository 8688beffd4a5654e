/*
 * Lists the two places a sound can belong to: UI or Ocean.
 */
namespace DrasaRa.Bathyscapher.Audio
{
	public enum PlacesOfSound
	{
		UI,
		Ocean
	}
}
