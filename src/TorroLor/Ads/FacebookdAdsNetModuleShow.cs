using UnityEngine;

namespace TorroLor.Ads
{
    internal sealed partial class FacebookdAdsNetModule
    {
        /// <summary>
        /// The native plugin reports to the handler's object by name (OnFinished or OnFailed).
        /// </summary>
        internal void InvokeShowRewarded(Block onSuccess, Block onSkip, FailBlock onFail)
        {
            var handler = new GameObject(typeof(FacebookAdsHandler).Name).AddComponent<FacebookAdsHandler>();
            handler.onWatched = onSuccess;
            handler.onFailed = onFail;
            using (var jc = new AndroidJavaClass(androidClassFullName))
            {
                jc.CallStatic("show", handler.gameObject.name);
            }
        }
    }
}
