/*
 * Names each sound effect the audio code can request. No member has an explicit value, so each
 * one's number follows its declaration order, starting at zero.
 */
namespace DrasaRa.Bathyscapher.Audio
{
	public enum TypesOfSound
	{
		RockfallHit, 
		PumpingScreenHose, 
		PumpingScreenPumpAir, 
		OxygenAlert, 
		DownLoader, 
		Morzianka, 
		TapBirgResource, 
		SellResource, 
		OpeningHold, 
		OpeningKeyhole, 
		BoxDamage, 
		LuckyWheelClick, 
		Bubbles, 
		Bubble, 
		Tap,
		ResourceIsNotSelected,
		MorziankaSOS,
		MorziankaDashAndDot,
		OpeningDetailsStore,
		ResourceIsTaken,
		InstallingDetail,
		BathyscapheConstruction
	}
}
