/*
 * Adapts the AppLovin SDK to the AdsNetModule contract, delegating loading, showing and event
 * handling to an AppLovinProcessor created on activation.
 */
using System;

using JetBrains.Annotations;

using SimpleJSON;

using UnityEngine;

namespace TorroLor.Ads.ApplovinAds
{
    internal class ApplovinAdsNetModule : AdsNetModule
    {
        [NotNull] private readonly string sdkKey;
        [NotNull] private          AppLovinProcessor processor;

        /// <summary>
        /// The literal name must equal AdsDefaults.applovinAdsKey, since Distribution and
        /// AdsManager find modules by that string.
        /// </summary>
        internal ApplovinAdsNetModule([CanBeNull] JSONNode node, [NotNull] string sdkKey) : base(node, "applovin")
        {
            if (enabled == false)
            {
                return;
            }

            this.sdkKey = sdkKey;
        }

        internal override bool IsRewardedAvailable
        {
            get
            {
                // A show request restarts loading that stopped after three failures.
                processor?.RetryLoad();
                return AppLovin.IsIncentInterstitialReady();
            }
        }

        internal override void ShowRewarded(Block onSuccess, Block onSkip, FailBlock onFail)
        {
            // A null processor means ProcessActivate has not run, so the show fails at once.
            if (processor == null)
            {
                DelegateUtils.SafeInvoke(onFail);
            }
            else
            {
                // The fail callback is not passed on; success or skip is reported when the ad hides.
                processor.Show(onSuccess, onSkip);
            }
        }

        protected override void ProcessActivate()
        {
            AppLovin.InitializeSdk();
          
            // DontDestroyOnLoad keeps the listener object and its processor alive across scene
            // loads, so SDK events can still reach it.
            var obj = new GameObject("~~ApplovinListener");
            UnityEngine.Object.DontDestroyOnLoad(obj);
            processor = obj.AddComponent<AppLovinProcessor>();
            processor.Activate();
        }

        
    }
}
