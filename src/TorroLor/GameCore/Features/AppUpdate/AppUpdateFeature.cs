using TorroLor.GameCore.Features.Alerts;
using TorroLor.GameCore.Features.Localization;
using TorroLor.GameCore.Features.RENRIREN;
using TorroLor.Utils;
using UnityEngine;

namespace TorroLor.GameCore.Features.AppUpdate
{
    /// <summary>
    /// Stops the start when the RENRIREN backend asks for a forced update: an alert that cannot be
    /// dismissed sends the player to the store page of the app.
    /// </summary>
    public sealed class AppUpdateFeature : Feature
    {
        internal AppUpdateFeature()
            : base((int)FeaturePriority.AppUpdate, "AppUpdate Feature")
        {
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            RENRIRENFeature renriren = FeatureStorageUtils.RENRIREN(BBGC.Features);
            if (renriren != null && renriren.NeedForceUpdate)
            {
                // The start never finishes on this version.
                ShowUpdateAlert();
                return;
            }
            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }

        private void ShowUpdateAlert()
        {
            LocalizationFeature localization = FeatureStorageUtils.Localization(BBGC.Features);
            AlertsFeature alerts = FeatureStorageUtils.Alerts(BBGC.Features);
            alerts.AddAlert(new ErrorAlert(
                localization.Get("BBGC_FORCE_UPDATE_ALERT_HEADER"),
                localization.Get("BBGC_FORCE_UPDATE_ALERT_MESSAGE"),
                localization.Get("BBGC_FORCE_UPDATE_ALERT_ACTION"),
                () =>
                {
                    NativeUtils.OpenApplicationStore(Application.identifier);
                    ShowUpdateAlert();
                }));
        }
    }
}
