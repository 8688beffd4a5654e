/*
 * Keeps a set of notification flags (details, bathyscaphes, artifacts, clans, map) up to date and
 * announces changes through OnChange. Injection supplies the game state, shop, timer, screen
 * system and config; Awake then subscribes to their events, wires the clans feature and computes
 * each stored flag once without emitting. Each Check method recomputes one flag and, except
 * CheckMap, returns true only when the value changed, so handlers emit OnChange only on a real
 * transition. A per-second timer re-runs the bathyscaphe, detail and artifact checks and, on a
 * separate configured interval, the clans check. Showing the clans screen records what the user
 * has seen so the clans flag can clear.
 */
using System;
using TorroLor;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Chronometer;
using TorroLor.GameCore.Features.Clans;
using TorroLor.GameCore.Features.CoreDefaults;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.Artifacts;
using DrasaRa.Bathyscapher.Model.Gaming.LocationFlags;
using DrasaRa.Bathyscapher.Model.LuckyWheel;
using DrasaRa.Bathyscapher.Model.Properties;
using DrasaRa.Bathyscapher.Model.Shoping;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Bathyscapher.ViewModel.UI;
using UniRx;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
    public class NotificationPointsMediator : MonoBehaviour
    {
        /// <summary>
        /// Number of OnSecondPassed ticks between periodic checks; the countdown has to drop below
        /// zero, so 20 means a check on every 21st tick.
        /// </summary>
        [SerializeField]
        float timeBetweenChecks = 20;
        /// <summary>
        /// Clans check interval in ticks, taken from configuration during injection.
        /// </summary>
        float timeBetweenChecksClans;
        /// <summary>
        /// Countdowns decremented once per tick by OnTimerTick and reset to their interval after
        /// each check.
        /// </summary>
        float timeToCheck;
        float timeToCheckClans;

        /// <summary>
        /// Cached flags exposed through the properties below; the Check methods and CheckClans
        /// write them.
        /// </summary>
        bool availableDetail;
        bool availableBathyscaphe;
        bool artifactsReady;
        bool clansNotification;
        bool mapNotification;

        /// <summary>
        /// Emits with no payload when a flag may have changed; listeners reread the properties.
        /// </summary>
        Subject<Null> onChange = new Subject<Null>();
        CompositeDisposable subscription = new CompositeDisposable();

        LuckyWheelManager luckyWheelManager;
        ArtifactProcessor artifactProcessor;
        BathyscapheModule bathyscapheModule;
        IShopingManager shopingManager;
        LocationFlagsProcessor locationFlagsProcessor;
        ScreenSystem screenSystem;
        TutorialManager tutorialManager;

        NotificationPointsParameters parameters;
        IGamingState gamingState;
        PropertiesManager propertiesManager;
        GlobalDiscreteTimer globalDiscreteTimer;
        ChronometerFeature chronometer;
        ClansFeature clansFeature;
        CoreDefaultsFeature coreDefaultsFeature;
        OpeningOfScreensData openingOfScreensData;
        /// <summary>
        /// Set when the clans screen is shown and kept for the component's lifetime, which ends the
        /// session-count reminder in CheckClansTimer.
        /// </summary>
        bool clansWereShown;

        /// <summary>
        /// Uses the cached field when set, otherwise looks the feature up from BBGC.Features on
        /// each access.
        /// </summary>
        CoreDefaultsFeature CoreDefaultsFeature => coreDefaultsFeature ?? BBGC.Features.GetFeature<CoreDefaultsFeature>();

        public bool AvailableDetail => availableDetail;
        /// <summary>
        /// Read live from the lucky wheel state rather than cached, which is why lucky wheel events
        /// emit OnChange without a check.
        /// </summary>
        public bool LuckyWheelReady => luckyWheelManager.State.IsAdvertisementSpinReady;
        public bool AvailableBathyscaphe => availableBathyscaphe;
        public bool ArtifactsReady => artifactsReady;
        public bool ClansNotification => clansNotification;
        public bool MapNotification => mapNotification;

        /// <summary>
        /// True only for an active ads artifact whose base time minus Timer exceeds the configured
        /// inactive time; e.g. time 300, Timer 100 and inactive time 120 give 200 &gt; 120, so
        /// true.
        /// </summary>
        public bool AdsArtifactCanBeReady
        {
            get
            {
                var artifact = artifactProcessor.AdsArtifact;
                if (artifact == null)
                {
                    return false;
                }
                return artifact.IsActive && artifact.baseData.time - artifact.Timer > parameters.adsArtifactInactiveTime;
            }
        }

        public IObservable<Null> OnChange => onChange;

        /// <summary>
        /// Only stores dependencies and config sections; Awake dereferences these fields, so
        /// injection has to happen first.
        /// </summary>
        [Inject]
        void Inject(IGamingManager gamingManager, GameController gameController, GlobalDiscreteTimer globalDiscreteTimer, ScreenSystem screenSystem, GameConfiguration gameConfiguration, TutorialManager tutorialManager)
        {
            this.tutorialManager = tutorialManager;
            gamingState = gamingManager.State;
            luckyWheelManager = gamingState.LuckyWheelManager;
            artifactProcessor = gamingState.ArtifactProcessor;
            bathyscapheModule = gamingState.BathyscapheModule;
            locationFlagsProcessor = gamingState.Journey.LocationFlagsProcessor;
            shopingManager = gameController.ShopingManager;

            this.globalDiscreteTimer = globalDiscreteTimer;
            this.screenSystem = screenSystem;
            this.propertiesManager = gameController.PropertiesManager;

            this.timeBetweenChecksClans = gameConfiguration.data.chackClansInterval;
            parameters = gameConfiguration.data.notificationPoints;
            openingOfScreensData = gameConfiguration.data.openingOfScreens;
        }

        /// <summary>
        /// Countdowns start at full intervals, so the first periodic checks wait a whole interval;
        /// the Check calls at the end seed the flags and their results are ignored, so nothing is
        /// emitted at startup.
        /// </summary>
        private void Awake()
        {
            timeToCheck = timeBetweenChecks;
            timeToCheckClans = timeBetweenChecksClans;

            shopingManager.State.OnSoftCurrencyChanged.Subscribe(OnSoftCurrencyChanged).AddTo(subscription);

            luckyWheelManager.OnWheelReady.Subscribe(OnLuckyWheelUpdate).AddTo(subscription);
            luckyWheelManager.OnAdsSpin.Subscribe(OnLuckyWheelUpdate).AddTo(subscription);

            artifactProcessor.OnArtifactsUpdated.Subscribe(OnArtifactsUpdated).AddTo(subscription);

            bathyscapheModule.OnBathyscapheUnlocked.Subscribe(OnBathyscapheUpdate).AddTo(subscription);
            bathyscapheModule.OnBathyscapheCrafted.Subscribe(OnBathyscapheUpdate).AddTo(subscription);

            locationFlagsProcessor.OnMapOpen.Subscribe(CheckFlags).AddTo(subscription);
            locationFlagsProcessor.OnCollectedFlagsChange.Subscribe(_ => CheckFlags()).AddTo(subscription);

            globalDiscreteTimer.OnSecondPassed.Subscribe(OnTimerTick).AddTo(subscription);

            screenSystem.OnScreenOnTop.Subscribe(OnScreenOnTop).AddTo(subscription);
            screenSystem.OnAllScreenClosed.Subscribe(OnAllScreenClosed).AddTo(subscription);

            chronometer = BBGC.Features.GetFeature<ChronometerFeature>();
            clansFeature = BBGC.Features.GetFeature<ClansFeature>();

            // These plain C# events are outside the CompositeDisposable and are removed by hand in
            // OnDestroy; the show-state stream is tied to this component's lifetime instead.
            clansFeature.Core.State.OnNewMessagesCountChanged += CheckClans;
            clansFeature.Core.State.OnJoinRequestsCountChanged += CheckClans;
            clansFeature.Core.OnClansShowStateChanged.Subscribe(OnClansShowStateChanged).AddTo(this);
            clansFeature.Core.State.EventsCore.BattleEvent.OnSynchronizeFinished += CheckClans;

            CheckArtifacts();
            CheckBathyscaphes();
            CheckDetails();
            CheckClansTimer();
            CheckMap();
        }

        void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
            clansFeature.Core.State.OnNewMessagesCountChanged -= CheckClans;
            clansFeature.Core.State.OnJoinRequestsCountChanged -= CheckClans;
            clansFeature.Core.State.EventsCore.BattleEvent.OnSynchronizeFinished -= CheckClans;
        }

        /// <summary>
        /// Only showing the clans screen matters; it marks the current clan notices as seen.
        /// </summary>
        void OnClansShowStateChanged(bool show)
        {
            if (!show)
            {
                return;
            }

            // Distance is combined into meters, e.g. 2 km and 300 m give 2300, which must exceed
            // clansStartMeter for the first-visit notice to be marked done.
            if (!propertiesManager.ClansNotifcationCompleted && gamingState.Journey.Kilometers * 1000L + gamingState.Journey.Meters > parameters.clansStartMeter)
            {
                propertiesManager.ClansNotifcationCompleted = true;
            }

            var battle = clansFeature.Core.State.EventsCore.BattleEvent.Battle;
            if (battle != null)
            {
                long time = chronometer.ActualTime;

                // A running battle marks only its start as notified; a finished one marks both, so
                // CheckClansBase stops flagging either for this battle id.
                if (battle.IsOnProcess(time))
                {
                    propertiesManager.LastNotifiedStartBattleId = battle.id;
                }

                if (battle.EndDate <= time)
                {
                    propertiesManager.LastNotifiedStartBattleId = battle.id;
                    propertiesManager.LastNotifiedEndBattleId = battle.id;
                }
            }

            clansWereShown = true;

            // Recompute now that state is recorded; the result is discarded, so OnChange is not
            // emitted here.
            CheckClansTimer();
        }

        void OnScreenOnTop(Presentation.UI.Screens.Screen screen)
        {
            // Because of the short-circuit, CheckDetails runs only when the bathyscaphe flag did
            // not change.
            if (CheckBathyscaphes() || CheckDetails())
            {
                onChange.OnNext(null);
            }
        }

        void OnAllScreenClosed(Null _ = null)
        {
            if (CheckBathyscaphes() || CheckDetails())
            {
                onChange.OnNext(null);
            }
        }

        void OnBathyscapheUpdate(Bathyscaphe bathyscaphe)
        {
            if (CheckBathyscaphes())
            {
                onChange.OnNext(null);
            }
        }

        void OnLuckyWheelUpdate(Null _ = null)
        {
            onChange.OnNext(null);
        }

        void OnArtifactsUpdated(Null _ = null)
        {
            if (CheckArtifacts())
            {
                onChange.OnNext(null);
            }
        }

        /// <summary>
        /// Soft currency decides which artifacts are affordable, so only the artifact flag is
        /// rechecked here.
        /// </summary>
        void OnSoftCurrencyChanged(CurrencyAmount softCurrency)
        {
            if (CheckArtifacts())
            {
                onChange.OnNext(null);
            }
        }

        /// <summary>
        /// CheckMap returns the flag value itself, so this emits whenever the map notification is
        /// on, not only when it changes.
        /// </summary>
        void CheckFlags(Null _ = null)
        {
            if (CheckMap())
            {
                onChange.OnNext(null);
            }
        }

        bool CheckArtifacts()
        {
            // Before the configured distance the flag is forced off and false is returned, so no
            // change is reported.
            if (!DistancePassed(openingOfScreensData.artifactsKm, openingOfScreensData.artifactsM))
            {
                artifactsReady = false;
                return artifactsReady;
            }

            bool newValue = false;
            var availableArtifacts = artifactProcessor.AvailableArtifacts;
            for (var i = 0; i < availableArtifacts.Count; i++)
            {
                // The ads test comes before the zero-cost skip, so a free ads artifact still
                // counts when ads artifacts can be used; other free artifacts never set the flag,
                // and paid ones set it when affordable.
                if (availableArtifacts[i].baseData.isForAds && artifactProcessor.CanUseAdsArtifacts)
                {
                    newValue = true;
                    break;
                }

                if (availableArtifacts[i].baseData.softCost == CurrencyAmount.zero)
                {
                    continue;
                }

                if (shopingManager.CanSpendSoftCurrency(availableArtifacts[i].baseData.softCost))
                {
                    newValue = true;
                    break;
                }
            }

            // Returning true only on a transition lets callers emit OnChange once per change.
            if (artifactsReady != newValue)
            {
                artifactsReady = newValue;
                return true;
            }

            return false;
        }

        bool CheckBathyscaphes()
        {
            bool newValue = false;

            // Unlocking needs an affordable next bathyscaphe, a fully upgraded Harvester on the
            // current one and the new-bathyscaphe gift tutorial done; failing that, any uncrafted
            // bathyscaphe craftable from resources sets the flag.
            var unlockableBathyscaphe = bathyscapheModule.BathyscapheToUnlock;
            if (unlockableBathyscaphe != null && shopingManager.CanSpendSoftCurrency(unlockableBathyscaphe.BaseData.softCost))
            {
                newValue = bathyscapheModule.Bathyscaphe.IsDetailFullyUpgraded(Details.DetailType.Harvester)
                    && tutorialManager.State.NewBathyscapheGiftCompleted;
            }

            if (!newValue)
            {
                var notCraftedBathyscaphes = bathyscapheModule.NotCraftedBathyscaphes;
                for (var i = 0; i < notCraftedBathyscaphes.Count; i++)
                {
                    if (bathyscapheModule.CanCraftBathyscapheByResources(notCraftedBathyscaphes[i]))
                    {
                        newValue = true;
                        break;
                    }
                }
            }

            if (availableBathyscaphe != newValue)
            {
                availableBathyscaphe = newValue;
                return true;
            }

            return false;
        }

        bool CheckDetails()
        {
            bool newValue = false;

            // A detail counts if it can be unlocked with soft currency, or if an uncrafted one's
            // craft pack fits the resource storage.
            var detailsToUnlock = bathyscapheModule.Bathyscaphe.DetailsToUnlock;
            for (var i = 0; i < detailsToUnlock.Count; i++)
            {
                if (bathyscapheModule.CanUnlockDetailBySoftCurrency(detailsToUnlock[i]))
                {
                    newValue = true;
                    break;
                }
            }

            if (!newValue)
            {
                var notCraftedDetails = bathyscapheModule.Bathyscaphe.NotCraftedDetails;
                for (var i = 0; i < notCraftedDetails.Count; i++)
                {
                    if (bathyscapheModule.ResourceStorage.CanSpendResourcePack(notCraftedDetails[i].baseData.craftPack))
                    {
                        newValue = true;
                        break;
                    }
                }
            }

            // Any crafted detail sets the flag regardless of the two searches above.
            if(bathyscapheModule.Bathyscaphe.CraftedDetails.Count > 0)
            {
                newValue = true;
            }

            if (availableDetail != newValue)
            {
                availableDetail = newValue;
                return true;
            }

            return false;
        }

        bool CheckClansTimer()
        {
            // Counters are refreshed before the distance gate, so this runs even while the flag is
            // forced off.
            clansFeature.Core.CheckCounters();

            if (!DistancePassed(openingOfScreensData.clanKm, openingOfScreensData.clanM))
            {
                clansNotification = false;
                return clansNotification;
            }

            var newValue = CheckClansBase();

            // One-time invitation for users outside a clan: on once past clansStartMeter, until
            // showing the clans screen marks it completed.
            if (!propertiesManager.ClansNotifcationCompleted
                && !clansFeature.Core.State.IsUserInClan
                && (gamingState.Journey.Kilometers * 1000L + gamingState.Journey.Meters > parameters.clansStartMeter))
            {
                newValue = true;
            }

            // Periodic reminder for users outside a clan: with clansSessionCount 3 it applies in
            // sessions 3, 6, 9 and so on, until the clans screen is shown in this component's
            // lifetime.
            if (CoreDefaultsFeature.SessionsCount > 1
                && !clansFeature.Core.State.IsUserInClan
                && CoreDefaultsFeature.SessionsCount % parameters.clansSessionCount == 0
                && !clansWereShown)
            {
                newValue = true;
            }

            if (clansNotification != newValue)
            {
                clansNotification = newValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handler for clan counter and battle sync events; it uses only the base check, without
        /// the invitation or reminder rules, and past the distance gate emits OnChange
        /// unconditionally.
        /// </summary>
        void CheckClans()
        {
            if (!DistancePassed(openingOfScreensData.clanKm, openingOfScreensData.clanM))
            {
                clansNotification = false;
                return;
            }

            clansNotification = CheckClansBase();
            onChange.OnNext(null);
        }

        bool CheckClansBase()
        {
            // Pending join requests or unread messages win; otherwise a battle flags once for its
            // start while running and once for its end after EndDate, e.g. running battle 5 with
            // LastNotifiedStartBattleId 4 gives true until the clans screen records 5.
            var newValue = clansFeature.Core.State.JoinRequestsCount > 0 || clansFeature.Core.State.UnreadedMessageCount > 0;

            if (!newValue)
            {
                var battle = clansFeature.Core.State.EventsCore.BattleEvent.Battle;
                if (battle != null)
                {
                    long time = chronometer.ActualTime;
                    bool onProcess = battle.IsOnProcess(time);

                    newValue = onProcess && propertiesManager.LastNotifiedStartBattleId < battle.id;
                    newValue = newValue || (battle.EndDate <= time && propertiesManager.LastNotifiedEndBattleId < battle.id);
                }
            }

            return newValue;
        }

        bool CheckMap()
        {
            // The map notice is off while the current location id is below mapLocation, e.g.
            // mapLocation 3 and location 2; from location 3 on, it is on when flags were collected
            // and the map has not been opened.
            if(openingOfScreensData.mapLocation > gamingState.Journey.LevelProcessor.MetaLevel.LocationId)
            {
                mapNotification = false;
                return false;
            }
            mapNotification = locationFlagsProcessor.TotalCollectedFlags > 0 && !locationFlagsProcessor.MapWasOpen;
            return mapNotification;
        }

        /// <summary>
        /// Two independent countdowns; in the first, the checks are chained with else, so after one
        /// reports a change the remaining ones are not run on that tick.
        /// </summary>
        void OnTimerTick(Null _)
        {
            timeToCheck--;
            if (timeToCheck < 0)
            {
                if (CheckBathyscaphes())
                {
                    onChange.OnNext(null);
                }
                else if (CheckDetails())
                {
                    onChange.OnNext(null);
                }
                else if (CheckArtifacts())
                {
                    onChange.OnNext(null);
                }

                timeToCheck = timeBetweenChecks;
            }

            timeToCheckClans--;
            if (timeToCheckClans < 0)
            {
                if (CheckClansTimer())
                {
                    onChange.OnNext(null);
                }

                timeToCheckClans = timeBetweenChecksClans;
            }
        }

        /// <summary>
        /// Kilometers are compared first and meters only when kilometers are equal; e.g. for 3 km
        /// 500 m, 4 km 0 m passes, 3 km 499 m fails and 3 km 500 m passes.
        /// </summary>
        bool DistancePassed(long km, float m)
        {
            if (gamingState.Journey.Kilometers > km)
            {
                return true;
            }
            if (gamingState.Journey.Kilometers < km)
            {
                return false;
            }
            return gamingState.Journey.Meters >= m;
        }
    }
}
