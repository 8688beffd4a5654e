/*
 * Priorities for app events: Chronometer and Save are negative, which places them below Game at
 * zero.
 */
namespace TorroLor.GameCore.AppEvents
{
	public enum AppEventPriority
	{
		Chronometer = -10,
		Save = -9,

		Game = 0,

		CoreDefault = 1,
		Ads = 2
	}
}
