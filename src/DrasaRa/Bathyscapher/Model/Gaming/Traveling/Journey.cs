/*
 * Tracks distance travelled as whole kilometers plus fractional meters. It drives the current
 * level from movement ticks and owns the processors for levels, chests, storm, lucky bonus,
 * bathyscaphe offer and location flags, each restored from its own sub-node of the save. MoveTick
 * turns elapsed time into level work through speed. The time the level consumed adds meters and
 * extracts resources into storage, and any unconsumed time is fed back once the level has
 * advanced. Kilometers also drive an odometer that wraps every million kilometers, with a reset
 * count always re-derived from the total.
 */
using System;

using UnityEngine;

using UniRx;
using SimpleJSON;
using TorroLor;

using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Storm;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyBonus;
using DrasaRa.Bathyscapher.Model.Gaming.BathyscapheOffer;
using DrasaRa.Bathyscapher.Model.Gaming.LocationFlags;

namespace DrasaRa.Bathyscapher.Model.Gaming.Traveling
{
    public class Journey : IEncodable
    {
        private const string kilometersKey = "km";
        private const string metersKey = "m";
        private const string amountOfOdometerResetKey = "odmtr_rst";
        private const string levelProcessorKey = "lvl_prcssr";
        private const string chestsProcessorKey = "chst_prcssr";
        private const string stormProcessorKey = "strm_prcssr";
        private const string luckyBonusProcessorKey = "lck_bns_prcssr";
        private const string bathyscapheOfferProcessorKey = "bt_offr_prcssr";
        private const string locationFlagsProcessorKey = "lctn_flgs_prcssr";
        private const string lastLocationKey = "lst_lctn";

        /// <summary>
        /// Leftover time at or below this ends the MoveTick loop, so float residue never spins it
        /// again.
        /// </summary>
        private const float tickMinTime = 0.00001f;
        /// <summary>
        /// The reset count is kilometers divided by this. For example, 2,350,000 km gives 2 resets
        /// and an odometer reading of 350,000.
        /// </summary>
        private const long maxKilometrsOdometer = 1000000L;

        private ReactiveProperty<PLong> kilometers = null;
        private ReactiveProperty<PFloat> meters = new ReactiveProperty<PFloat>(0L);

        /// <summary>
        /// Location id last acknowledged. CheckUpdateLocation compares it with the meta level's
        /// location, and OnLevelChanged sets NewLocation when a level's location is above it.
        /// </summary>
        private int lastLocationId = 0;

        private PLong amountOfOdometerReset = 0L;

        #region DiResolvers
        private BathyscapheModule bathyscapheModule = null;
        private ResourceFactory resourceFactory = null;
        private ISaveProvider saveProvider = null;
        #endregion

        private Subject<Null> onAmountOfOdometerResetChanged = new Subject<Null>();

        /// <summary>
        /// Subscription to the installed bathyscaphe's extraction speed updates. It is disposed and
        /// replaced on every install.
        /// </summary>
        private IDisposable bathyscapheSub = null;

        public Journey
        (
            BathyscapheModule bathyscapheModule, IGamingState gamingState, IProvidersRepository repository, GameConfiguration gameConfiguration,
            ResourceFactory resourceFactory, JSONNode saveData
        )
        {
            this.bathyscapheModule = bathyscapheModule;
            this.resourceFactory = resourceFactory;
            if (repository != null)
                saveProvider = repository.SaveProvider;

            // Kilometers and meters are saved as strings by ToJSON and parsed back here. They
            // start at zero without a save.
            this.kilometers = new ReactiveProperty<PLong>(saveData != null ? PLong.Parse(saveData[kilometersKey].Value) : 0L);
            this.meters = new ReactiveProperty<PFloat>(saveData != null ? PFloat.Parse(saveData[metersKey].Value) : 0L);
            this.amountOfOdometerReset = saveData != null ? saveData[amountOfOdometerResetKey].AsLong : 0L;
            // The saved reset count is not taken as is: when it differs from kilometers /
            // maxKilometrsOdometer, it is recomputed and the change event fires.
            if (this.amountOfOdometerReset != this.kilometers.Value / maxKilometrsOdometer)
            {
                this.amountOfOdometerReset = this.kilometers.Value / maxKilometrsOdometer;
                this.onAmountOfOdometerResetChanged.OnNext(null);
            }

            // LevelProcessor must exist before lastLocationId gets its default and before
            // OnLevelChanged runs, since both read it.
            this.LevelProcessor = new LevelProcessor(gameConfiguration, gamingState, this.bathyscapheModule, this.resourceFactory, saveData != null ? saveData[levelProcessorKey] : null);
            this.ChestsProcessor = new ChestsProcessor(repository, gameConfiguration, gamingState, this, this.bathyscapheModule, this.resourceFactory, saveData != null ? saveData[chestsProcessorKey] : null);
            StormProcessor = new StormProcessor(gameConfiguration.data.storm, this, gamingState, repository, saveData != null ? saveData[stormProcessorKey] : null);
            LuckyBonusProcessor = new LuckyBonusProcessor(gamingState, repository, saveData != null ? saveData[luckyBonusProcessorKey] : null);
            BathyscapheOfferProcessor = new BathyscapheOfferProcessor(gamingState, repository, saveData != null ? saveData[bathyscapheOfferProcessorKey] : null);

            // Without a save, the starting location counts as already seen, so a fresh game does
            // not raise NewLocation.
            this.lastLocationId = saveData != null ? saveData[lastLocationKey].AsInt : this.LevelProcessor.MetaLevel.LocationId;

            this.LevelProcessor.OnLevelChanged.Subscribe(OnLevelChanged);
            // Evaluated once by hand for the loaded level, in addition to the subscription above
            // for later changes.
            OnLevelChanged(this.LevelProcessor.Level);

            // Created only after level and location state are settled, so anything it reads from
            // this journey at construction sees the loaded values.
            LocationFlagsProcessor = new LocationFlagsProcessor(gameConfiguration, this, repository, saveData != null ? saveData[locationFlagsProcessorKey] : null);

            this.bathyscapheModule.OnBathyscapheInstalled.Subscribe(OnBathyscapheInstalled);
        }

        public bool NewLocation { get; private set; }

        public long Kilometers { get { return (long)this.kilometers.Value; } }
        /// <summary>
        /// For example, 1,200,000 km with 1 reset reads 200,000.
        /// </summary>
        public long OdometerKilometers { get { return (long)(this.kilometers.Value - (maxKilometrsOdometer * this.amountOfOdometerReset)); } }
        public float Meters { get { return (float)this.meters.Value; } }
        public long AmountOfOdometerReset { get { return (long)this.amountOfOdometerReset; } }

        public CurrencyAmount SoftCurrencyPerSecond { get; private set; }

        public LevelProcessor LevelProcessor { get; private set; }
        public ChestsProcessor ChestsProcessor { get; private set; }
        public StormProcessor StormProcessor { get; private set; }
        public LuckyBonusProcessor LuckyBonusProcessor { get; private set; }
        public BathyscapheOfferProcessor BathyscapheOfferProcessor { get; private set; }
        public LocationFlagsProcessor LocationFlagsProcessor { get; private set; }

        public IObservable<PLong> OnKilometersChanged { get { return this.kilometers; } }
        public IObservable<PFloat> OnMetersChanged { get { return this.meters; } }
        public IObservable<Null> OnAmountOfOdometerResetChanged { get { return this.onAmountOfOdometerResetChanged; } }

        /// <summary>
        /// True whenever there is a current level.
        /// </summary>
        public bool NeedAir { get { var level = LevelProcessor.Level; return level != null; } }

        ~Journey()
        {
            if (bathyscapheSub != null)
                bathyscapheSub.Dispose();
            bathyscapheSub = null;
        }

        /// <summary>
        /// Online ticks advance chests only. Movement and timers have their own tick methods.
        /// </summary>
        internal void OnlineTick(float dt)
        {
            ChestsProcessor.Tick(dt);
        }

        /// <summary>
        /// Speed is the offline speed for offline ticks and the resulting speed otherwise. For
        /// example, dt 10 s at 5 m/s asks the level for 50 m. If it reports 30 m of leftover work,
        /// 6 s come back unprocessed. The other 4 s add 20 m and extract resources, the completed
        /// level is replaced, and the loop runs again with dt 6.
        /// </summary>
        public void MoveTick(float dt, bool offlineTick)
        {
            var speed = offlineTick ? bathyscapheModule.OfflineSpeed : bathyscapheModule.ResultingSpeed;
            while (dt > tickMinTime)
            {
                var level = LevelProcessor.Level;
                float unprocessedTime = 0f;

                unprocessedTime = level.ProcessMeters(dt, speed);

                // Nothing was consumed and the level is not done, so another pass would make no
                // progress.
                if (dt == unprocessedTime && !level.IsCompleted)
                {
                    break;
                }

                ProcessMetersMove(level, dt, unprocessedTime, speed);

                // True only when the level was completed and replaced. Earnings per second are
                // then recalculated for the new meta level.
                if(LevelProcessor.ValidateLevel())
                {
                    UpdateSoftCurrencyPerSecond();
                }

                dt = unprocessedTime;

                LocationFlagsProcessor.Check();
            }
        }

        public void PrepareForRecalculate()
        {
            ChestsProcessor.PrepareForRecalculate();
        }

        public void ApplyParameters()
        {
            ChestsProcessor.ApplyParameters();
        }

        /// <summary>
        /// Returns true once per location change. It records the new location, clears NewLocation
        /// and saves if a save provider was given.
        /// </summary>
        public bool CheckUpdateLocation()
        {
            if (lastLocationId != LevelProcessor.MetaLevel.LocationId)
            {
                lastLocationId = LevelProcessor.MetaLevel.LocationId;
                NewLocation = false;
                if (saveProvider != null)
                    saveProvider.Save();
                return true;
            }
            return false;
        }

        /// <summary>
        /// When the data carries kilometers, the total is replaced and meters restart from zero.
        /// Level and location flag data are always passed on.
        /// </summary>
        public void ReplaceBasicParameters(JSONNode data)
        {
            if (data[kilometersKey].Tag != JSONNodeType.None)           
            {
                kilometers.Value = data[kilometersKey].AsLong;
                meters.Value = 0L;
            }
            this.LevelProcessor.ReplaceBasicParameters(data);
            LocationFlagsProcessor.ReplaceBasicParameters(data);
        }

        /// <summary>
        /// Only sets NewLocation and never clears it. Clearing is left to CheckUpdateLocation.
        /// </summary>
        private void OnLevelChanged(Level level) { if (lastLocationId < level.BaseData.location) NewLocation = true; }

        /// <summary>
        /// Meters use the real consumed time. During an active storm, only the time given to
        /// resource extraction is scaled by the storm's factor.
        /// </summary>
        private void ProcessMetersMove(Level level, float dt, float unprocessedTime, double speed)
        {
            var processedTime = dt - unprocessedTime;
            var processedMeters = level.CalculateMeters(processedTime, speed);

            AddMeters(processedMeters);

            if (StormProcessor.StormIsActive)
                processedTime *= StormProcessor.BaseData.extractionSpeedFactor;

            var extractedResources = LevelProcessor.ResourceProcessor.Process(processedTime, bathyscapheModule.Bathyscaphe.ExtractionSpeedParam.Value);
            bathyscapheModule.ResourceStorage.AddResourcePack(extractedResources);
        }

        /// <summary>
        /// For example, 950 m plus 120 m gives 1 km and 70 m. A total of exactly 1000 stays in
        /// meters until it grows past 1000.
        /// </summary>
        private void AddMeters(float addingMeters)
        {
            float newMeters = Meters + addingMeters;
            long addingKilometers;
            if (newMeters > 1000f)
            {
                // The cast to long truncates before integer division, so 2500.5 gives 2 km and the
                // remainder 500.5 m stays.
                addingKilometers = (long)newMeters / 1000L;
                newMeters %= 1000f;
            }
            else
                addingKilometers = 0L;

            if (addingKilometers > 0L)
            {
                kilometers.Value += addingKilometers;
                // Crossing a million-kilometer boundary bumps the reset count and notifies
                // subscribers.
                if (this.amountOfOdometerReset != this.kilometers.Value / maxKilometrsOdometer)
                {
                    this.amountOfOdometerReset = this.kilometers.Value / maxKilometrsOdometer;
                    this.onAmountOfOdometerResetChanged.OnNext(null);
                }
            }

            meters.Value = newMeters;
        }

        /// <summary>
        /// Sums the per-second sell price of each meta level resource provider whose resource
        /// exists and whose license is bought, then scales the sum by the extraction speed's origin
        /// value. Other providers add nothing.
        /// </summary>
        private void UpdateSoftCurrencyPerSecond()
        {
            var licensor = bathyscapheModule.ResourceStorage.Licensor;
            var metaLevel = LevelProcessor.MetaLevel;

            CurrencyAmount softCurrencyPerSecond = CurrencyAmount.zero;

            foreach (var resourceProvider in metaLevel.ResourceProviders)
            {
                var resourceBase = resourceFactory.GetBaseById(resourceProvider.ResourceId);
                if (resourceBase != null)
                {
                    var license = licensor.GetLicenseById(resourceBase.licenseId);
                    if (license != null && licensor.IsBought(license))
                    {
                        var softPricePerSecond = license.CalculateSellPrice(resourceProvider.ProductionSpeed, 1f);
                        softCurrencyPerSecond += softPricePerSecond;
                    }
                }
            }

            softCurrencyPerSecond *= (CurrencyAmount)bathyscapheModule.Bathyscaphe.ExtractionSpeedParam.OriginValue;

            SoftCurrencyPerSecond = softCurrencyPerSecond;
        }

        /// <summary>
        /// A null bathyscaphe leaves no subscription, so earnings stop updating with extraction
        /// speed until another one is installed.
        /// </summary>
        private void OnBathyscapheInstalled(Bathyscaphe bathyscaphe)
        {
            if (bathyscapheSub != null)
                bathyscapheSub.Dispose();
            bathyscapheSub = null;

            if (bathyscaphe == null)
                return;

            bathyscapheSub = bathyscaphe.ExtractionSpeedParam.OnValueUpdated.Subscribe(_ => { UpdateSoftCurrencyPerSecond(); });
        }

        /// <summary>
        /// The reset count is written as a float and read back as a long, though the constructor
        /// re-derives it from kilometers anyway.
        /// </summary>
        JSONNode IEncodable.ToJSON()
        {
            return new JSONObject
            {
                { kilometersKey, kilometers.Value.ToString() },
                { metersKey, meters.Value.ToString() },
                { amountOfOdometerResetKey, (float)AmountOfOdometerReset },
                { lastLocationKey, lastLocationId },
                { levelProcessorKey, ((IEncodable)LevelProcessor).ToJSON() },
                { chestsProcessorKey, ((IEncodable)ChestsProcessor).ToJSON() },
                { stormProcessorKey, ((IEncodable)StormProcessor).ToJSON() },
                { luckyBonusProcessorKey, ((IEncodable)LuckyBonusProcessor).ToJSON() },
                { bathyscapheOfferProcessorKey, ((IEncodable)BathyscapheOfferProcessor).ToJSON() },
                { locationFlagsProcessorKey, ((IEncodable)LocationFlagsProcessor).ToJSON() }
            };
        }

        /// <summary>
        /// The offline and teleport flags are passed to the storm, and the teleport flag to the
        /// lucky bonus and offer timers.
        /// </summary>
        internal void TimersTick(float dt, bool isOfflineTick, bool isTeleportTick)
        {
            StormProcessor.Tick(dt, isOfflineTick, isTeleportTick);
            LuckyBonusProcessor.Tick(dt, isTeleportTick);
            BathyscapheOfferProcessor.Tick(dt, isTeleportTick);
        }
    }
}
