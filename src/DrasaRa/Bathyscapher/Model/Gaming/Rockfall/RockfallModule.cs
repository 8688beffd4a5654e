/*
 * Runs a timed rockfall minigame. StartStandartRockfall or StartHardRockfall must be called first:
 * it stores the tuning data and resets the timers through PrepareRockfall, and Tick reads that
 * data. Each Tick advances the player's healing, then counts down to the next rock. The gap
 * between rocks shrinks step by step from beginFallPeriod towards endFallPeriod. A new rock goes
 * into the pending list and is emitted on OnRockDropped. If anything subscribes to OnRockDropped,
 * that subscriber settles each rock through RockHit or RockMiss; otherwise Tick applies the damage
 * at once. Damage drains oxygen and player health, and a dead player enables the paywall, which
 * freezes Tick.
 */
using System;
using System.Collections.Generic;
using TorroLor;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Clans;
using DrasaRa.Bathyscapher.Model.Gaming.Paywall;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using SimpleJSON;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Rockfall
{
    public class RockfallModule
    {
        /// <summary>
        /// Null until a Start method runs, and both Tick and ResourceMultiplier dereference it.
        /// </summary>
        private RockfallModule.Base baseData;
        private PaywallManager paywallManager;
        private OxygenStorage oxygen;
        /// <summary>
        /// Rocks dropped but not yet settled. Damage is applied only when the rock can be removed
        /// from here, so each rock hurts at most once.
        /// </summary>
        private List<Rock> rocks = new List<Rock>();
        private Journey journey;
        private ClansFeature clansFeature;
        /// <summary>
        /// Countdown to the next rock; on expiry it is reset to fallPeriod.
        /// </summary>
        private float fallTimer;
        private float fallPeriod;
        /// <summary>
        /// Interpolation fraction between beginFallPeriod and endFallPeriod, raised by
        /// fallChangeStep on each change.
        /// </summary>
        private float fallStep;
        /// <summary>
        /// Countdown to the next fallStep increase.
        /// </summary>
        private float fallChangeTimer;
        private bool isinitialized;
        private RockfallType type;
        private Subject<Rock> onRockDropped = new Subject<Rock>();
        private Subject<Null> onRockfallChanged = new Subject<Null>();
        private Subject<Null> onStartHardRockfall = new Subject<Null>();

        public float ResourceMultiplier
        {
            get
            {
                return baseData.resourceMultiplier;
            }
        }

        public RockfallModule(RockfallPlayer.Base rockfallPlayerData, PaywallManager paywallManager, OxygenStorage oxygen, Journey journey)
        {
            this.paywallManager = paywallManager;
            this.oxygen = oxygen;
            this.journey = journey;
            this.Player = new RockfallPlayer(rockfallPlayerData);
            this.clansFeature = BBGC.Features.GetFeature<ClansFeature>();
        }

        public RockfallPlayer Player { get; private set; }
        public RockfallType Type
        {
            get
            {
                return this.type;
            }
        }

        public bool Isinitialized
        {
            get
            {
                return this.isinitialized;
            }
        }

        public IObservable<Rock> OnRockDropped
        {
            get
            {
                return (IObservable<Rock>)this.onRockDropped;
            }
        }

        public IObservable<Null> OnRockfallChanged
        {
            get
            {
                return (IObservable<Null>)this.onRockfallChanged;
            }
        }

        public IObservable<Null> OnStartHardRockfall
        {
            get
            {
                return (IObservable<Null>)this.onStartHardRockfall;
            }
        }

        /// <summary>
        /// Decides who applies damage: RockHit when subscribers exist, Tick itself when none do.
        /// </summary>
        private bool IsRocksControlledFromOutside
        {
            get
            {
                return this.onRockDropped.HasObservers;
            }
        }

        public bool IsHardRockfall
        {
            get
            {
                return type == RockfallType.Hard;
            }
        }

        public void StartStandartRockfall(RockfallModule.Base baseData)
        {
            this.type = RockfallType.Standart;
            this.baseData = baseData;
            this.PrepareRockfall();
        }

        public void StartHardRockfall(RockfallModule.Base baseData)
        {
            this.type = RockfallType.Hard;
            this.baseData = baseData;
            // Raised before PrepareRockfall, so subscribers already see Type as Hard but the
            // timers are not yet reset.
            onStartHardRockfall.OnNext(null);
            this.PrepareRockfall();
        }

        /// <summary>
        /// Ignored once oxygen is empty. Through MakeDamage it takes effect only while
        /// OnRockDropped has subscribers.
        /// </summary>
        public void RockHit(Rock rock)
        {
            if (rock == null || oxygen.IsEmpty)
                return;
            this.MakeDamage(rock, false);
        }

        public void RockMiss(Rock rock)
        {
            // Dropping the rock here makes any later RockHit for it do nothing.
            rocks.Remove(rock);
        }

        public void Tick(float dt)
        {
            // An enabled paywall freezes everything, including player healing.
            if (this.paywallManager.CurrentPaywall.IsEnabled)
                return;
            this.Player.Tick(dt);
            if (this.oxygen.IsEmpty)
                return;
            // Time advances no further than the remaining air: with Reserve 0.3 and dt 0.5 the
            // timers move by 0.3.
            dt = Mathf.Min(this.oxygen.Reserve, dt);
            this.fallChangeTimer -= dt;
            // At most one step per Tick, and the timer is refilled rather than carried over.
            // Mathf.Lerp clamps the fraction to 1, so the period settles at endFallPeriod.
            // Example: begin 2, end 0.5, step 0.25 gives 2 + (0.5 − 2) × 0.25 = 1.625 after the
            // first change.
            if ((double)this.fallChangeTimer < 0.0)
            {
                this.fallChangeTimer = this.baseData.fallChangePediod;
                this.fallStep += this.baseData.fallChangeStep;
                this.fallPeriod = Mathf.Lerp(this.baseData.beginFallPeriod, this.baseData.endFallPeriod, this.fallStep);
            }
            this.fallTimer -= dt;
            if ((double)this.fallTimer >= 0.0)
                return;
            // At most one rock per Tick, whatever dt is.
            this.fallTimer = this.fallPeriod;
            Rock rock = new Rock(this.Player.BaseData.rockDamage);
            // The rock is listed before the event fires, so a subscriber calling RockHit
            // synchronously still finds it.
            this.rocks.Add(rock);
            this.onRockDropped.OnNext(rock);
            this.MakeDamage(rock, true);
        }

        private void PrepareRockfall()
        {
            // The first rock falls only after a full beginFallPeriod.
            this.fallPeriod = this.baseData.beginFallPeriod;
            this.fallTimer = this.fallPeriod;
            this.fallChangeTimer = this.baseData.fallChangePediod;
            this.fallStep = 0.0f;
            this.isinitialized = true;
            onRockfallChanged.OnNext(null);
        }

        private void MakeDamage(Rock rock, bool internalCall)
        {
            // The first test rejects calls from the wrong control mode before the rock is removed,
            // so it stays pending for RockHit. If the paywall is enabled, the rock is removed but
            // causes no damage.
            if (internalCall == this.IsRocksControlledFromOutside || !this.rocks.Remove(rock) || this.paywallManager.CurrentPaywall.IsEnabled)
                return;
            this.oxygen.TakeLotOfAir(this.baseData.airChargeDamage);
            this.Player.TakeDamage(rock.damage);
            // Once health reaches 0, EndGame enables the paywall and later Ticks return early.
            if (this.Player.IsAlive)
                return;
            EndGame();
        }

        private void EndGame()
        {
            this.paywallManager.CurrentPaywall.Enable();
        }

        public class Base
        {
            public readonly float beginFallPeriod;
            public readonly float endFallPeriod;
            public readonly float fallChangePediod;
            public readonly float fallChangeStep;
            public readonly float airChargeDamage;
            public readonly float resourceMultiplier;

            public Base(JSONNode node)
            {
                this.beginFallPeriod = node["begin_fall_period"].AsFloat;
                this.endFallPeriod = node["end_fall_period"].AsFloat;
                this.fallChangePediod = node["fall_change_period"].AsFloat;
                this.fallChangeStep = node["fall_change_step"].AsFloat;
                this.airChargeDamage = node["air_charge_damage"].AsFloat;
                this.resourceMultiplier = node["resource_multiplier"].AsFloat;
            }
        }
    }
}
