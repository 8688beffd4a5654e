/*
 * Kinds of short in-game message, such as rockfall or new resource.
 */
namespace DrasaRa.Bathyscapher.Model.Messaging
{
	public enum ShortMessageType
	{
		Rockfall,
		NewResource,
		NewFlag,
		AdsArtifact,
		CraftDetail,
		LicenceDetail,
		CraftBathyscaphe,
		LicenseBathyscaphe
	}
}
