/*
 * Clan event kinds: Undefined is zero and Battle is one.
 */
namespace TorroLor.Clans.Events
{
	public enum EventType
	{
		Undefined = 0,
		Battle = 1
	}
}
