/*
 * Connects the Facebook rewarded-ads Java class on Android to the AdsNetModule contract through
 * JNI calls. ShowRewarded wraps each of its callbacks so that they go through TryCallBlock, which
 * defers them while the app is paused. AdsManager's pause and resume calls set appPaused, and on
 * resume the held callback runs once. Only one callback is held, so a newer result while paused
 * replaces an older one.
 */
using JetBrains.Annotations;

using SimpleJSON;

using UnityEngine;

namespace TorroLor.Ads
{
    internal sealed partial class FacebookdAdsNetModule : AdsNetModule
    {
        private const string placementIdKey = "placement_id_android";

        private string placementId;
        private bool   appPaused;
        private Block blockToCall;        //in background call may work bad.

        internal FacebookdAdsNetModule([CanBeNull] JSONNode node) : base(node, AdsDefaults.facebookAdsKey)
        {
            if (enabled == false)
            {
                return;
            }

            // Read only for an enabled module; placementId stays null otherwise and is passed to
            // the native initialize call.
            placementId = node[placementIdKey].Value;
        }

        internal override bool IsRewardedAvailable => InvokeIsRewardedAvailable();

        internal override void ShowRewarded(Block onSuccess, Block onSkip, FailBlock onFail)
        {
            InvokeShowRewarded(
                () =>
                {
                    TryCallBlock(onSuccess);
                },
                () =>
                {
                    TryCallBlock(onSkip);
                },
                (c, m) =>
                {
                    TryCallBlock(onFail, c, m);
                });
        }

        internal override void OnAppPaused()
        {
            appPaused = true;
        }

        internal override void OnAppResumed()
        {
            // A resume without a recorded pause leaves any held callback untouched.
            if (appPaused == false)
            {
                return;
            }

            appPaused = false;
            DelegateUtils.SafeInvoke(blockToCall);
            blockToCall = null;
        }

        protected override void ProcessActivate()
        {
            InvokeProcessActivate();
        }

        private void TryCallBlock(Block block)
        {
            if (appPaused)
            {
                blockToCall = block;
            }
            else
            {
                DelegateUtils.SafeInvoke(block);
                // Clearing here drops any callback still held from an earlier pause.
                blockToCall = null;
            }
        }

        private void TryCallBlock(FailBlock block, long errorCode, string errorMessage)
        {
            // The code and message are captured in a Block so a failure can be deferred like the
            // other results.
            TryCallBlock(
                () =>
                {
                    DelegateUtils.SafeInvoke(block, errorCode, errorMessage);
                });
        }

        #region Native part

        private const string androidClassFullName = "mobi.torrolor.unity.facebookads.FacebookRewardedAds";

        internal bool InvokeIsRewardedAvailable()
        {
            // Each call opens the Java class and disposes it afterwards through using, so no JNI
            // reference is kept between calls.
            using (AndroidJavaClass jc = new AndroidJavaClass(androidClassFullName))
            {
                return jc.CallStatic<bool>("isReady");
            }
        }

        internal void InvokeProcessActivate()
        {
            using (var activity = GetCurrentActivity())
            {
                using (var jc = new AndroidJavaClass(androidClassFullName))
                {
                    jc.CallStatic("initialize", activity, placementId);
                }
            }
        }

        private static AndroidJavaObject GetCurrentActivity()
        {
            using (var jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                // The activity object is returned undisposed; InvokeProcessActivate disposes it
                // with its own using block.
                return jc.GetStatic<AndroidJavaObject>("currentActivity");
            }
        }

        #endregion
    }
}
