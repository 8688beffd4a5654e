/*
 * Shows a rewarded video for an analytics source and reports success, cancellation or failure
 * through separate blocks.
 */
using TorroLor;

namespace DrasaRa.Bathyscapher.Model.Core.Providing
{
    public interface IAdvertisementProvider
    {
        void ShowRewardedVideo(Analytics.AnalyticsManager.AdsSource source, Block onSuccess, Block onCancel, FailBlock onFail);
    }
}
