/*
 * Runs the gameplay simulation for one save slot: it owns a GamingState loaded from the "gmng"
 * save entry and advances it through online ticks, offline catch-up ticks and accelerated teleport
 * runs. Each path passes through InternalOnlineTick or InternalOfflineTick, which gate on tutorial
 * progress and the paywall and then hand time to MoveTick, where movement is split into steps and
 * effects are recalculated. Paywall events switch the rockfall between standard and hard modes,
 * and a location change resets the paywall. Teleport state lives in three flags: ApplyTeleport
 * raises the show flag, TeleportTick runs the simulation, and SetTeleportEnded closes the cycle.
 */
using System;
using System.Collections;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
    using RewardContainer = ChestsDataContainer;

    internal class GamingManager : IGamingManager, ITickable, IOfflineTickable, ISaveable, IGamingManagerProvider, IPostInitiable
    {
        #region Fields

        private const string saveKey = "gmng";

        /// <summary>
        /// Longest span, in seconds, that a single teleport step simulates.
        /// </summary>
        private const float teleportMaxDelta = 30;
        /// <summary>
        /// Number of teleport steps run before TeleportTick yields a frame, so one frame covers at
        /// most 40 × 30 = 1200 simulated seconds.
        /// </summary>
        private const int maxTeleportIterationsCount = 40;
        /// <summary>
        /// Longest span, in seconds, of one offline movement chunk; offline statistics are
        /// therefore checked only at this granularity.
        /// </summary>
        private const float offlineTickMaxTime = 60;

        private IProvidersRepository repository;

        private GameConfiguration gameConfiguration;

        private Subject<Null> onRecalculated = new Subject<Null>();
        private Subject<TeleportData> onTeleportShowStarted = new Subject<TeleportData>();
        private Subject<Null> onTeleportEnded = new Subject<Null>();

        private GamingState state;

        /// <summary>
        /// teleportIsActive is true while TeleportTick runs, and online ticks skip the simulation
        /// then. teleportWaiting is set when the run finishes and cleared by SetTeleportEnded.
        /// teleportIsShow is raised by ShowTeleport.
        /// </summary>
        private bool teleportIsActive = false;
        private bool teleportWaiting = false;
        private bool teleportIsShow = false;

        private float timer;

        #endregion


        #region Properties

        public IObservable<TeleportData> OnTeleportShowStarted { get { return onTeleportShowStarted; } }
        public IObservable<Null> OnTeleportEnded { get { return onTeleportEnded; } }

        public IGamingState State { get { return state; } }

        public Traveling.Journey Journey { get { return state.Journey; } }

        public bool TeleportIsActive { get { return teleportIsActive; } }
        public bool TeleportWaiting { get { return teleportWaiting; } }
        public bool TeleportIsShow { get { return teleportIsShow; } }
        

        public IObservable<Null> OnRecalculated { get { return onRecalculated; } }

        public bool IsMock { get; private set; }

        #endregion


        #region .ctor

        internal GamingManager(IProvidersRepository repository)
        {
            IsMock = false;

            this.repository = repository;
            gameConfiguration = repository.GameConfiguration;

            // When no entry exists under the key, the null-conditional passes null data to
            // GamingState.
            var saveData = repository.SaveProvider.GetSaveDataByKey(saveKey);
            state = new GamingState(repository, saveData?.data);

            Initialization();
        }

        //mock constructor
        internal GamingManager(GamingState state, IProvidersRepository repository)
        {
            IsMock = true;

            gameConfiguration = repository.GameConfiguration;

            // Works on a new GamingState built from the given one, and IsMock makes offline ticks
            // skip the lucky wheel, the tutorial gate and the offline statistics.
            this.state = new GamingState(state, gameConfiguration);

            Initialization();
        }

        #endregion


        #region Methods

        private void Initialization() {
            // Subscribes to both paywall events first, then picks the rockfall mode that matches
            // the paywall's current state, so the mode is right even before any event fires.
            state.PaywallManager.OnPaywallDisabled.Subscribe(StartStandartRockfall);
            state.PaywallManager.OnPaywallMustBeEnabled.Subscribe(StartHardRockfall);

            if (state.PaywallManager.CurrentPaywall.IsCanBeEnabled)
            {
                StartHardRockfall(null);
            }
            else {
                StartStandartRockfall(null);
            }

            // UniRx reactive properties replay their current value to a new subscriber, so this
            // handler can run once during initialization.
            state.Journey.LevelProcessor.MetaLevel.OnLocationIdChanged.Subscribe(_ => OnLocationIdChanged());
        }

        public GamingManager CreateMockGamingManager()
        {
            return new GamingManager(state, repository);
        }

        #region Teleport

        /// <summary>
        /// Only starts the teleport presentation; the simulation itself runs in TeleportTick. A
        /// positive cost goes through SpendHardCurrency, and the callback and show run inside its
        /// completion. A free teleport runs them at once. In both cases successCallback runs before
        /// ShowTeleport.
        /// </summary>
        public void ApplyTeleport(TeleportData teleport, Block successCallback = null)
        {
            if (teleport == null) {
                return;
            }

            if (teleport.cost > (CurrencyAmount)0) {
                repository.ShopingProvider.SpendHardCurrency(teleport.cost, () => 
                {
                    successCallback?.SafeInvoke();
                    ShowTeleport(teleport);
                });
            } else {
                successCallback?.SafeInvoke();
                ShowTeleport(teleport);
            }
        }

        public void SetTeleportEnded() {
            // Ignored unless a teleport show was started, so a repeated call neither re-emits the
            // event nor clears teleportWaiting.
            if (teleportIsShow == false) {
                return;
            }

            teleportIsShow = false;
            onTeleportEnded.OnNext(null);

            teleportWaiting = false;
        }

        #endregion

        #region IPostInitiable impementation

        void IPostInitiable.PostInit()
        {
            ((IPostInitiable)state.QuestManager).PostInit();
            ((IPostInitiable)state.BathyscapheModule.OxygenStorage).PostInit();
            ((IPostInitiable)state.LuckyWheelManager).PostInit();
        }

        public void OnPostInstallReported()
        {
            // Saves immediately so the reported flag persists.
            state.PostInstallReported = true;
            repository.SaveProvider.Save();
        }

        #endregion

        /// <summary>
        /// Coroutine that fast-forwards teleport.time seconds of play in steps of at most 30 s,
        /// with teleport flags set on each step. For example, 100 s runs as 30, 30, 30 and 10. The
        /// save blocker stays registered for the whole run. Afterwards the manager saves, forces a
        /// score update and invokes successCallback, leaving teleportWaiting set until
        /// SetTeleportEnded.
        /// </summary>
        public IEnumerator TeleportTick(TeleportData teleport, Block successCallback)
        {
            teleportIsActive = true;

            state.OceanRewardProcessor.OverrideRewardAppearance(teleport.rewardCount, teleport.betweenRewardTime);

            float availableDt = teleport.time;
            int teleportIterationCounter = 0;

            repository.SaveProvider.RegisterSaveBlocker(this);
            // The 0.001 threshold ends the loop despite float rounding in the repeated
            // subtraction.
            while (availableDt > 0.001f)
            {
                teleportIterationCounter++;

                float dt = Math.Min(availableDt, teleportMaxDelta);

                InternalOnlineTick(dt, true);
                availableDt -= dt;

                if(teleportIterationCounter == maxTeleportIterationsCount)
                {
                    // Resets the counter so the coroutine yields once every 40 steps, not only
                    // after the 40th.
                    teleportIterationCounter = 0;
                    yield return null;
                }
            }
            repository.SaveProvider.UnregisterSaveBlocker(this);

            teleportIsActive = false;
            teleportWaiting = true;

            repository.SaveProvider.Save();
            repository.GameProvider.ForceUpdateScore();

            successCallback.SafeInvoke();
        }

        #region Lucky wheel

        public LuckyWheelReward CreateLuckyWheelReward(LuckyWheelReward.Base rewardBase)
        {
            if (rewardBase == null)
            {
                return null;
            }

            var reward = new LuckyWheelReward(rewardBase,
                                              State.Journey,
                                              State.BathyscapheModule,
                                              State.ResourceFactory);
            return reward;
        }

        public void ApplyLuckyWheelReward(LuckyWheelReward reward, System.Action<IChest> onChestReward = null)
        {
            // A reward type not matched below is silently ignored.
            if (reward == null) { return; }

            switch (reward.Type)
            {
                case TypeReward.Sale:
                    repository.ShopingProvider.EnableSale(reward.SalePower, reward.SaleTime);
                    break;
                case TypeReward.SoftPPS:
                    repository.ShopingProvider.AddSoftCurrency(reward.SoftCurrency);
                    break;
                case TypeReward.Resource:
                    State.BathyscapheModule.ResourceStorage.AddResourcePack(reward.ResourcePack);
                    break;
                case TypeReward.Keys:
                    repository.ShopingProvider.AddChestKey(reward.Keys);
                    break;
                case TypeReward.Chest:
                    // Only chest rewards produce an object for the caller; the chest is opened
                    // before onChestReward receives it.
                    var chest = State.Journey.ChestsProcessor.OpenChestById(reward.ChestId);
                    onChestReward?.Invoke(chest);
                    break;
                case TypeReward.HardCurrency:
                    repository.ShopingProvider.AddHardCurrency(reward.HardCurrency);
                    break;
                case TypeReward.Effect:
                    State.EffectProcessor.CreateEffect(reward.EffectId, reward.EffectPower, reward.EffectTime, reward.EffectSpace);
                    break;
            }
        }
        #endregion

        #region ITickable implementation

        void ITickable.Tick(float dt)
        {
            ((ITickable)State.LuckyWheelManager).Tick(dt);

            // Counts whole seconds of session time. Leftover fractions carry into the next tick:
            // 0.7 s plus a 0.5 s tick gives one second and leaves 0.2. Only one second is added
            // per tick, so a 3 s tick is counted over the following ticks.
            timer += dt;
            if (timer >= 1) {
                timer--;
                state.TotalSessionTime++;
                state.CurrentSessionTime++;
            }

            // Session time and the lucky wheel keep running during a teleport, but the simulation
            // is left to TeleportTick.
            if (teleportIsActive) {
                return;
            }

            InternalOnlineTick(dt);
        }

        #endregion

        #region IOfflineTickable implementation

        void IOfflineTickable.OfflineTick(float dt)
        {
            if (IsMock == false) {
                ((IOfflineTickable)State.LuckyWheelManager).OfflineTick(dt);
            }

            InternalOfflineTick(dt);
        }

        #endregion

        #region IGamingManagerProvider implementation

        void IGamingManagerProvider.ApplyClanBattleReward(int battlePosition, Block onSuccess)
        {
            // Looks up the reward chest by battle position in the configured collection. When no
            // chest matches, it logs a warning and returns without calling onSuccess.
            RewardContainer rewards = repository.GameConfiguration.collections.battleChests;
            Chest.Base rewardChest = rewards.GetById(battlePosition);
            if (rewardChest == null)
            {
                Debug.LogWarning("chestData is \"null\"");
                return;
            }
            var chest = State.Journey.ChestsProcessor.OpenChest(rewardChest);
            repository.AlertingProvider.TakeChest(chest, onSuccess);
        }

        void IGamingManagerProvider.ApplyClanTopReward(int topPosition, Block onSuccess)
        {
            // Same flow as the battle reward, but it reads the top-position chest collection.
            RewardContainer rewards = repository.GameConfiguration.collections.battleTopChests;
            Chest.Base rewardChest = rewards.GetById(topPosition);
            if (rewardChest == null)
            {
                Debug.LogWarning("chestData is \"null\"");
                return;
            }
            var chest = State.Journey.ChestsProcessor.OpenChest(rewardChest);
            repository.AlertingProvider.TakeChest(chest, onSuccess);
        }

        #endregion

        private void CommonTick(float dt)
        {
            state.ArtifactProcessor.Tick(dt);
        }

        private void InternalOnlineTick(float totalDt, bool isTeleportTick = false)
        {
            // Until the basic tutorial is complete, the only work done is a pending recalculation.
            if(repository.TutorialManager.State.BasicTutorialCompleted == false) {
                if(state.BathyscapheModule.NeedRecalculate) {
                    Recalculate();
                }
                return;
            }

            CommonTick(totalDt);

            float dt = totalDt;

            // Artifacts have already ticked, but with empty oxygen nothing else advances.
            if(state.BathyscapheModule.OxygenStorage.IsEmpty) {
                return;
            }

            if(isTeleportTick == false) {
                state.Rockfall.Tick(totalDt);
            }
            state.RepellerProcessor.Tick(totalDt, isTeleportTick);

            // The current paywall returns how much of the tick may be simulated, and only that
            // amount reaches MoveTick.
            dt = state.PaywallManager.CurrentPaywall.Tick(totalDt, isTeleportTick);

            float remainDt = MoveTick(dt, false, isTeleportTick);

            // These processors run only in normal play and receive MoveTick's returned air-limited
            // time, which is 0 when the journey needs no air.
            if (isTeleportTick == false) {
                state.Journey.OnlineTick(remainDt);
                state.OceanRewardProcessor.OnlineTick(remainDt);
                state.RocketsProcessor.OnlineTick(remainDt);
            }
        }

        private void InternalOfflineTick(float totalDt)
        {
            // Mock managers skip the tutorial gate and always simulate.
            if(IsMock == false && repository.TutorialManager.State.BasicTutorialCompleted == false) {
                if(state.BathyscapheModule.NeedRecalculate) {
                    Recalculate();
                }
                return;
            }

            CommonTick(totalDt);

            state.RepellerProcessor.OfflineTick(totalDt);

            float dt = state.PaywallManager.CurrentPaywall.OfflineTick(totalDt);

            // Nothing more runs if the paywall leaves no offline time.
            if(dt <= 0) {
                return;
            }

            bool checkStorageFill = false;
            bool checkOxygenEnd = false;

            if(IsMock == false) {
                state.OfflineStatistic.timeInOffline = totalDt;
                state.OfflineStatistic.milesStart = state.Journey.Kilometers;
                state.OfflineStatistic.resourceStart = state.BathyscapheModule.ResourceStorage.TotalAmount;
                // A storage-full or oxygen-empty moment is tracked only if that condition did not
                // already hold when the offline period began.
                state.OfflineStatistic.checkStorageFill = state.BathyscapheModule.ResourceStorage.IsFull == false;
                state.OfflineStatistic.checkOxygenEnd = state.BathyscapheModule.OxygenStorage.IsEmpty == false;

                checkStorageFill = state.OfflineStatistic.checkStorageFill;
                checkOxygenEnd = state.OfflineStatistic.checkOxygenEnd;
            }
            
            // The offline clock starts at the time the paywall consumed. For example, with totalDt
            // 300 and a paywall return of 200 it starts at 100, the chunks are 60, 60, 60 and 20,
            // and storage that fills during the second chunk is recorded as 220.
            float currentOfflineTime = totalDt - dt;

            while(dt > 0.001f) {
                float currentDt = Mathf.Min(dt, offlineTickMaxTime);

                MoveTick(currentDt, true);
                dt -= currentDt;

                currentOfflineTime += currentDt;

                if(IsMock == false) {
                    if(checkStorageFill && state.BathyscapheModule.ResourceStorage.IsFull) {
                        checkStorageFill = false;
                        state.OfflineStatistic.storageFillDelta = currentOfflineTime;
                    }
                    if(checkOxygenEnd && state.BathyscapheModule.OxygenStorage.IsEmpty) {
                        checkOxygenEnd = false;
                        state.OfflineStatistic.oxygenEndDelta = currentOfflineTime;
                    }
                }
            }

            if(IsMock == false) {
                state.OfflineStatistic.milesEnd = state.Journey.Kilometers;
                state.OfflineStatistic.resourceEnd = state.BathyscapheModule.ResourceStorage.TotalAmount;
            }
        }

        /// <summary>
        /// Advances journey timers once for the whole span, then simulates in steps that the
        /// bathyscaphe and the effect processor may each shorten. After each step it recalculates
        /// if effects became invalid or the module asks for it. When the journey needs air outside
        /// a teleport, the journey moves only for the air that TakeAir grants. Returns the total of
        /// that granted time, which is 0 when no air is taken.
        /// </summary>
        private float MoveTick(float totalDt, bool isOfflineTick = false, bool isTeleportTick = false)
        {
            state.Journey.TimersTick(totalDt, isOfflineTick, isTeleportTick);

            float airSpent = 0;

            float availableDt = totalDt;
            while (availableDt > 0.001f)
            {
                float dt = state.BathyscapheModule.CalculateTimeToProcess(availableDt);
                dt = state.EffectProcessor.CalculateTimeToProcess(dt);

                state.EffectProcessor.Tick(dt);
                state.BathyscapheModule.Tick(dt);

                // Recalculation runs inside the loop so the next step's time limits use the
                // updated parameters.
                bool needRecalculate = (state.EffectProcessor.IsEffectsValid == false);
                needRecalculate = needRecalculate || state.BathyscapheModule.NeedRecalculate ;
                if (needRecalculate)
                {
                    Recalculate();
                }

                float journeyDt = dt;
                if (isTeleportTick == false && state.Journey.NeedAir)
                {
                    journeyDt = state.BathyscapheModule.OxygenStorage.TakeAir(dt);
                    airSpent += journeyDt;
                }

                state.Journey.MoveTick(journeyDt, isOfflineTick);

                availableDt -= dt;
            }

            return airSpent;
        }

        private void StartStandartRockfall(Null @null) {
            var paywaleManager = state.PaywallManager.CurrentPaywall;
            // A standard rockfall is never started while the paywall is enabled or can be enabled.
            // Otherwise the player is restarted every time, even when the standard rockfall is
            // already running.
            if(paywaleManager.IsCanBeEnabled || paywaleManager.IsEnabled) {
                return;
            }

            state.Rockfall.Player.Restart();

            if(state.Rockfall.Isinitialized && state.Rockfall.Type == RockfallType.Standart) {
                return;
            }

            var rockConfig = gameConfiguration.data.rockfallStandart;
            state.Rockfall.StartStandartRockfall(rockConfig);
        }

        private void StartHardRockfall(Null @null) {
            if(state.PaywallManager.CurrentPaywall.IsCanBeEnabled == false) {
                return;
            }

            // Switching from standard to hard keeps the player's progress; the player restarts
            // only when the rockfall had never been initialized.
            if(state.Rockfall.Isinitialized && state.Rockfall.Type == RockfallType.Hard) {
                return;
            }

            if(state.Rockfall.Isinitialized == false) {
                state.Rockfall.Player.Restart();
            }

            var rockConfig = gameConfiguration.data.rockfallHard;
            state.Rockfall.StartHardRockfall(rockConfig);
        }

        private void OnLocationIdChanged() {
            if (Journey.NewLocation) {
                state.PaywallManager.CurrentPaywall.Reset();
            }
        }

        /// <summary>
        /// Effects are validated first, modules then reset in PrepareForRecalculate, effects are
        /// applied to this manager, and ApplyParameters runs on the bathyscaphe, journey and
        /// paywall in that order. Subscribers to OnRecalculated are notified last, after all values
        /// are set.
        /// </summary>
        private void Recalculate()
        {
            state.EffectProcessor.ValidateEffects();

            PrepareForRecalculate();
            state.EffectProcessor.ApplyTo(this);
            ApplyParameters();

            onRecalculated.OnNext(null);
        }

        private void PrepareForRecalculate()
        {
            state.BathyscapheModule.PrepareForRecalculate();
            state.Journey.PrepareForRecalculate();
            state.PaywallManager.PrepareForRecalculate();
        }

        private void ApplyParameters()
        {
            state.BathyscapheModule.ApplyParameters();
            state.Journey.ApplyParameters();
            state.PaywallManager.ApplyParameters();
        }

        private void ShowTeleport(TeleportData teleport) {
            teleportIsShow = true;
            onTeleportShowStarted.OnNext(teleport);
        }

        #endregion


        #region ISaveable impelentation

        SaveData ISaveable.ToSaveData()
        {
            // Stored under the same key the constructor reads back.
            return new SaveData(saveKey, state.ToJSON());
        }

        #endregion
    }
}
