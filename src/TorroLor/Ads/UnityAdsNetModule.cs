/*
 * Adapts the Unity Ads rewarded-video placement to the AdsNetModule contract: it initializes with
 * the id read from the config and maps each show result onto the matching callback.
 */
using JetBrains.Annotations;

using SimpleJSON;

using UnityEngine.Advertisements;

namespace TorroLor.Ads
{
    internal sealed class UnityAdsNetModule : AdsNetModule
    {
        private const string rewardedVideoKey = "rewardedVideo";
        private const string advertiseIdKey   = "unity_and_ad_id";
        private       string advertiseId;

        internal UnityAdsNetModule([CanBeNull] JSONNode node) : base(node, AdsDefaults.unityAdsKey)
        {
            if (enabled == false)
            {
                return;
            }

            advertiseId = node[advertiseIdKey].Value;
        }

        /// <summary>
        /// Readiness is asked for the "rewardedVideo" placement only, the same one ShowRewarded
        /// shows.
        /// </summary>
        internal override bool IsRewardedAvailable => Advertisement.IsReady(rewardedVideoKey);

        internal override void ShowRewarded(Block onSuccess, Block onSkip, FailBlock onFail)
        {
            // Local function capturing this call's callbacks; Unity Ads calls it through
            // resultCallback once the show ends.
            void OnFinished(ShowResult result)
            {
                switch (result)
                {
                    case ShowResult.Finished: 
                        DelegateUtils.SafeInvoke(onSuccess);
                        break;
                    
                    case ShowResult.Skipped:   
                        DelegateUtils.SafeInvoke(onSkip);
                        break;
                    
                    case ShowResult.Failed:    
                        // Failures report code 1, unlike AdsManager's own codes -1 and -2.
                        DelegateUtils.SafeInvoke(onFail, 1L, "Unity fail show");
                        break;
                }
            }
            
            Advertisement.Show(rewardedVideoKey, new ShowOptions {resultCallback = OnFinished});
        }

        protected override void ProcessActivate()
        {
            Advertisement.Initialize(advertiseId);
        }
    }
}
