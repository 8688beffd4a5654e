/*
 * Tracks the rockfall player's health as a reactive int that starts at BaseHealth. TakeDamage
 * lowers it, floored at 0, and restarts a healing countdown while the player is alive and below
 * maximum. Tick runs that countdown; on expiry it heals by HealingValue, capped at BaseHealth, and
 * re-arms the countdown while health is still below maximum. Observers get health changes through
 * OnCurrentHealthChanged and each hit through OnDamage.
 */
using TorroLor;
using SimpleJSON;
using System;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Rockfall
{
    public class RockfallPlayer : IDisposable
    {
        private RockfallPlayer.Base baseData;
        private IntReactiveProperty currentHealth;
        private Subject<Null> onDamage = new Subject<Null>();

        public RockfallPlayer(RockfallPlayer.Base data)
        {
            this.baseData = data;
            this.currentHealth = new IntReactiveProperty(this.BaseHealth);
        }

        public int BaseHealth
        {
            get
            {
                return this.baseData.playerHealth;
            }
        }

        public int HealingValue
        {
            get
            {
                return this.baseData.playerHealingValue;
            }
        }

        public float HealingPeriod
        {
            get
            {
                return this.baseData.playerHealingPeriod;
            }
        }

        public int CurrentHealth
        {
            get
            {
                return ((ReactiveProperty<int>)this.currentHealth).Value;
            }
            private set
            {
                ((ReactiveProperty<int>)this.currentHealth).Value = value;
            }
        }

        /// <summary>
        /// A negative value means idle. It starts at 0, so the first Tick calls Heal, which has no
        /// effect at full health.
        /// </summary>
        public float HealingTimer { get; private set; }

        public bool IsAlive
        {
            get
            {
                return this.CurrentHealth > 0;
            }
        }

        public IObservable<int> OnCurrentHealthChanged
        {
            get
            {
                return (IObservable<int>)this.currentHealth;
            }
        }

        public IObservable<Null> OnDamage
        {
            get
            {
                return (IObservable<Null>)this.onDamage;
            }
        }

        public RockfallPlayer.Base BaseData
        {
            get
            {
                return this.baseData;
            }
        }

        public void Restart()
        {
            // Arms the timer even at full health, so one no-op Heal follows after HealingPeriod.
            this.HealingTimer = this.HealingPeriod;
            ((ReactiveProperty<int>)this.currentHealth).Value = this.BaseHealth;
        }

        /// <summary>
        /// Releases the health property if the object is collected without an explicit Dispose.
        /// </summary>
        ~RockfallPlayer()
        {
            ((IDisposable)this).Dispose();
        }

        void IDisposable.Dispose()
        {
            ((ReactiveProperty<int>)this.currentHealth).Dispose();
        }

        public void TakeDamage(int damage)
        {
            // Example: health 3 and damage 5 give 0, so no healing is armed, yet OnDamage still
            // fires.
            int num = this.CurrentHealth - damage;
            if (num < 0)
                num = 0;
            ((ReactiveProperty<int>)this.currentHealth).Value = num;
            // Each hit restarts the countdown, so repeated hits postpone healing.
            this.StartHealingTimer();
            onDamage.OnNext(null);
        }

        public void Tick(float dt)
        {
            // Once the timer reaches 0 or less, later calls return until StartHealingTimer or
            // Restart re-arms it.
            if ((double)this.HealingTimer < 0.0)
                return;
            this.HealingTimer -= dt;
            if ((double)this.HealingTimer > 0.0)
                return;
            this.Heal(this.HealingValue);
        }

        private void StartHealingTimer()
        {
            if (!this.IsAlive || this.CurrentHealth >= this.BaseHealth)
                return;
            this.HealingTimer = this.HealingPeriod;
        }

        private void Heal(int healing)
        {
            // A dead player never heals.
            if (!this.IsAlive || healing <= 0)
                return;
            int num = this.CurrentHealth + healing;
            // Example: health 4, healing 3 and base 5 give 5, and then the timer is not re-armed.
            num = Mathf.Min(num, this.BaseHealth);
            this.CurrentHealth = num;
            this.StartHealingTimer();
        }

        public class Base
        {
            public readonly int rockDamage;
            public readonly int playerHealth;
            public readonly int playerHealingValue;
            public readonly float playerHealingPeriod;

            public Base(JSONNode node)
            {
                this.rockDamage = node["rock_damage"].AsInt;
                this.playerHealth = node["player_health"].AsInt;
                this.playerHealingValue = node["player_healing"].AsInt;
                this.playerHealingPeriod = node["player_healing_period"].AsFloat;
            }
        }
    }
}
