/*
 * Binds a card to one battle event and, once per second, works out a display state from the
 * chronometer time, the battle's progress and the reward flags. UpdateCardWithEvent accepts only
 * battle events, subscribes once to the event's synchronize-finished notification, then sets the
 * state, runs a tick and loads rating data. Each tick either refreshes the event when the state
 * changes, or counts down toward a periodic resync while it stays the same. Rating data goes to
 * the subclass as the whole clan list, then one clan at a time with a 1-based position. The user's
 * own clan is passed straight from core state, and other clans are loaded through the clan cache.
 */
namespace TorroLor.Clans.View.Events
{
    using System.Collections.Generic;
    using TorroLor.Clans.Events;
    using TorroLor.Clans.Events.ClanBattle;
    using TorroLor.Clans.Model;
    using TorroLor.GameCore;
    using TorroLor.GameCore.Features.Chronometer;
    using UnityEngine;
    using EventType = TorroLor.Clans.Events.EventType;

    public abstract class BattleEventCard : EventCard
    {
        /// <summary>
        /// Seconds of frame time between ticks, measured by Update.
        /// </summary>
        private const float tickPeriod = 1.0f;
        /// <summary>
        /// Counted in ticks rather than seconds, so with a one-second tick a periodic resync
        /// happens about every 30 seconds while the state holds.
        /// </summary>
        private const int synchronizePeriod = 30;

        private float tickTimer = tickPeriod;
        private float synchronizeTimer = synchronizePeriod;
        private CardState state;
        private long battleId = -1;

        protected BattleEventCard()
        {
        }

        protected BattleEvent BattleEvent { get; private set; }

        protected CardState State
        {
            get
            {
                return this.state;
            }

            // Assigning the value it already has returns early, so OnStateChanged fires only on a
            // real change.
            private set
            {
                if (this.state == value)
                {
                    return;
                }

                this.state = value;
                this.OnStateChanged();
            }
        }

        protected ChronometerFeature Chronometer { get; private set; }

        protected override void OnInjectFinish()
        {
            base.OnInjectFinish();

            // The chronometer is read here, after injection, and DetectNewState reads its time
            // once a battle event has been bound.
            this.Chronometer = BBGC.Features.GetFeature<ChronometerFeature>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (this.BattleEvent == null)
            {
                return;
            }

            // Detaches from the event so a later synchronize notification does not call into a
            // destroyed card.
            this.BattleEvent.OnSynchronizeFinished -= this.OnEventSynchronized;
        }

        internal override bool UpdateCardWithEvent(ClanEvent e)
        {
            // A null event also fails this check, because the null-conditional gives null, which
            // is not Battle.
            if (e?.EventType != EventType.Battle)
            {
                return false;
            }

            BattleEvent be = e as BattleEvent;
            if (this.battleId > 0)
            {
                if (be.Battle == null || be.Battle.id != this.battleId)
                {
                    return false;
                }

                this.battleId = be.Battle.id;
            }

            // Only the first accepted event is stored and subscribed; later calls keep it but
            // still load rating data from the event passed in.
            if (this.BattleEvent == null)
            {
                this.BattleEvent = be;
                this.BattleEvent.OnSynchronizeFinished += this.OnEventSynchronized;
            }

            // The state is set before the tick, so OnTick normally sees no change and only counts
            // down the resync timer.
            this.State = this.DetectNewState();
            this.OnTick();
            this.LoadingRatingData(be);

            return true;
        }

        /// <summary>
        /// On a state change the event is invalidated, or given a forced synchronize when entering
        /// EndingBattle, and the resync timer restarts. Close, or a move to CountDown from any
        /// defined state, destroys the card instead of adopting the state. Otherwise the timer
        /// drops by one per tick, and at zero a non-forced synchronize runs.
        /// </summary>
        protected virtual void OnTick()
        {
            CardState newState = this.DetectNewState();
            if (this.State != newState)
            {
                if (newState != CardState.EndingBattle)
                {
                    this.BattleEvent?.Invalidate();
                    this.synchronizeTimer = synchronizePeriod;
                }
                else
                {
                    this.BattleEvent?.SynchronizeBattle(true);
                    this.synchronizeTimer = synchronizePeriod;
                }

                // && binds tighter than ||: going from EndBattle to CountDown destroys the card,
                // while going from Undefined to CountDown just sets CountDown.
                if (newState == CardState.Close || this.State != CardState.Undefined && newState == CardState.CountDown)
                {
                    this.DestroyCard();
                    // Returning here skips the state assignment for a card that is being
                    // destroyed.
                    return;
                }
                else
                {
                    this.State = newState;
                }
            }
            else
            {
                this.synchronizeTimer--;
                if (this.synchronizeTimer <= 0)
                {
                    this.synchronizeTimer = synchronizePeriod;
                    this.BattleEvent?.SynchronizeBattle(false);
                }
            }
        }

        protected void OpenBattle()
        {
            this.FragmentsController.ShowBattleEvent();
        }

        protected virtual void OnStateChanged()
        {
        }

        private void Update()
        {
            this.tickTimer -= Time.deltaTime;
            if (this.tickTimer > 0.0f)
            {
                return;
            }

            // The timer resets to a full period instead of keeping any overshoot, so ticks come no
            // more often than once per period.
            this.tickTimer = tickPeriod;
            this.OnTick();
        }

        /// <summary>
        /// A successful synchronize reloads rating data; a failure raises the card's error with a
        /// retry that forces another synchronize.
        /// </summary>
        private void OnEventSynchronized()
        {
            if (this.BattleEvent.IsSynchronizeSuccess)
            {
                this.LoadingRatingData(this.BattleEvent);
            }
            else
            {
                this.ShowError(() => this.BattleEvent.SynchronizeBattle(true));
            }
        }

        private void LoadingRatingData(BattleEvent be)
        {
            // The start hook runs before the null check, so it fires even when there is no battle
            // or clan list.
            this.OnStartLoadingRatingData();

            IList<ClanData> clansData = be.Battle?.ClansData;
            if (clansData == null)
            {
                return;
            }

            this.SetupClansData(clansData);
            for (int i = 0; i < clansData.Count; i++)
            {
                // Positions are 1-based: the clan at index 0 is loaded as position 1.
                this.LoadClan(i + 1, clansData[i]);
            }
        }

        /// <summary>
        /// Checks run in priority order: an ongoing battle with HaveBattle gives InBattle, and a
        /// time past NextBattleTime gives Close or WaitBattle. A known battle whose final data is
        /// still missing gives EndingBattle, and unclaimed rewards give EndBattle. A future
        /// NextBattleTime gives CountDown. When the time equals NextBattleTime exactly, neither
        /// time comparison matches, so the result falls to the last line.
        /// </summary>
        private CardState DetectNewState()
        {
            if (this.BattleEvent == null)
            {
                return CardState.Undefined;
            }

            long actualTime = this.Chronometer.ActualTime;
            var battle = this.BattleEvent.Battle;
            if (battle != null && battle.IsOnProcess(actualTime) && this.BattleEvent.HaveBattle)
            {
                return CardState.InBattle;
            }
            else if (actualTime > this.BattleEvent.NextBattleTime)
            {
                return this.BattleEvent.HaveBattle ? CardState.Close : CardState.WaitBattle;
            }

            if (battle != null)
            {
                if (!battle.FinalBattleDataWasLoaded)
                {
                    return CardState.EndingBattle;
                }

                if (!this.BattleEvent.IsBattleRewardTaken(battle.id))
                {
                    return CardState.EndBattle;
                }
                else if (!this.BattleEvent.IsTopRewardTaken(battle.id) && this.BattleEvent.CanTakeTopReward())
                {
                    return CardState.EndBattle;
                }
            }

            if (this.BattleEvent.NextBattleTime > actualTime)
            {
                return CardState.CountDown;
            }

            return this.BattleEvent.HaveBattle ? CardState.Undefined : CardState.CountDown;
        }

        private void LoadClan(int position, ClanData data)
        {
            if (data == null)
            {
                return;
            }

            // The callback captures position and data, so async results reach the right slot
            // whatever order they arrive in.
            Block<Clan> successBlock = (Clan clan) => this.OnClanLoaded(position, clan, data);
            // A failed load is only logged, and OnClanLoaded is never called for that position.
            FailBlock fail = (long code, string message) => Debug.LogWarning(string.Format("LoadClan: {0}; {1}", code, message));
            // The user's own clan is taken from core state synchronously rather than through the
            // cache.
            if (this.Core.State.IsUserClan(data.id))
            {
                this.OnClanLoaded(position, this.Core.State.Clan, data);
            }
            else
            {
                this.Core.State.ClanCache.LoadClanAsync(data.id, false, successBlock, fail);
            }
        }

        protected abstract void OnStartLoadingRatingData();

        protected abstract void SetupClansData(IList<ClanData> clansData);

        protected abstract void OnClanLoaded(int position, Clan clan, ClanData data);

        /// <summary>
        /// Undefined is also what DetectNewState returns when no event is bound.
        /// </summary>
        protected enum CardState
        {
            Undefined, CountDown, WaitBattle, InBattle, EndingBattle, EndBattle, Close
        }
    }
}
