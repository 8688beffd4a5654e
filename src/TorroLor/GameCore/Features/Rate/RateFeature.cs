/*
 * Decides when to show the rate question and records when it was answered. TryToOpenRate checks
 * the backend switch and the saved answer time, then queues a yes/no alert. Both buttons go
 * through OnAnswered, which stamps the time, and the yes button also opens the store's rate page.
 * The answer time is saved under its own key and restored on load.
 */
using TorroLor.GameCore.Features.Alerts;
using TorroLor.GameCore.Features.Chronometer;
using TorroLor.GameCore.Features.CoreDefaults;
using TorroLor.GameCore.Features.Localization;
using TorroLor.GameCore.Features.RENRIREN;
using TorroLor.Utils;
using SimpleJSON;

namespace TorroLor.GameCore.Features.Rate
{
    /// <summary>
    /// Asks the player to rate the app while the RENRIREN backend allows rating. Once the player has
    /// answered, the question comes back only after the backend's rating reset time (DayX).
    /// </summary>
    public sealed class RateFeature : Feature, ISaveable
    {
        private const string saveKey = "rt";
        private const string answerTimeKey = "answr";

        private RateFeatureConfig config;
        private long answerTime;
        private bool asking;

        internal RateFeature(RateFeatureConfig config)
            : base((int)FeaturePriority.RateFeature, "Rate Feature")
        {
            this.config = config;
        }

        string ISaveable.SaveKey => saveKey;

        JSONNode ISaveable.GenerateSaveData()
        {
            var node = new JSONObject();
            node[answerTimeKey] = answerTime;
            return node;
        }

        void ISaveable.PrepareFromLoad(JSONNode saveData)
        {
            answerTime = saveData[answerTimeKey].AsLong;
        }

        public void TryToOpenRate()
        {
            RENRIRENFeature renriren = FeatureStorageUtils.RENRIREN(BBGC.Features);
            if (asking || renriren == null || !renriren.RatingEnabled)
            {
                return;
            }
            // Zero means never answered. Example: answered at 1000 with DayX at 900 gives 1000 >=
            // 900, so it is skipped. Once DayX moves to 1200, 1000 < 1200 and it asks again.
            if (answerTime > 0 && answerTime >= renriren.DayXTimestamp)
            {
                return;
            }

            // Set before queuing, so repeated calls while the alert waits or shows add no second
            // alert. Only OnAnswered clears it.
            asking = true;
            LocalizationFeature localization = FeatureStorageUtils.Localization(BBGC.Features);
            FeatureStorageUtils.Alerts(BBGC.Features).AddAlert(new YesNoAlert(
                AlertType.Positive,
                localization.Get("BBGC_RATE_ALERT_HEADER"),
                localization.Get("BBGC_RATE_ALERT_MESSAGE"),
                localization.Get("BBGC_RATE_ALERT_ACTION"),
                localization.Get("BBGC_RATE_ALERT_CLOSE"),
                () =>
                {
                    // Stamped first, so the answer is recorded before the rate page opens.
                    OnAnswered();
                    NativeUtils.OpenRate(FeatureStorageUtils.CoreDefaults(BBGC.Features).RateData);
                },
                OnAnswered));
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }

        private void OnAnswered()
        {
            asking = false;
            ChronometerFeature chronometer = FeatureStorageUtils.Chronometer(BBGC.Features);
            // Uses the chronometer's time when that feature exists, otherwise the device's UTC
            // time in Unix seconds.
            answerTime = chronometer != null ? chronometer.ActualTime : System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
