using TorroLor;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Ads;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;

namespace DrasaRa.Bathyscapher.Model.Advertisement
{
	/// <summary>
	/// Shows rewarded videos through the Ads feature and reports them to analytics. A subscription
	/// with WITHOUT_ADS gives the reward at once, without a video.
	/// </summary>
	public class AdvertisementManager : IAdvertisementProvider
	{
		/// <summary>
		/// The code AdsManager fails with when no network has a video ready.
		/// </summary>
		private const long noAdsErrorCode = -2L;

		private GameController gameController;

		public AdvertisementManager(GameController gameController)
		{
			this.gameController = gameController;
		}

		public void ShowRewardedVideo(AnalyticsManager.AdsSource source, Block onSuccess, Block onCancel, FailBlock onFail)
		{
			if (gameController.ShopingManager.State.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.WITHOUT_ADS))
			{
				onSuccess.SafeInvoke();
				return;
			}

			AnalyticsManager.Instance.RequestAdsView(source);
			BBGC.Features.GetFeature<AdsFeature>().ShowRewarded(
				platform => AnalyticsManager.Instance.StartAdsView(platform),
				platform =>
				{
					AnalyticsManager.Instance.AdsView(platform);
					onSuccess.SafeInvoke();
				},
				() => onCancel.SafeInvoke(),
				(code, message) =>
				{
					if (code == noAdsErrorCode)
						AnalyticsManager.Instance.NoAds();
					else
						AnalyticsManager.Instance.AdsError(message);
					onFail.SafeInvoke(code, message);
				});
		}
	}
}
