/*
 * Loads store links, support contacts and session settings from a config file and counts play
 * sessions using the chronometer. A new session is counted when the time since the last save
 * exceeds the configured offline time. This check runs after save data loads and on each app
 * resume once a game adapter is connected. If the chronometer is not valid on resume, the check
 * waits for its next Validated event. ConnectWithGame accepts the game and analytics adapters once
 * each, then raises a one-shot event that other features such as ClansFeature use to connect.
 */
using TorroLor.Chronometer;
using TorroLor.GameCore.AppEvents;
using TorroLor.GameCore.Configurations;
using TorroLor.GameCore.Features.Chronometer;
using TorroLor.GameCore.Features.CoreDefaults.Analytics;
using TorroLor.GameCore.Features.RENRIREN;
using TorroLor.GameCore.Features.RENRIRENFiles;
using TorroLor.Utils;
using UnityEngine;

namespace TorroLor.GameCore.Features.CoreDefaults
{
    public class CoreDefaultsFeature : Feature,
        IAppResumeListener, ISaveable, IAppEventPriority
    {
        private const string saveKey = "crdfts";

        private ChronometerFeature chronometer;
        private CoreDefaultsFeatureConfig config;
        private CoreParams coreParams;
        /// <summary>
        /// The constructor creates this with default values, so SessionsCount and StartVersion can
        /// read it before any save data loads.
        /// </summary>
        private CoreState state;

        private IAppEvents appEvents;

        /// <summary>
        /// Вызывается, когда геймкор подключает адаптер.
        /// </summary>
        public event Block OnGameConnectedToCore;

        /// <summary>
        /// Ссылка на приложение в сторе.
        /// </summary>
        public string AppStoreLink => coreParams.appStoreLink;
        /// <summary>
        /// Данные для оценки приложения.
        /// </summary>
        public RateData RateData => coreParams.rateData;
        /// <summary>
        /// Ид разработчика в стор.
        /// </summary>
        public string DevStoreId => coreParams.devStoreId;
        /// <summary>
        /// Ссылка для быстрого перехода к политике конфиденциальности.
        /// </summary>
        public string PrivacyUrl => coreParams.privacyUrl;
        /// <summary>
        /// Ссылка для быстрого перехода к условиям пользования сервисом.
        /// </summary>
        public string TermsUrl => coreParams.termsUrl;
        /// <summary>
        /// Ссылка для быстрого перехода к тексту политики конфиденциальности партнёров.
        /// </summary>
        public string PrivacyPartnersUrl => coreParams.privacyPartnersUrl;
        /// <summary>
        /// Ссылка на группу вк.
        /// </summary>
        public string VkSupportLink => coreParams.vkSupportLink;
        /// <summary>
        /// Почта тех. поддержки.
        /// </summary>
        public string SupportMail => coreParams.supportMail;
        /// <summary>
        /// Начало темы письма.
        /// </summary>
        public string SupportMailSubject => coreParams.supportMailSubject;
        /// <summary>
        /// Страны доступа сохранения.
        /// </summary>
        public string[] Countries => coreParams.countries;
        /// <summary>
        /// Количество сессий.
        /// </summary>
        public long SessionsCount => state != null ? (long)state.sessionCount : 0L;
        /// <summary>
        /// Версия с которой была запущена игра.
        /// </summary>
        public string StartVersion => state != null ? state.startVersion : string.Empty;

        internal CoreDefaultsFeature(CoreDefaultsFeatureConfig config, IAppEvents appEvents)
            : base((int)FeaturePriority.CoreDefaults, "CoreDefaults Feature")
        {
            this.appEvents = appEvents;
            this.config = config;
            state = new CoreState();
        }

        public IGameAdapter GameAdapter { get; private set; }
        public IAnalyticsAdapter AnalyticsAdapter { get; private set; }
        /// <summary>
        /// Empty until a game adapter is connected.
        /// </summary>
        public string PlayerId => GameAdapter != null ? GameAdapter.PlayerId : string.Empty;

        public SpritePack HardCurrencyIconPack => config.HardCurrencyIconPack;
        public SpritePack ScoreIconPack => config.ScoreIconPack;
        public SubscriptionSpritesContainer SubscriptionSprites => config.SubscriptionSprites;

        string ISaveable.SaveKey => saveKey;
        int IAppEventPriority.Priority => 1;

        public string ShareLink
        {
            get
            {
                string locale = TorroLor.RENRIREN.RENRIREN.CurrentLocale();
                // The match ignores case, so "ru" or "RU" selects the Russian link; any other
                // locale, including null, gets the default link.
                if (string.Equals(locale, "ru", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return coreParams.shareLinkRu;
                }
                return coreParams.shareLink;
            }
        }

        public void ConnectWithGame(IGameAdapter gameAdapter, IAnalyticsAdapter analyticsAdapter)
        {
            ConnectGameAdapter(gameAdapter);
            ConenctAnalyticsAdapter(analyticsAdapter);
            // The event is raised even if either adapter was rejected. It is then cleared so its
            // handlers run at most once, and a handler added after this point is never called.
            DelegateUtils.SafeInvoke(OnGameConnectedToCore);
            OnGameConnectedToCore = null;
        }

        void ISaveable.PrepareFromLoad(SimpleJSON.JSONNode saveData)
        {
            // The state must be restored first because CheckForNewSession increments the loaded
            // count.
            state.FromJson(saveData);
            CheckForNewSession();
            Debug.LogFormat("Sessions: {0}", state.sessionCount);
        }

        SimpleJSON.JSONNode ISaveable.GenerateSaveData()
        {
            return state.ToJson();
        }

        void IAppResumeListener.OnAppResumed()
        {
            // Resumes that happen before the game connects are ignored.
            if (GameAdapter == null)
                return;

            if (TimeModule.IsValid)
            {
                CheckForNewSession();
            }
            else
            {
                // Takes the last save time now, so the later check measures from this value rather
                // than from whatever LastSaveTime holds when validation finishes.
                state.saveTime = chronometer.LastSaveTime;
                // Removing before adding keeps a single subscription even after several resumes
                // while the clock is invalid.
                TimeModule.OnChronometerUpdate -= OnChronometerUpdated;
                TimeModule.OnChronometerUpdate += OnChronometerUpdated;
            }
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            // This needs the Chronometer and RENRIRENFiles features, which the builder adds
            // earlier.
            chronometer = FeatureStorageUtils.Chronometer(BBGC.Features);
            SimpleJSON.JSONNode coreNode = null;
            RENRIRENFilesFeature files = FeatureStorageUtils.RENRIRENFiles(BBGC.Features);
            coreNode = SimpleJSON.JSON.Parse(files.TextByName(config.ConfigName));
            coreParams = new CoreParams(coreNode);

            appEvents.AddAppResumeListener(this);

            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }

        private void ConnectGameAdapter(IGameAdapter gameAdapter)
        {
            // Only the first non-null adapter is kept; a repeat call or a null argument logs a
            // warning and leaves the current value.
            if (GameAdapter != null)
            {
                Logger.Warning(name, "Second connect of game adapter, don't do this.");
                return;
            }

            if (gameAdapter == null)
            {
                Logger.Warning(name, "Don't send 'null' for game adapter");
                return;
            }

            GameAdapter = gameAdapter;
        }

        private void ConenctAnalyticsAdapter(IAnalyticsAdapter analyticsAdapter)
        {
            // The same once-only rule as for the game adapter.
            if (AnalyticsAdapter != null)
            {
                Logger.Warning(name, "Second connect of analytics adapter, don't do this.");
                return;
            }

            if (analyticsAdapter == null)
            {
                Logger.Warning(name, "Don't send 'null' for analytics adapter");
                return;
            }

            AnalyticsAdapter = analyticsAdapter;
        }

        private void OnChronometerUpdated(object sender, ChronometerEventArgs args)
        {
            // Other event types leave the subscription in place, so the handler keeps waiting for
            // validation.
            if (args.eventType != ChronometerEventType.Validated)
                return;

            TimeModule.OnChronometerUpdate -= OnChronometerUpdated;
            CheckForNewSession(state.saveTime);
        }

        private void CheckForNewSession()
        {
            CheckForNewSession(chronometer.LastSaveTime);
        }

        /// <summary>
        /// Example: with sessionOfflineTime 300, actual time 10000 and last save 9500, the gap is
        /// 500 &gt; 300, so the count rises by one and the chronometer's session time resets; a gap
        /// of exactly 300 counts nothing.
        /// </summary>
        private void CheckForNewSession(long lastSaveTime)
        {
            long time = chronometer.ActualTime;

            if ((time - lastSaveTime) > coreParams.sessionOfflineTime)
            {
                state.sessionCount += 1L;
                chronometer.ResetSessionTime();
            }
        }
    }

    /// <summary>
    /// Serialized settings: the name of the file that InitProcess parses into CoreParams, plus
    /// sprite assets passed through to other features.
    /// </summary>
    [System.Serializable]
    public class CoreDefaultsFeatureConfig
    {
        [SerializeField]
        private string configName;
        [SerializeField]
        private SpritePack hardCurrencyIconPack;
        [SerializeField]
        private SpritePack scoreIconPack;
        [SerializeField]
        private SubscriptionSpritesContainer subscriptionSprites;

        internal string ConfigName => configName;
        internal SpritePack HardCurrencyIconPack => hardCurrencyIconPack;
        internal SpritePack ScoreIconPack => scoreIconPack;
        internal SubscriptionSpritesContainer SubscriptionSprites => subscriptionSprites;
    }
}
