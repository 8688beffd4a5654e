/*
 * Raises a rocket event at random intervals during online play and turns rockets into effect
 * rewards. OnlineTick counts down a timer once total session time reaches the configured first
 * appearance, unless hard rockfall is active. When the timer runs out, OnRocketAppear emits and a
 * new interval is rolled. GetReward picks one configured EffectReward, and ApplyEffect hands it to
 * the effect processor. Spin gates the wheel behind a rewarded video and saves before reporting
 * success.
 */
using TorroLor;
using TorroLor.GameCore;
using TorroLor.Utils.Collections;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Common;
using SimpleJSON;
using System;
using System.Collections.Generic;
using UniRx;

namespace DrasaRa.Bathyscapher.Model.Rockets
{
    public class RocketsProcessor
    {
        public class Base
        {
            public readonly float firstAppearance;
            public readonly float minAppearTime;
            public readonly float maxAppearTime;
            public readonly IList<EffectReward> rewards;

            public Base(JSONNode json)
            {
                firstAppearance = json["first_appearance"].AsFloat;
                minAppearTime = json["min_appear_time"].AsFloat;
                maxAppearTime = json["max_appear_time"].AsFloat;

                List<EffectReward> rewards = new List<EffectReward>();
                JSONArray rewardsData = json["rewards"].AsArray;
                for (int i = 0; i < rewardsData.Count; i++)
                {
                    EffectReward reward = new EffectReward(rewardsData[i]);
                    if (reward == null) continue;
                    rewards.Add(reward);
                }

                this.rewards = rewards.ToImmutable();
            }
        }
        
        private Core.Providing.IProvidersRepository repository;
        private Base baseData;
        private IGamingState gamingState;

        /// <summary>
        /// Starts at 0, so the first tick past firstAppearance with a positive dt raises a rocket
        /// at once.
        /// </summary>
        private float timeToAppear;

        private Subject<TorroLor.Null> onRocketAppear = new Subject<TorroLor.Null>();

        public RocketsProcessor(
            Base baseData,
            IGamingState gamingState,
            IProvidersRepository repository)
        {
            this.baseData = baseData;
            this.gamingState = gamingState;
            this.repository = repository;
        }

        public IObservable<TorroLor.Null> OnRocketAppear => onRocketAppear;

        public Base BaseData => baseData;

        public void Spin(Block onSuccess, FailBlock onFail)
        {
            repository.AdvertisementProvider.ShowRewardedVideo(AnalyticsManager.AdsSource.LuckyWheel, () =>
            {
                // Saves before notifying the caller, so success runs only after the save call.
                repository.SaveProvider.Save();

                if (onSuccess != null)
                {
                    DelegateUtils.SafeInvoke(onSuccess);
                }
            }, null, onFail);
        }

        /// <summary>
        /// Returns one of the shared configured instances, not a Copy. The selector reads each
        /// reward's probability.
        /// </summary>
        public EffectReward GetReward()
        {
            return RandomUtils.GetRandomItem(baseData.rewards, item => item.probability);
        }

        public void ApplyEffect(EffectReward effectReward)
        {
            gamingState.EffectProcessor.CreateEffect(effectReward.effectId, effectReward.power, effectReward.time, effectReward.space);
            AnalyticsManager.Instance.Rocket(effectReward);
        }

        internal void OnlineTick(float dt)
        {
            if (gamingState.Rockfall.IsHardRockfall) return;

            if (gamingState.TotalSessionTime < baseData.firstAppearance) return;

            float newTimeToAppear = timeToAppear - dt;
            // Fires only strictly below zero, and the overshoot is dropped. With 1 s left and dt
            // 3, it emits and takes a fresh interval with nothing subtracted.
            if (newTimeToAppear < 0)
            {
                onRocketAppear.OnNext((TorroLor.Null)null);
                newTimeToAppear = GenerateNextRewardTime();
            }
            timeToAppear = newTimeToAppear;
        }

        private float GenerateNextRewardTime()
        {
            // Uses the float Random.Range, so the interval can be any value from minAppearTime to
            // maxAppearTime inclusive.
            return UnityEngine.Random.Range(baseData.minAppearTime, baseData.maxAppearTime);
        }
    }
}
