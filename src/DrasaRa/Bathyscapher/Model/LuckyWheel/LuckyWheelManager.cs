/*
 * Runs a wheel of fortune. A spin is paid for either with a rewarded video or with hard currency.
 * Each spin picks one active outcome and marks it disabled, so it cannot come up again until
 * ResetOutcomes. All data lives in LuckyWheelState, which this class mutates. A spin uses the
 * configured scripted outcome while none is disabled and the script has entries left; otherwise it
 * makes a weighted random pick among the enabled outcomes. Tick counts down the ad cooldown and
 * raises OnWheelReady. FilterOutcomes rebuilds the active list and runs in PostInit.
 */
using System;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using DrasaRa.Common;
using System.Collections.Generic;
using DrasaRa.Bathyscapher.Model.Analytics;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.LuckyWheel
{
    public class LuckyWheelManager : ITickable, IOfflineTickable, IEncodable, IPostInitiable
    {

        private LuckyWheelState state;
        private Subject<TorroLor.Null> onAdsSpin = new Subject<TorroLor.Null>();
        private Subject<TorroLor.Null> onWheelReady = new Subject<TorroLor.Null>();
        private Subject<TorroLor.Null> onStartSpin = new Subject<TorroLor.Null>();
        private IProvidersRepository repository;

        /// <summary>
        /// Running total of hard currency spent on spins since the last ResetOutcomes. It is
        /// reported with every spin to analytics and is not saved.
        /// </summary>
        private CurrencyAmount spentCrystalsInGeneral = new CurrencyAmount((TorroLor.PDouble)0);

        public LuckyWheelState State => state;
        public IObservable<TorroLor.Null> OnWheelReady => onWheelReady;
        public IObservable<TorroLor.Null> OnAdsSpin => onAdsSpin;

        public IObservable<TorroLor.Null> OnStartSpin => onStartSpin;

        #region Nested types

        /// <summary>
        /// Configuration parsed from JSON: the initial ad cooldown, the cooldown after each ad
        /// spin, spin prices indexed by how many outcomes are disabled, and the ids of the scripted
        /// first outcomes.
        /// </summary>
        public class Base
        {
            public readonly float firstTimeAds;
            public readonly int timeInterval;
            public readonly int[] spinHardCurrencyPrices;
            public readonly int[] firstOutcomes;

            public Base(JSONNode node)
            {
                firstTimeAds = node["first_time_ads"].AsFloat;
                timeInterval = node["time_interval"].AsInt;
            
                // The arrays take their length from the JSON array count, and each element is read
                // with AsInt.
                var prices = node["spin_hard_currency_prices"].AsArray;
                spinHardCurrencyPrices = new int[prices.Count];
                for (int i = 0; i < spinHardCurrencyPrices.Length; i++)
                {
                    spinHardCurrencyPrices[i] = prices[i].AsInt;
                }

                var values = node["first_outcomes"].AsArray;
                firstOutcomes = new int[values.Count];
                for (int i = 0; i < firstOutcomes.Length; i++)
                {
                    firstOutcomes[i] = values[i].AsInt;
                }
            }
        }
        #endregion

        public LuckyWheelManager(IProvidersRepository repository, JSONNode saveData)
        {
            this.repository = repository;
            state = new LuckyWheelState(repository.GameConfiguration, saveData);
        }
        
        /// <summary>
        /// Spin wheel for advertisement.
        /// <b>Check advertisement status <see cref="LuckyWheelState.IsAdvertisementSpinReady"/> </b>
        /// </summary>
        /// <param name="onSuccess"> This delegate will be invoked after successfully finished advertisement</param>
        /// <param name="onFail"> This delegate will be invoked after advertisement was failed</param>
        /// <seealso cref="LuckyWheelState.IsAdvertisementSpinReady"/>
        public void SpinForAdvertise(TorroLor.Block onSuccess, TorroLor.FailBlock onFail)
        {
            // The success callback restarts the ad cooldown and saves, then processes the spin,
            // notifies OnAdsSpin and invokes onSuccess. The onFail callback is handed straight to
            // the ad provider.
            repository.AdvertisementProvider.ShowRewardedVideo(
                AnalyticsManager.AdsSource.LuckyWheel,
                () =>
                {
                    state.NewAdvertiseSpinTime();
                
                    repository.SaveProvider.Save();
                
                    ProcessSpin();
                    onAdsSpin.OnNext(null);
                
                    TorroLor.DelegateUtils.SafeInvoke(onSuccess);
                },
                null, onFail);
        }

        /// <summary>
        /// Spin wheel for hard currency. Hard currency should have enough amount
        /// for perform this operation. 
        /// <b>Get spin price <see cref="LuckyWheelState.GetSpinPrice"/></b>
        /// </summary>
        /// <param name="onSuccess">This delegate will be invoked after successfully decrease hard currency</param>
        /// <param name="onFail">This delegate will be invoked after decrease hard currency was failed</param>
        public void SpinForHardCurrency(TorroLor.Block onSuccess, TorroLor.FailBlock onFail)
        {
            // The price is read before spending, so the charged amount matches the current
            // disabled count. For example, with prices [0,10,20] and two outcomes disabled, it
            // charges 20.
            var price = state.GetSpinPrice();
            repository.ShopingProvider.SpendHardCurrency(price, () =>
            {
                spentCrystalsInGeneral += price;
                AnalyticsManager.Instance.SpinLuckyWheelForHardCurrency(price);
                ProcessSpin();
                TorroLor.DelegateUtils.SafeInvoke(onSuccess);
            }, onFail);
        }

        /// <summary>
        /// Builds a concrete reward only for the outcomes in the current active list, so rewards
        /// follow the latest FilterOutcomes.
        /// </summary>
        public void CreateRewards(IGamingManager gamingManager)
        {
            for (int i = 0; i < state.Outcomes.Count; i++)
            {
                state.Outcomes[i].Reward = gamingManager.CreateLuckyWheelReward(state.Outcomes[i].RewardBase);
            }
        }

        /// <summary>
        /// Refilters first, then re-enables every active outcome and zeroes the spent total, which
        /// starts a new round of spins.
        /// </summary>
        public void ResetOutcomes()
        {
            FilterOutcomes();
            for (int i = 0; i < state.Outcomes.Count; i++)
            {
                state.Outcomes[i].disabled = false;
            }
            spentCrystalsInGeneral = (CurrencyAmount) 0;
        }

        /// <summary>
        /// Rebuilds the active list in the sorted order of baseOutcomes. Outcomes that reward keys
        /// are dropped while the subscription grants unlimited keys.
        /// </summary>
        public void FilterOutcomes()
        {
            state.outcomes.Clear();

            bool hasUnlimitedKeys = repository.ShopingProvider.SubscriptionModule.IsThisFeatureAvailable(SubscriptionFeature.UNLIMITED_KEYS);
            
            foreach (var outcome in state.baseOutcomes)
            {
                if (outcome.RewardBase.type == TypeReward.Keys && hasUnlimitedKeys)
                    continue;
                
                state.outcomes.Add(outcome);
            }
        }
        
        void IPostInitiable.PostInit()
        {
            FilterOutcomes();
        }

        /// <summary>
        /// Does nothing once the cooldown is at or below zero, so OnWheelReady fires only on the
        /// tick that crosses zero. For example, 0.5 remaining with dt 1 leaves -0.5 and fires; the
        /// next tick returns early.
        /// </summary>
        void ITickable.Tick(float dt)
        {
            if(state.timeToAdvertiseSpin <= 0)
                return;

            state.timeToAdvertiseSpin -= dt;
            if (state.IsAdvertisementSpinReady)
            {
                onWheelReady.OnNext(null);
            }
        }
        
        /// <summary>
        /// Subtracts the offline time without raising OnWheelReady. If this pushes the cooldown to
        /// zero or below, later Ticks return early and never raise it.
        /// </summary>
        void IOfflineTickable.OfflineTick(float dt)
        {
            state.timeToAdvertiseSpin -= dt;
        }
        #region IEncodable implementation

        JSONNode IEncodable.ToJSON()
        {
            return state.ToJSON();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Calculate which outcome player will get on wheel spin
        /// </summary>
        private void ProcessSpin()
        {
            // firstOutcomesIndex is 1-based. With firstOutcomes [5,2] and the index at 1, the
            // outcome with Id 5 is chosen and the index becomes 2. This branch runs only while no
            // outcome is disabled. If no active outcome has the scripted id, it falls through to
            // the random pick.
            onStartSpin.OnNext(null);
            var outcomes = state.Outcomes;

            if (state.firstOutcomesCount >= state.firstOutcomesIndex && state.GetDisabledOutcomesCount() == 0)
            {
                LuckyWheelOutcome currentOutcome = null;
                foreach (var outcome in outcomes)
                {
                    if (outcome.Id == state.data.firstOutcomes[state.firstOutcomesIndex - 1])
                    {
                        currentOutcome = outcome;
                        break;
                    }
                }

                if (currentOutcome != null)
                {
                    state.CurrentOutcome = currentOutcome;
                    state.CurrentOutcome.disabled = true;
                    AnalyticsManager.Instance.SpinLuckyWheel(spentCrystalsInGeneral, state.GetDisabledOutcomesCount(), state.CurrentOutcome.Name);
                    state.firstOutcomesIndex++;
                    return;
                }
            }
            
            // Collects the enabled outcomes and picks one weighted by Probability. When every
            // outcome is already disabled, nothing is picked and CurrentOutcome keeps its previous
            // value.
            List<LuckyWheelOutcome> availableOutcomeList = new List<LuckyWheelOutcome>();
            for (int i = 0; i < outcomes.Count; i++)
            {
                if(!outcomes[i].disabled)
                    availableOutcomeList.Add(outcomes[i]);
            }

            if (availableOutcomeList.Count > 0)
            {
                state.CurrentOutcome = availableOutcomeList.GetRandomItem(item => item.Probability);
                state.CurrentOutcome.disabled = true;
                AnalyticsManager.Instance.SpinLuckyWheel(spentCrystalsInGeneral, state.GetDisabledOutcomesCount(), state.CurrentOutcome.Name);
            }
            
        }

        #endregion
    }
}
