/*
 * Screen kinds passed to IScreenHub to resolve a Screen, covering shop, storm, tutorial, map,
 * repeller and rocket screens among others.
 */
namespace DrasaRa.Bathyscapher.ViewModel.UI.Screens
{
	public enum ScreenType
	{
		Landing,
		Store,
		Hold,
		ChestReward,
		OxygenPumping,
		LuckyWheel,
		Shop,
		Artifacts,
		ShipsWheel,
		StormHelp,
		StormBegan,
		StormEnded,
		StormTow,
		NewLocation,
		Statistic,
		OdometerReset,
		LuckyBonus,
		BathyscapheOffer,
		Subscription,
		TutorialMessage,
		TutorialPointer,
		IOSPushNotifications,
		Map,
		ProgressNotPreserved,
		PurchaseOfResources,
		TutorialNewBathyscapheGift,
		Repeller,
		Rocket
	}
}
