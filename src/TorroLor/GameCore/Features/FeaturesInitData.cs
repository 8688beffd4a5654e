/*
 * Carries the alerts root and an error callback, passed to each feature's initialization.
 */
using UnityEngine;
using TorroLor.GameCore.Features.Alerts;

namespace TorroLor.GameCore.Features
{
    public class FeaturesInitData
    {
        internal RectTransform alertsRoot;
        internal Block<long, string> onError;
    }
}
