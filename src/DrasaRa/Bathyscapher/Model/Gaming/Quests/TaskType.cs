/*
 * Quest task kinds, each pinned to an explicit number from 1 to 14.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{
	public enum TaskType
	{
		/// <summary>
		/// Numbering starts at 1, so the default value zero names no task.
		/// </summary>
		MakeDetail = 1,
		BreakBoxes = 2,
		UseBooster = 3,
		UseAdsEffects = 4,
		ScrollLuckyWheel = 5,
		TakeDailyBonus = 6,
		SwimMiles = 7,
		OpenChests = 8,
		ArriveToLocation = 9,
		ShareBathyscaphe = 10,
		DodgeRocks = 11,
        MakeBathyscaphe = 12,
        CollectResource = 13,
        CollectFlags = 14
	}
}
