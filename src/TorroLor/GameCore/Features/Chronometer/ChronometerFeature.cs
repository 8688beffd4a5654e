/*
 * Exposes the static TimeModule clock as a feature and reports its startup result asynchronously.
 * InitProcess sets up TimeModule once, subscribes a one-shot listener and asks TimeModule to
 * validate. The first chronometer event after that decides success or failure. After success the
 * feature registers for app pause and resume and forwards both to a pause handler obtained from
 * TimeModule. Saving and loading are delegated to the TimeModule instance under this feature's
 * save key.
 */
using System;
using TorroLor.Chronometer;
using TorroLor.GameCore.AppEvents;
using UnityEngine;

namespace TorroLor.GameCore.Features.Chronometer
{
    /// <summary>
    /// Класс, представляющий фичу хронометра.
    /// </summary>
    public sealed class ChronometerFeature : Feature,
        IAppPauseListener, IAppResumeListener, ISaveable, IAppEventPriority
    {
        private const string saveKey = "chrnmtr";

        private ChronometerFeatureConfig config;
        private IAppEvents appEvents;
        private Action<bool> pauseHandler;
        /// <summary>
        /// These callbacks are held only between InitProcess and the first chronometer event, and
        /// both are cleared on either outcome.
        /// </summary>
        private Block initBlock;
        private FailBlock initFailBlock;

        internal ChronometerFeature(ChronometerFeatureConfig config, IAppEvents appEvents)
            : base((int)FeaturePriority.Chronometer, "Chronometer Feature")
        {
            this.config = config;
            this.appEvents = appEvents;
        }

        /// <summary>
        /// Актуальное время.
        /// </summary>
        public long ActualTime => TimeModule.ActualTime;
        /// <summary>
        /// Время сессии.
        /// </summary>
        public long SessionTime => TimeModule.SessionTime;
        /// <summary>
        /// Время с бесконечным интернетом.
        /// </summary>
        public long OnlineTime => TimeModule.OnlineTime;
        /// <summary>
        /// Время последнего сохранения.
        /// </summary>
        public long LastSaveTime => TimeModule.LastSaveTime;
        /// <summary>
        /// Время после выхода из паузы.
        /// </summary>
        public long AfterResumeTime => TimeModule.AfterResumeTime;

        int IAppEventPriority.Priority => -10;
        string ISaveable.SaveKey => saveKey;

        public bool IsValid => TimeModule.IsValid;

        /// <summary>
        /// CoreDefaultsFeature calls this when it counts a new session.
        /// </summary>
        internal void ResetSessionTime()
        {
            TimeModule.Instance.ResetSessionTime();
        }

        void IAppPauseListener.OnAppPaused()
        {
            // pauseHandler stays null until initialization succeeds, so pauses and resumes before
            // that do nothing; true means paused and false means resumed.
            pauseHandler?.Invoke(true);
        }

        void IAppResumeListener.OnAppResumed()
        {
            pauseHandler?.Invoke(false);
        }

        SimpleJSON.JSONNode ISaveable.GenerateSaveData()
        {
            // With no TimeModule instance, null is returned and nothing is saved; loading is
            // skipped the same way below.
            if (TimeModule.Instance == null) return null;
            return TimeModule.Instance.ToJson();
        }

        void ISaveable.PrepareFromLoad(SimpleJSON.JSONNode saveData)
        {
            if (TimeModule.Instance == null) return;
            TimeModule.Instance.FromJson(saveData);
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            initBlock = onSuccess;
            initFailBlock = onFail;

            // TimeModule is static and may already be initiated, so Init runs only the first time.
            if (!TimeModule.IsInitiated) TimeModule.Init(config.TimeModuleParams);
            // The handler is subscribed before Validate so that an event raised during that call
            // still reaches it.
            TimeModule.OnChronometerUpdate += OnChronometerInitUpdate;
            TimeModule.Validate();
        }

        private void OnChronometerInitUpdate(object sender, ChronometerEventArgs args)
        {
            // The handler unsubscribes at once, so only the first event after Validate decides the
            // outcome and later updates never reach it.
            TimeModule.OnChronometerUpdate -= OnChronometerInitUpdate;
            switch (args.eventType)
            {
                case ChronometerEventType.Validated:
                    OnInitializeSuccess();
                    break;

                default:
                    // Every event type other than Validated counts as a failure.
                    OnInitializeFailed(args);
                    break;
            }
        }

        private void OnInitializeSuccess()
        {
            // The callback is copied to a local and both fields are cleared before it is invoked,
            // so the feature keeps no reference to the init callbacks.
            var success = initBlock;
            initBlock = null;
            initFailBlock = null;

            appEvents.AddAppPauseListener(this);
            appEvents.AddAppResumeListener(this);
            pauseHandler = TimeModule.RequestPauseHandler();

            // Initialized runs before the success callback, which in FeatureStorage starts the
            // next feature.
            Initialized();
            DelegateUtils.SafeInvoke(success);
        }

        private void OnInitializeFailed(ChronometerEventArgs args)
        {
            var fail = initFailBlock;
            initBlock = null;
            initFailBlock = null;

            NotInitialized();
            // The failure code is the numeric event type, and the message is prefixed with the
            // feature's name.
            DelegateUtils.SafeInvoke(fail, (long)args.eventType, $"{name}: {args.message}");
        }
    }

    [Serializable]
    public class ChronometerFeatureConfig : FeatureConfig
    {
        [SerializeField]
        private TimeModuleParams timeModuleParams;

        internal TimeModuleParams TimeModuleParams => timeModuleParams;
    }
}
