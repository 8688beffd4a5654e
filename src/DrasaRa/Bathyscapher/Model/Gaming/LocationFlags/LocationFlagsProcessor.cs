/*
 * Awards flags as the journey passes distance targets inside the current location, and keeps the
 * running totals that are saved with the game. Each pickup moves the target a random distance
 * ahead, stored as whole kilometers plus a meter remainder. On a finite level, the last flag of a
 * location is instead placed at the end of that location. When the meta level reports a new
 * location id, the flags not yet collected in the old location are credited, the per-location
 * count is reset, and scheduling restarts from the current position. Callers must call Check
 * regularly for pickups to happen, and ToJSON/ReadSave carry the state across sessions.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.LocationFlags
{
    using System.Collections.Generic;
    using System;
    using TorroLor;
    using DrasaRa.Bathyscapher.Model.Core.Configuration;
    using DrasaRa.Bathyscapher.Model.Core.Providing;
    using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
    using DrasaRa.Bathyscapher.Model.Saving;
    using DrasaRa.Bathyscapher.Model;
    using UniRx;
    using UnityEngine;
    using DrasaRa.Bathyscapher.Model.Codes;

    public class LocationFlagsProcessor : IEncodable
    {
        private const string flagsKey = "flgs";
        private const string nextKilometerKey = "nxt_km";
        private const string nextMeterKey = "nxt_m";
        private const string collectedFlagsKey = "cllctd_flgs";
        private const string currentLocationCollectedFlagsKey = "crr_lctn_cllctd_flgs";
        private const string currentLocationKey = "crr_lctn";
        private const string mapWasOpenKey = "mp_ws_opn";
        /// <summary>
        /// Flags collected in the current location only; set back to 0 whenever the location
        /// changes.
        /// </summary>
        private readonly ReactiveProperty<PInt> currentLocationCollectedFlags = new ReactiveProperty<PInt>((PInt)0);
        private readonly Subject<PInt> onCollectedFlagsChange = new Subject<PInt>();
        private readonly Subject<Null> onMapOpen = new Subject<Null>();
        private Base baseData;

        /// <summary>
        /// Position of the next flag, split into a meter remainder kept below 1000 and the whole
        /// kilometers in nextKilometer, compared against journey.Kilometers/Meters in Check.
        /// </summary>
        private PFloat nextMeter;
        private PLong nextKilometer;
        private bool mapWasOpen;

        private PInt totalCollectedFlags;

        private int metersToNextFlag;

        private Journey journey;

        private List<LocationFlags> locationFlags;

        private ISaveProvider saveProvider;

        private GameConfiguration gameConfiguration;

        /// <summary>
        /// Sum of configured level work up to the end of the current location; CountToNextFlag uses
        /// it as a distance in meters for the last flag.
        /// </summary>
        private float endOfLocation;

        private LocationFlags currentLocationFlags;

        public LocationFlagsProcessor(GameConfiguration gameConfiguration, Journey journey, IProvidersRepository repository, SimpleJSON.JSONNode save)
        {
            this.gameConfiguration = gameConfiguration;
            locationFlags = new List<LocationFlags>(gameConfiguration.collections.locationFlags);
            baseData = gameConfiguration.data.locationFlagsProcessor;

            this.journey = journey;

            if (repository != null)
            {
                saveProvider = repository.SaveProvider;
            }

            // Runs before ReadSave because a fresh start calls CountToNextFlag, and that may need
            // endOfLocation for the last-flag case.
            CalculateEndOfLocation();

            ReadSave(save);

            MetaLevel metaLevel = journey.LevelProcessor.MetaLevel;

            // From here on, every location change credits leftover flags and reschedules the next
            // flag.
            metaLevel.OnLocationIdChanged.Subscribe(OnLocationIdChanged);
        }

        public IObservable<PInt> OnCollectedFlagsChange
        {
            get { return onCollectedFlagsChange; }
        }

        public IObservable<Null> OnMapOpen
        {
            get { return onMapOpen; }
        }

        public LocationFlags CurrentLocationFlags
        {
            get { return currentLocationFlags; }
        }

        public int TotalCollectedFlags
        {
            get
            {
                return (int)totalCollectedFlags;
            }
            set
            {
                // An unchanged value raises no OnCollectedFlagsChange event.
                if (totalCollectedFlags == value) return;
                totalCollectedFlags = value;

                onCollectedFlagsChange.OnNext(value);
            }
        }

        public int CurrentLocationCollectedFlags
        {
            get
            {
                return (int)currentLocationCollectedFlags.Value;
            }
        }

        public float NextMeter
        {
            get
            {
                return nextMeter;
            }
        }

        public long NextKilometer
        {
            get
            {
                return nextKilometer;
            }
        }

        public bool MapWasOpen
        {
            get
            {
                return mapWasOpen;
            }
        }

        /// <summary>
        /// Loops rather than checking once, so several targets passed in one step are all awarded;
        /// each pickup moves the target forward. Example: at 3 km 200 m with the target at 3 km 150
        /// m, a pickup happens and a new target is drawn.
        /// </summary>
        public void Check()
        {
            while (journey.Kilometers > nextKilometer || (journey.Kilometers == nextKilometer && journey.Meters >= nextMeter))
            {
                FlagIsPickedUp();
            }
        }

        /// <summary>
        /// Writes the field directly instead of going through TotalCollectedFlags, so no
        /// OnCollectedFlagsChange event is raised for these flags.
        /// </summary>
        public void AddFlags(int flags)
        {
            totalCollectedFlags += flags;
            if (saveProvider != null)
            {
                saveProvider.Save();
            }
        }

        /// <summary>
        /// A missing flags key returns early and leaves codeInfo untouched; otherwise the flags are
        /// added (with a save) and the code is marked as carrying other content.
        /// </summary>
        public void AddBasicParameters(SimpleJSON.JSONNode data, BonusCodeInfo codeInfo)
        {
            if (data[flagsKey].Tag == SimpleJSON.JSONNodeType.None)
            {
                return;
            }

            AddFlags(data[flagsKey].AsInt);
            codeInfo.hasOtherContent = true;
        }

        /// <summary>
        /// Overwrites the total without saving and without an event; a missing key leaves the total
        /// as it was.
        /// </summary>
        public void ReplaceBasicParameters(SimpleJSON.JSONNode data)
        {
            if (data[flagsKey].Tag != SimpleJSON.JSONNodeType.None)
            {
                totalCollectedFlags = data[flagsKey].AsInt;
            }
        }

        /// <summary>
        /// Fires OnMapOpen at most once, and only after at least one flag exists; mapWasOpen is
        /// persisted, so this holds across sessions.
        /// </summary>
        public void MapOpened()
        {
            if (!mapWasOpen && totalCollectedFlags > 0)
            {
                mapWasOpen = true;
                onMapOpen.OnNext(null);
            }
        }

        /// <summary>
        /// Numeric values are written as strings and read back by the matching Parse calls in
        /// ReadSave; currentLocationFlags must be set for the location id to be written.
        /// </summary>
        public SimpleJSON.JSONNode ToJSON()
        {
            SimpleJSON.JSONObject node = new SimpleJSON.JSONObject();

            node[nextMeterKey] = nextMeter.ToString();
            node[nextKilometerKey] = nextKilometer.ToString();
            node[collectedFlagsKey] = totalCollectedFlags.ToString();
            node[currentLocationCollectedFlagsKey] = currentLocationCollectedFlags.Value.ToString();
            node[currentLocationKey] = currentLocationFlags.location;
            node[mapWasOpenKey] = mapWasOpen;

            return node;
        }

        /// <summary>
        /// The per-location count is raised before CountToNextFlag because that method checks the
        /// count to decide whether the next flag is the location's last.
        /// </summary>
        private void FlagIsPickedUp()
        {
            TotalCollectedFlags++;
            currentLocationCollectedFlags.Value += (PInt)1;
            CountToNextFlag();

            if (saveProvider != null)
            {
                saveProvider.Save();
            }
        }

        /// <summary>
        /// Repeated notifications for the same location are ignored.
        /// </summary>
        private void OnLocationIdChanged(int id)
        {
            if (currentLocationFlags != null && currentLocationFlags.location == id)
            {
                return;
            }

            // Uses the outgoing location's maxFlags, so this has to happen before
            // currentLocationFlags is replaced. Example: maxFlags 5 with 3 collected credits 2
            // flags.
            int flagsLeft = (int)((PInt)currentLocationFlags.maxFlags - currentLocationCollectedFlags.Value);
            currentLocationCollectedFlags.Value = 0;

            // Scheduling restarts from where the bathyscaphe is now, not from the old target.
            nextMeter = journey.Meters;
            nextKilometer = journey.Kilometers;

            currentLocationFlags = LocationFlagsByLocationId(id);
            CalculateEndOfLocation();

            // Credited through the field, so no OnCollectedFlagsChange event is raised.
            totalCollectedFlags += flagsLeft;

            CountToNextFlag();

            if (saveProvider != null)
            {
                saveProvider.Save();
            }
        }

        /// <summary>
        /// The first branch applies when exactly one flag of a finite location remains. It pins the
        /// target to the location's end. Otherwise the target moves a random distance ahead.
        /// Example: target 2 km 800 m plus 1450 m gives meter 800+450 = 1250, kilometer 2+1+1 = 4,
        /// meter 250, which is 4 km 250 m.
        /// </summary>
        private void CountToNextFlag()
        {
            if (currentLocationCollectedFlags.Value == (currentLocationFlags.maxFlags - 1) && !journey.LevelProcessor.CurrentLevelIsInfinite)
            {
                // Example: endOfLocation 12345 gives 12 km and 345 m.
                nextKilometer = ((long)endOfLocation / 1000);
                nextMeter = endOfLocation % 1000;

                return;
            }

            // Infinite levels draw from the shared config bounds, finite ones from the location's
            // own bounds; the cast to long drops the fraction of the drawn float.
            long metersToNext = journey.LevelProcessor.CurrentLevelIsInfinite ? (long)UnityEngine.Random.Range(baseData.minDistanceInfinite,
                                                                                                (float)baseData.maxDistanceInfinite)
                                                                        : (long)UnityEngine.Random.Range((float)currentLocationFlags.minDistance,
                                                                                                (float)currentLocationFlags.maxDistance);

            nextMeter += (metersToNext % 1000);
            nextKilometer += (metersToNext / 1000) + ((long)nextMeter / 1000);
            nextMeter = (float)nextMeter % 1000;
        }

        /// <summary>
        /// Linear search of the configured list; returns null when no entry has that location id.
        /// </summary>
        private LocationFlags LocationFlagsByLocationId(int id)
        {
            foreach (var item in locationFlags)
            {
                if (item.location == id)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// A saved game resumes its stored target as is. A missing save starts at zero flags and
        /// draws the first target from the current position.
        /// </summary>
        private void ReadSave(SimpleJSON.JSONNode save)
        {
            if (save != null)
            {
                nextMeter = PFloat.Parse(save[nextMeterKey]);
                nextKilometer = PLong.Parse(save[nextKilometerKey]);
                totalCollectedFlags = PInt.Parse(save[collectedFlagsKey]);
                currentLocationCollectedFlags.Value = PInt.Parse(save[currentLocationCollectedFlagsKey]);
                currentLocationFlags = LocationFlagsByLocationId(save[currentLocationKey].AsInt);
                mapWasOpen = save[mapWasOpenKey].AsBool;
            }
            else
            {
                mapWasOpen = false;
                totalCollectedFlags = 0;
                nextMeter = journey.Meters;
                nextKilometer = journey.Kilometers;
                currentLocationFlags = LocationFlagsByLocationId(journey.LevelProcessor.MetaLevel.LocationId);
                CountToNextFlag();
            }
        }

        /// <summary>
        /// Walks the configured levels in order, adding each level's work, including levels before
        /// the current one. It stops at the first level after the current one whose location is
        /// non-zero and different from the current location. If the current level has no work left,
        /// it stops at once and the result is 0. Example: [loc 1 work 1000, current loc 1 work
        /// 2000, loc 0 work 500, loc 2 work 800] sums to 3500.
        /// </summary>
        private void CalculateEndOfLocation()
        {
            var levels = gameConfiguration.collections.levels;

            endOfLocation = 0;

            bool passed = false;

            foreach (var item in levels)
            {
                if(item.Id == journey.LevelProcessor.Level.Id)
                {
                    passed = true;
                }

                if(journey.LevelProcessor.Level.WorkLeft == 0 || (passed && item.location != 0 && item.location != journey.LevelProcessor.MetaLevel.LocationId))
                {
                    break;
                }

                endOfLocation += item.work;
            }
        }

        /// <summary>
        /// Config bounds for the random distance between flags on infinite levels.
        /// </summary>
        public class Base
        {
            public readonly float minDistanceInfinite;

            public readonly int maxDistanceInfinite;

            public Base(SimpleJSON.JSONNode node)
            {
                this.minDistanceInfinite = node["min_distance_infinite_level"].AsFloat;

                this.maxDistanceInfinite = node["max_distance_infinite_level"].AsInt;
            }
        }
    }
}
