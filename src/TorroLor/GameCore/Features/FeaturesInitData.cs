using UnityEngine;
using TorroLor.GameCore.Features.Alerts;
using TorroLor.GameCore.Features.Report;
using TorroLor.GameCore.Privacy;
using TorroLor.GameCore.Features.Utils.Bus;

namespace TorroLor.GameCore.Features
{
    /// <summary>
    /// Data handed to every feature's InitProcess: the root for alert UI and an error callback
    /// taking a code and a message.
    /// </summary>
    public class FeaturesInitData
    {
        internal RectTransform alertsRoot;
        internal Block<long, string> onError;
    }
}
