/*
 * Unity component that receives AppLovin SDK events as string messages, keeps a rewarded ad
 * loading with a bounded retry count, and reports the outcome of a show. Show stores the success
 * and skip callbacks; the hidden event later picks one of them depending on whether a
 * reward-approval event arrived in between.
 */
using System;

using JetBrains.Annotations;

using UnityEngine;

namespace TorroLor.Ads.ApplovinAds
{
    internal class AppLovinProcessor : MonoBehaviour
    {
        private const int maxLoadTryCount = 3;
        private       int loadAdsTryCount;

        [CanBeNull] private Block adsShowedBlock;
        [CanBeNull] private Block adsSkippedBlock;
        private bool rewardApproved;

        internal void Activate()
        {

            // The listener is registered by this game object's name, which is how the event
            // strings reach onAppLovinEventReceived.
            AppLovin.SetUnityAdListener(gameObject.name);

            Preload();
        }

        internal void Show([NotNull] Block onSuccess, [NotNull] Block onSkip)
        {
            // When no ad is ready the call returns without storing or invoking any callback.
            if (AppLovin.IsIncentInterstitialReady() == false)
            {
                return;
            }

            adsShowedBlock = onSuccess;
            adsSkippedBlock = onSkip;
            // Cleared so an approval from an earlier ad cannot turn this one into a success.
            rewardApproved = false;
            AppLovin.ShowRewardedInterstitial();
        }

        internal void RetryLoad()
        {
            // Acts only when loading has stopped; during an ongoing retry cycle it leaves the
            // count alone.
            if (loadAdsTryCount >= maxLoadTryCount)
            {
                loadAdsTryCount = 0;
                Preload();
            }
        }

        private void Preload()
        {
            // After three consecutive failures loading stops until a later success or a show
            // request resets the count.
            if (loadAdsTryCount >= maxLoadTryCount)
            {
                return;
            }

            AppLovin.LoadRewardedInterstitial();
        }

        #region Messages

        private void onAppLovinEventReceived(string e)
        {
            if (string.Equals(e, "LOADEDREWARDED"))
            {
                OnAdLoaded();
            }
            else if (string.Equals(e, "LOADREWARDEDFAILED"))
            {
                OnAdLoadFailed();
            }
            else if (e.StartsWith("REWARDAPPROVEDINFO"))
            {
                rewardApproved = true;
            }
            else if (string.Equals(e, "HIDDENREWARDED"))
            {
                OnAdHidden();
            }
        }

       
        #endregion

        private void OnAdLoaded()
        {
            loadAdsTryCount = 0;
        }

        private void OnAdLoadFailed()
        {
            // Each failure retries at once: failures one and two reload, the third brings the
            // count to 3 and Preload stops.
            ++loadAdsTryCount;
            Preload();
        }

        private void OnAdHidden()
        {
            // The next ad is requested before the reward callback runs; the stored callbacks are
            // cleared so one fires once. An ad closed before its reward was approved is a skip.
            Preload();
            DelegateUtils.SafeInvoke(rewardApproved ? adsShowedBlock : adsSkippedBlock);
            adsShowedBlock = null;
            adsSkippedBlock = null;
        }
    }
}
