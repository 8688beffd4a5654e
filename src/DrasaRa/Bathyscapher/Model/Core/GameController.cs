/*
 * Builds every game-model manager around one shared providers repository and drives them through
 * the app lifecycle. It also serves as the game adapter for the clans and server features. The
 * constructor sorts the managers by capability interface into post-init, per-frame tick, offline
 * catch-up and save lists. Those lists are used by LinkModel, Tick, OnPause/LaunchGame and the
 * save manager. The isGameStarted flag is set only at the end of LaunchGame's catch-up, so Tick,
 * OnPause, OnQuit and ForceUpdateScore do nothing before that. CalculateFutureEvents runs a mock
 * gaming manager forward in fixed steps to schedule local notifications from predicted state
 * changes.
 */
using Fabric.Crashlytics;
using TorroLor;
using TorroLor.Chronometer;
using TorroLor.Clans;
using TorroLor.GameCore;
using TorroLor.GameCore.Features;
using TorroLor.GameCore.Features.Alerts;
using TorroLor.GameCore.Features.CoreDefaults;
using TorroLor.GameCore.Features.JellyB;
using TorroLor.Utils;
using DrasaRa.Bathyscapher.Model.Advertisement;
using DrasaRa.Bathyscapher.Model.Alerting;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Codes;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Players;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Messaging;
using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Properties;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using DrasaRa.Bathyscapher.Model.LocalNotification;
using SimpleJSON;
using I2.Loc;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Core
{
    /// <summary>
    /// Owns the managers, exposes them through provider properties, and answers IGameAdapter
    /// queries by reading the player, shop and gaming state.
    /// </summary>
    public class GameController : ITickable, IGameAdapter, IGameProvider
    {
        /// <summary>
        /// Assigned in the constructor, so it stays null until a controller is built, and the most
        /// recently built controller wins.
        /// </summary>
        private static GameController instance = null;
        
        /// <summary>
        /// Upper bound that OfflineTick clamps elapsed time to, so any longer absence is simulated
        /// as exactly this much time.
        /// </summary>
        private const float maxOfflineTime = 259200;
        /// <summary>
        /// Interval, in the same units as Tick's dt, between routine clan score updates.
        /// </summary>
        private const float updateClanPeriod = 5f;

        private const string kilometrsKey = "kilometrs";
        private const string flagsKey = "flags";
        private const string upgradesKey = "upgrades";
        private const string artifactsKey = "artifact";

        /// <summary>
        /// Gate checked by Tick, OnPause, OnQuit and ForceUpdateScore; it becomes true only after
        /// LaunchGame's offline catch-up has run.
        /// </summary>
        private bool isGameStarted;

        /// <summary>
        /// Passed into the manager constructors, so it is created first; its getters read this
        /// controller's fields on every access.
        /// </summary>
        private ProvidersRepository repository;
        
        private AppController app;
        private SaveManager saveManager;
        private GamePlayersManager playersManager;
        private GamingManager gamingManager;
        private ShopingManager shopingManager;
        private AlertingManager alertingManager;
        private MessagingManager messagingManager;
        private ShortMessagingManager shortMessagingManager;
        private AdvertisementManager advertisementManager;
        private PropertiesManager propertiesManager;
        private TutorialManager tutorialManager;
        private LocalNotificationManager localNotificationManager;

        /// <summary>
        /// The three lists below are filled once, in the constructor, from GetAllManagersInArray,
        /// and they keep that array's order.
        /// </summary>
        private List<IPostInitiable> postInitiables = new List<IPostInitiable>();
        private List<ITickable> tickables = new List<ITickable>();
        private List<IOfflineTickable> offlineTickables = new List<IOfflineTickable>();

        /// <summary>
        /// Starts at the full period, so the first routine clan update comes one period after the
        /// game starts ticking.
        /// </summary>
        private float updateClanTimer = updateClanPeriod;
        
        public static GameController Instance
        {
            get
            {
                return instance;
            }
        }
        
        #region Controller_Providers
        
        public GameConfiguration Configuration { get; private set; }
        
        public IGamingManager GamingManager
        {
            get { return gamingManager; }
        }
        
        public IShopingManager ShopingManager
        {
            get { return shopingManager; }
        }

        public AlertingManager AlertingManager
        {
            get { return alertingManager; }
        }
        
        public MessagingManager MessagingManager
        {
            get { return messagingManager; }
        }
        
        public ShortMessagingManager ShortMessagingManager
        {
            get { return shortMessagingManager; }
        }

        public PropertiesManager PropertiesManager
        {
            get { return propertiesManager; }
        }
        
        public TutorialManager TutorialManager
        {
            get { return tutorialManager; }
        }

        public LocalNotificationManager LocalNotificationManager
        {
            get { return localNotificationManager; }
        }
        
        #endregion
        
        #region AppSettings
        /// <summary>
        /// Reads through playersManager.Player on each call, so it needs a player object to exist;
        /// LaunchGame reads it first thing for analytics and crash reporting.
        /// </summary>
        public string PlayerId
        {
            get { return playersManager.Player.Id; }
        }

        string IGameAdapter.Icon
        {
            get { return playersManager.Player.Icon; }
        }

        string IGameAdapter.Nickname
        {
            get { return playersManager.Player.Nick; }
        }

        string IGameAdapter.Country
        {
            get { return playersManager.Player.Country; }
        }

        string IGameAdapter.PlayerKey
        {
            get { return playersManager.Player.PrivateKey; }
        }

        double IGameAdapter.Score
        {
            get { return playersManager.Player.Score; }
        }

        double IGameAdapter.WeeklyScore
        {
            get { return playersManager.Player.WeeklyScore; }
        }

        /// <summary>
        /// Casts the hard-currency value to double before formatting it as a string.
        /// </summary>
        string IGameAdapter.CurrencyAmount
        {
            get { return ((double)ShopingManager.State.HardCurrency.value).ToString(); }
        }

        /// <summary>
        /// Always reports league 1, regardless of player state.
        /// </summary>
        long IGameAdapter.League
        {
            get { return 1; }
        }

        long IGameAdapter.StartGameDate
        {
            get { return GamingManager.State.FirstStartTime; }
        }

        string IGameAdapter.PlayerId
        {
            get { return PlayerId; }
        }

        string IGameAdapter.SubscriptionId
        {
            get { return ShopingManager.SubscriptionId; }
        }

        #endregion

        #region AppTick

        /// <summary>
        /// Construction order matters: TutorialManager takes gamingManager.State, and
        /// ShortMessagingManager takes the tutorial manager. shortMessagingManager and
        /// localNotificationManager are left out of GetAllManagersInArray, so they never receive
        /// PostInit, Tick, OfflineTick or save handling through the lists.
        /// </summary>
        internal GameController(AppController app, GameConfiguration configuration, SaveManager saveManager)
        {
            instance = this;
            
            this.app = app;
            Configuration = configuration;
            this.saveManager = saveManager;

            repository = new ProvidersRepository(this);
            propertiesManager = new PropertiesManager(repository);
            playersManager = new GamePlayersManager(repository);
            gamingManager = new GamingManager(repository);
            shopingManager = new ShopingManager(repository);
            alertingManager = new AlertingManager();
            messagingManager = new MessagingManager();
            advertisementManager = new AdvertisementManager(this);
            tutorialManager = new TutorialManager(saveManager.IsFirstLaunch, repository, gamingManager.State);
            shortMessagingManager = new ShortMessagingManager(tutorialManager);

            // Gives the game-server feature the players manager before any lifecycle call runs.
            BBGC.Features.GameServer().Inject(playersManager);
            
            localNotificationManager = new LocalNotificationManager(this);
            
            // A manager can land in several of the lists below if it implements several of the
            // interfaces.
            object[] managers = GetAllManagersInArray();
            
            PutValidManagersToList(managers, postInitiables);
            PutValidManagersToList(managers, tickables);
            PutValidManagersToList(managers, offlineTickables);

            // This list is handed to the save manager and is not kept by the controller.
            List<ISaveable> saveables = new List<ISaveable>();
            
            PutValidManagersToList(managers, saveables);
            
            saveManager.SetSaveables(saveables);
        }
        
        /// <summary>
        /// Calls PostInit on every post-initiable in GetAllManagersInArray order, and only then
        /// calls saveManager.Unload, so every manager is linked before it runs.
        /// </summary>
        public void LinkModel()
        {
            for (int i = 0; i < postInitiables.Count; i++)
            {
                postInitiables[i].PostInit();
            }

            saveManager.Unload();
        }

        /// <summary>
        /// Delegates to the players manager; the callbacks are passed through unchanged.
        /// </summary>
        public void ValidateLocalPlayer(Block onSuccess, FailBlock onFail)
        {
            playersManager.ValidatePlayer(onSuccess, onFail);
        }
        
        /// <summary>
        /// Registers the player id with analytics and crash reporting and applies any remote
        /// localization. It then connects core defaults and reports device metrics, and catches up
        /// offline time on returning launches. Only after that does it mark the game started, save,
        /// refresh the player and subscribe to bonus data.
        /// </summary>
        public void LaunchGame()
        {
            AppMetrica.Instance.SetLocationTracking(true);
            AppMetrica.Instance.SetUserProfileID(PlayerId);

            Crashlytics.SetUserIdentifier(PlayerId);
            Crashlytics.SetKeyValue("Language", I2.Loc.LocalizationManager.CurrentLanguageCode);

            CheckLocalization();
            
            BBGC.Features.CoreDefaults().ConnectWithGame(this, AnalyticsManager.Instance);

            AnalyticsManager.Instance.TryPostInstall();

            if (BBGC.Features.GetFeature<JellyBFeature>().IsJellyB)
                AnalyticsManager.Instance.DeviceJb();
            else
                AnalyticsManager.Instance.DeviceNotJb();

            AnalyticsManager.Instance.Scale();
            // The multipliers come from the localized "MULTIPLIERS" string, so they are read after
            // CheckLocalization may have replaced the localization source.
            AmountUtils.SetupMultipliersFromString(LocalizationUtils.Instance.GetString("MULTIPLIERS", false));

            // A first launch has no previous session, so no offline catch-up is run.
            if (!saveManager.IsFirstLaunch)
            {
                DateTime prevSessiionDate = DateUtils.FromUnixTimestamp(saveManager.PrevSessionTime);
                CheckForInvalidOfflineDate(prevSessiionDate);
                OfflineTick(saveManager.TimeBetweenSessions);
            }

            // Set after the offline tick, so per-frame Tick and pause handling only start once the
            // catch-up has been applied.
            isGameStarted = true;
            shopingManager.InitRENRIREN();
            saveManager.Save();
            playersManager.UpdatePlayer(null, null);
            
            BBGC.Features.RENRIREN().SubscribeForBonusData(OnBonusDataCome);
            
            TimeModule.checkEnabled = Configuration.data.timeCheckEnabled;
        }

        /// <summary>
        /// Advances every tickable by dt and counts down the clan timer. For example, with dt of
        /// 0.016 the timer drops past zero after 313 frames. Because it is reset to the full period
        /// instead of keeping the overshoot, small overshoots are dropped each cycle.
        /// </summary>
        public void Tick(float dt)
        {
            if (!isGameStarted)
                return;

            for (int i = 0; i < tickables.Count; i++)
                tickables[i].Tick(dt);

            updateClanTimer -= dt;
            
            if (updateClanTimer <= 0f)
            {
                updateClanTimer = updateClanPeriod;
                BBGC.Features.Clans().Core.UpdateScore(ClanCore.UpdateImportance.Default);
            }
        }

        /// <summary>
        /// On pause, saves and forces a clan score update and a profile report. On resume, catches
        /// up the time since the last save. Both paths then forward the pause state to the local
        /// notification manager.
        /// </summary>
        public void OnPause(bool paused)
        {
            if (!isGameStarted)
                return;

            if (paused)
            {
                saveManager.Save();
                BBGC.Features.Clans().Core.UpdateScore(ClanCore.UpdateImportance.Force);
                AnalyticsManager.Instance.ReportUserProfile();
            }
            else
            {
                // The save timestamp is checked only to report an implausible date; the catch-up
                // below still runs with TimeFromLastSave.
                DateTime lastSessionDate = DateUtils.FromUnixTimestamp(saveManager.SaveTime);
                CheckForInvalidOfflineDate(lastSessionDate);
                OfflineTick(saveManager.TimeFromLastSave);
            }
            
            localNotificationManager.OnPause(paused);
        }

        /// <summary>
        /// Forced clan score push, ignored until the game has started.
        /// </summary>
        void IGameProvider.ForceUpdateScore()
        {
            if (!isGameStarted)
                return;
            
            BBGC.Features.Clans().Core.UpdateScore(ClanCore.UpdateImportance.Force);
        }

        /// <summary>
        /// Saves only when the game has started, so quitting during loading writes nothing.
        /// </summary>
        public void OnQuit()
        {
            if (isGameStarted)
                saveManager.Save();
        }

        /// <summary>
        /// Replaces the first localization source with a remotely provided CSV and re-localizes
        /// everything. A missing or empty file keeps the bundled texts.
        /// </summary>
        private void CheckLocalization()
        {
            string localizationCSV = BBGC.Features.RENRIRENFiles().TextByName("Localization.txt");
            if (string.IsNullOrEmpty(localizationCSV))
                return;

            LocalizationManager.Sources[0].Import_CSV(string.Empty, localizationCSV, eSpreadsheetUpdateMode.Replace, ',');
            LocalizationManager.LocalizeAll();
        }

        /// <summary>
        /// Applies a bonus payload: an "add" object feeds AddBasicParameters, and a "replace"
        /// object marks other content and feeds ReplaceBasicParameters. Sections that are not JSON
        /// objects are ignored. The game saves whenever the node is non-null, even if nothing
        /// applied. An alert is shown only when hardCurrency reaches at least 1 or other content
        /// was replaced; for example, 2.7 currency shows an alert with 2 after the cast to long.
        /// </summary>
        private void OnBonusDataCome(JSONNode node)
        {
            if (node == null)
                return;
            
            BonusCodeInfo codeInfo = new BonusCodeInfo();
            
            JSONNode sectionData = node["add"];
            if(sectionData != null && sectionData.Tag == JSONNodeType.Object)
                AddBasicParameters(sectionData, codeInfo);
            
            sectionData = node["replace"];
            if(sectionData != null && sectionData.Tag == JSONNodeType.Object)
            {
                codeInfo.hasOtherContent = true;
                ReplaceBasicParameters(sectionData, codeInfo);
            }
            
            saveManager.Save();
            
            if (codeInfo.hardCurrency >= 1 || codeInfo.hasOtherContent)
            {
                BonusAlertContent content = new BonusAlertContent((long) codeInfo.hardCurrency.value, codeInfo.hasOtherContent);
                BBGC.Features.Alerts().AddAlert(new BonusAlert(content));
            }
        }

        /// <summary>
        /// Lets the shop and the journey's location-flag processor each read their part of the
        /// "add" section and record it in codeInfo.
        /// </summary>
        private void AddBasicParameters(JSONNode data, BonusCodeInfo codeInfo)
        {
            if (data == null)
                return;
            
            shopingManager.AddBasicParameters(data, codeInfo);
            gamingManager.State.Journey.LocationFlagsProcessor.AddBasicParameters(data, codeInfo);
        }

        /// <summary>
        /// Hands the "replace" section to the shop, journey, bathyscaphe module and artifact
        /// processor in that order; codeInfo is not passed on here.
        /// </summary>
        private void ReplaceBasicParameters(JSONNode data, BonusCodeInfo codeInfo)
        {
            if (data == null)
                return;
            
            shopingManager.ReplaceBasicParameters(data);
            gamingManager.State.Journey.ReplaceBasicParameters(data);
            gamingManager.State.BathyscapheModule.ReplaceBasicParameters(data);
            gamingManager.State.ArtifactProcessor.ReplaceBasicParameters(data);
        }
        
        /// <summary>
        /// Builds local-notification events with ids counted from 1. Some events come from the
        /// current state, and one comes per configured absence day. The rest come from stepping a
        /// mock gaming manager forward 300 time units at a time up to FutureEventsInterval. For
        /// example, an interval of 3600 gives 12 steps, with events stamped at 300, 600, and so on
        /// up to 3600.
        /// </summary>
        public List<GameNotificationEvent> CalculateFutureEvents()
        {
            int id = 0;
            int deltaPerMinute = 300;
            List<GameNotificationEvent> events = new List<GameNotificationEvent>();
            
            IGamingState state = gamingManager.State;
            Artifact adsArtifact = state.ArtifactProcessor.FindAdsArtifact();
            OxygenStorage os = state.BathyscapheModule.OxygenStorage;

            // Schedules the oxygen-empty reminder when the reserve is already at or below the
            // airPush threshold, firing after airPushDelta.
            if (os.Reserve <= os.baseData.airPush)
            {
                events.Add(
                    new GameNotificationEvent(++id,
                        NotificationChannel.Default,
                        "PUSH_LOCAL_OXYGEN_EMPTY",
                        "PUSH_LOCAL_OXYGEN_EMPTY_B",
                        os.baseData.airPushDelta));
            }
            
            if (adsArtifact != null && adsArtifact.IsActive)
            {
                events.Add(
                    new GameNotificationEvent(++id,
                        NotificationChannel.Default,
                        "PUSH_LOCAL_ADS_ARTIFACT",
                        "PUSH_LOCAL_ADS_ARTIFACT_B",
                        (long)adsArtifact.Timer));
            }
            
            if (state.PaywallManager.CurrentPaywall.IsEnabled)
            {
                events.Add(
                    new GameNotificationEvent(++id,
                        NotificationChannel.Important,
                        "PUSH_LOCAL_PAYWALL_DISABLED",
                        "PUSH_LOCAL_PAYWALL_DISABLED_B",
                        (long)state.PaywallManager.CurrentPaywall.PenaltyTimer));
            }

            if (state.RepellerProcessor.IsEnabled)
            {
                events.Add(
                    new GameNotificationEvent(++id,
                        NotificationChannel.Important,
                        "PUSH_LOCAL_EGRO_DISABLED",
                        "PUSH_LOCAL_EGRO_DISABLED_B",
                        (long)state.RepellerProcessor.PenaltyTimer));
            }

            DailyBonusManager dbManager = shopingManager.State.DailyBonusManager;
            // Only when today's bonus is taken; the delay is TimeToNextBonus minus
            // TimeModule.ActualTime.
            if (dbManager.BonusIsTaken())
            {
                long diff = dbManager.TimeToNextBonus() - TimeModule.ActualTime;
                events.Add(
                    new GameNotificationEvent(++id,
                        NotificationChannel.Default,
                        "PUSH_LOCAL_DAILY_BONUS",
                        "PUSH_LOCAL_DAILY_BONUS_B",
                        diff));
            }
            
            // One absence reminder per configured day count, converted with 3600 * 24; for
            // example, days {1, 3} give delays 86400 and 259200.
            int[] timeDay = Configuration.data.LocalNotificationLackDays;
            
            for (int i = 0; i < timeDay.Length; i++)
            {
                events.Add(
                    new GameNotificationEvent(++id,
                        NotificationChannel.Important,
                        "PUSH_LOCAL_LACK_OF_PLAYER",
                        "PUSH_LOCAL_LACK_OF_PLAYER_B",
                        timeDay[i] * 3600 * 24));
            }
            
            // The simulation advances only this mock object; the real state is read just for the
            // starting flags below.
            GamingManager mockManager = gamingManager.CreateMockGamingManager();

            // These flags hold the last known condition, so each transition below is reported
            // once, at the first step where the mock state changes.
            bool resourceStorageIsNotFull = !gamingManager.State.BathyscapheModule.ResourceStorage.IsFull;
            bool stormIsActive = gamingManager.State.Journey.StormProcessor.StormIsActive;
            bool funnelIsFull = gamingManager.State.BathyscapheModule.Bathyscaphe.Accelerator.IsFull;
            bool oxygenStorageIsEmpty = state.BathyscapheModule.OxygenStorage.IsEmpty;

            IOfflineTickable mockTickable = mockManager;

            for (long i = deltaPerMinute; i <= Configuration.data.FutureEventsInterval; i += deltaPerMinute)
            {
                mockTickable.OfflineTick(deltaPerMinute);

                // The booster event also requires that the mock paywall is not enabled at that
                // step; once reported, it is not reported again.
                if (!funnelIsFull 
                    && mockManager.State.BathyscapheModule.Bathyscaphe.Accelerator.IsFull 
                    && !mockManager.State.PaywallManager.CurrentPaywall.IsEnabled)
                {
                    events.Add(
                        new GameNotificationEvent(++id,
                            NotificationChannel.Default,
                            "PUSH_LOCAL_BOOSTER",
                            "PUSH_LOCAL_BOOSTER_B",
                            i));

                    funnelIsFull = true;
                }
                
                if (!oxygenStorageIsEmpty && mockManager.State.BathyscapheModule.OxygenStorage.IsEmpty)
                {
                    events.Add(
                        new GameNotificationEvent(++id,
                            NotificationChannel.Important,
                            "PUSH_LOCAL_OXYGEN",
                            "PUSH_LOCAL_OXYGEN_B",
                            i));
                    
                    oxygenStorageIsEmpty = true;
                }

                if (resourceStorageIsNotFull && mockManager.State.BathyscapheModule.ResourceStorage.IsFull)
                {
                    events.Add(
                        new GameNotificationEvent(++id,
                            NotificationChannel.Important,
                            "PUSH_LOCAL_RESOURCE_STORAGE",
                            "PUSH_LOCAL_RESOURCE_STORAGE_B",
                            i));

                    resourceStorageIsNotFull = false;
                }

                // Checked at every step with no flag, so each step where the mock journey reports
                // a location update adds its own event.
                if (mockManager.State.Journey.CheckUpdateLocation())
                {
                    events.Add(
                        new GameNotificationEvent(++id,
                            NotificationChannel.Important,
                            "PUSH_LOCAL_NEW_LOCATION",
                            "PUSH_LOCAL_NEW_LOCATION_B",
                            i));
                }

                // Storm start and end toggle the same flag, so several storms within the interval
                // each produce a begin and an end event.
                if (!stormIsActive && mockManager.State.Journey.StormProcessor.StormIsActive)
                {
                    events.Add(
                        new GameNotificationEvent(++id,
                            NotificationChannel.Important,
                            "PUSH_LOCAL_STORM_BEGAN",
                            "PUSH_LOCAL_STORM_BEGAN_B",
                            i));

                    stormIsActive = true;
                }

                if (stormIsActive && !mockManager.State.Journey.StormProcessor.StormIsActive)
                {
                    events.Add(
                        new GameNotificationEvent(++id,
                            NotificationChannel.Default,
                            "PUSH_LOCAL_STORM_ENDED",
                            "PUSH_LOCAL_STORM_ENDED_B",
                            i));

                    stormIsActive = false;
                }
            }

            mockManager = null;

            return events;
        }

        /// <summary>
        /// Clamps the elapsed time to at least 1 and at most maxOfflineTime before passing it on.
        /// For example, 0 or a negative gap becomes 1, and 400000 becomes 259200. Only managers
        /// from GetAllManagersInArray that implement IOfflineTickable are advanced.
        /// </summary>
        private void OfflineTick(float tickTime)
        {
            tickTime = Mathf.Min(tickTime, maxOfflineTime);
            tickTime = Mathf.Max(tickTime, 1f);
            
            for (int i = 0; i < offlineTickables.Count; i++)
                offlineTickables[i].OfflineTick(tickTime);
        }
        
        /// <summary>
        /// The managers listed here are the only ones sorted into the lifecycle and save lists.
        /// </summary>
        private object[] GetAllManagersInArray()
        {
            return new object[]
            {
                saveManager,
                playersManager,
                gamingManager,
                shopingManager,
                alertingManager,
                messagingManager,
                advertisementManager,
                propertiesManager,
                tutorialManager
            };
        }
        
        /// <summary>
        /// Adds each manager that implements T, using an as-cast so others are skipped, and keeps
        /// the array order.
        /// </summary>
        private void PutValidManagersToList<T>(object[] managers, List<T> list) where T : class
        {
            for (int i = 0; i < managers.Length; i++)
            {
                T t = managers[i] as T;
                if (t != null)
                    list.Add(t);
            }
        }

        #endregion

        #region InterfaceImplementation
        /// <summary>
        /// Registration and update both go through the same UpdatePlayer call.
        /// </summary>
        void IGameAdapter.RegisterPlayer(string nickname, string icon, string country, Block onSuccess, FailBlock onFail)
        {
            playersManager.UpdatePlayer(nickname, icon, country, onSuccess, onFail);
        }

        void IGameAdapter.UpdatePlayer(string nickname, string icon, string country, Block onSuccess, FailBlock onFail)
        {
            playersManager.UpdatePlayer(nickname, icon, country, onSuccess, onFail);
        }

        /// <summary>
        /// Succeeds at once when the shop can cover the amount. Otherwise it computes the
        /// shortfall, hides the clans UI and requests a not-enough-currency alert. For example,
        /// needing 50 with 30 held gives a shortfall of 20. Either outcome shows the clans UI
        /// again, and failure reports code -200 with the alert's message.
        /// </summary>
        void IGameAdapter.PrepareForSpendCurrency(PDouble currency, Block onSuccess, FailBlock onFail)
        {
            if (shopingManager.CanSpendHardCurrency((CurrencyAmount)currency))
            {
                DelegateUtils.SafeInvoke(onSuccess);
            }
            else
            {
                CurrencyAmount needAmount = new CurrencyAmount(currency) - shopingManager.State.HardCurrency;
                
                app.HideClans();
                
                repository.AlertingProvider.RequestNotEnoughHardCurrencyAlert(needAmount, 
                    () =>
                    {
                        app.ShowClans();
                        DelegateUtils.SafeInvoke(onSuccess);
                    }, 
                    (code, message) =>
                    {
                        app.ShowClans();
                        DelegateUtils.SafeInvoke(onFail, -200L, message);
                    });
            }
        }

        void IGameAdapter.AddCurrency(PDouble currency)
        {
            repository.ShopingProvider.AddHardCurrency((CurrencyAmount)currency);
        }
        
        /// <summary>
        /// Analytics are recorded only in the success callback; no failure callback is passed.
        /// </summary>
        void IGameAdapter.SpendCurrency(PDouble currency, PlaceOfSpendResources place)
        {
            repository.ShopingProvider.SpendHardCurrency((CurrencyAmount)currency, 
                () =>
                {
                    AnalyticsManager.Instance.SpendHardCurrencyFromClans(place, currency);
                }, null);
        }
        
        /// <summary>
        /// The clans UI is hidden while the reward is applied and shown again through the
        /// completion callback; GiveClanTopReward follows the same pattern.
        /// </summary>
        void IGameAdapter.GiveClanBattleReward(int battlePosition)
        {
            app.HideClans();
            repository.GamingManagerProvider.ApplyClanBattleReward(battlePosition, app.ShowClans);
        }

        void IGameAdapter.GiveClanTopReward(int topPosition)
        {
            app.HideClans();
            repository.GamingManagerProvider.ApplyClanTopReward(topPosition, app.ShowClans);
        }

        /// <summary>
        /// Combines kilometers and meters into one kilometer value; for example, 12 km and 350 m
        /// give 12.35.
        /// </summary>
        JSONNode IGameAdapter.GenerateAdditionalScoreData()
        {
            JSONNode node = new JSONObject();
            node["kilometer"] = gamingManager.State.Journey.Kilometers + gamingManager.State.Journey.Meters * 0.001;
            return node;
        }
        
        JSONNode IGameAdapter.ToJson()
        {
            return saveManager.ToJson();
        }
        #endregion

        /// <summary>
        /// Only reports a warning when the date falls in or before the epoch year, as a zero
        /// timestamp would; it does not change the offline tick that follows.
        /// </summary>
        private void CheckForInvalidOfflineDate(DateTime date)
        {
            if(date.Year <= DateUtils.epoch.Year)
                AnalyticsManager.Instance.WarningInvalidEpoch(date.Year);
        }
        
        /// <summary>
        /// Each property reads the controller's field at access time. A manager that reads a
        /// provider inside its own constructor gets null for any manager built after it; for
        /// example, ShopingProvider is still null while GamePlayersManager is being constructed.
        /// </summary>
        private class ProvidersRepository : IProvidersRepository
        {
            private GameController gameController;

            internal ProvidersRepository(GameController gameController)
            {
                this.gameController = gameController;
            }
            
            public GameConfiguration GameConfiguration
            {
                get
                {
                    return gameController.Configuration;
                }
            }

            public IGameProvider GameProvider
            {
                get
                {
                    return gameController;
                }
            }
            
            public IPlayerProvider PlayerProvider
            {
                get
                {
                    return gameController.playersManager;
                }
            }

            public IGamingManagerProvider GamingManagerProvider
            {
                get
                {
                    return gameController.gamingManager;
                }
            }

            public IShopingProvider ShopingProvider
            {
                get
                {
                    return gameController.shopingManager;
                }
            }

            public IAlertingProvider AlertingProvider
            {
                get
                {
                    return gameController.alertingManager;
                }
            }

            public IAdvertisementProvider AdvertisementProvider
            {
                get
                {
                    return gameController.advertisementManager;
                }
            }

            public ISaveProvider SaveProvider
            {
                get
                {
                    return gameController.saveManager;
                }
            }

            public PropertiesManager PropertiesManager
            {
                get { return gameController.propertiesManager; }
            }

            public TutorialManager TutorialManager
            {
                get { return gameController.tutorialManager; }
            }
        }
    }
}
