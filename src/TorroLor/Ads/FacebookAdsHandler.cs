/*
 * Component holding a watched and a failed callback; each private handler invokes its callback and
 * then destroys the handler's own game object.
 */
using System;

using UnityEngine;

using Object = UnityEngine.Object;

namespace TorroLor.Ads
{
    internal class FacebookAdsHandler : MonoBehaviour
    {
        internal Block     onWatched;
        internal FailBlock onFailed;

        private void OnFinished()
        {
            DelegateUtils.SafeInvoke(onWatched);
            Object.Destroy(gameObject);
        }

        private void OnFailed()
        {
            DelegateUtils.SafeInvoke(onFailed);
            Object.Destroy(gameObject);
        }
    }
}
