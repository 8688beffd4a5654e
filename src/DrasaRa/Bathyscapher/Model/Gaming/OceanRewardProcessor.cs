/*
 * Schedules ocean rewards during online play: OnlineTick counts timeToAppear down by dt and, when
 * it drops below zero, spawns a box, a bubble or both, then draws the next interval. Ticks are
 * ignored during a hard rockfall and until the session time reaches firstAppearance. The next
 * interval comes from the queue of overridden appearances while any remain, otherwise from the
 * configured random range. Spawning is done by the box and bubble processors built from game
 * configuration.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Boxes;
using DrasaRa.Bathyscapher.Model.Gaming.Bubbles;
using DrasaRa.Common;
using SimpleJSON;
using System;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
    public class OceanRewardProcessor
    {
        public BoxProcessor BoxProcessor { get; private set; }
        public BubbleProcessor BubbleProcessor { get; private set; }

        private Base baseData;
        private IGamingState gamingState;

        private int overridedRewardCount;
        private float overridedRewardAppearTime;

        private float timeToAppear;

        public OceanRewardProcessor(Base baseData, IGamingState gamingState, Core.Providing.IProvidersRepository repository)
        {
            BoxProcessor = new BoxProcessor(repository.GameConfiguration.data.box, gamingState, repository);
            BubbleProcessor = new BubbleProcessor(repository.GameConfiguration.data.bubble, gamingState);

            this.baseData = baseData;
            this.gamingState = gamingState;

            // Before firstAppearance the countdown starts at zero, so the first tick with positive
            // dt after the threshold spawns a reward at once; e.g. with firstAppearance 60 and
            // session time 30, a reward comes on the first such tick once session time reaches 60.
            if (gamingState.TotalSessionTime <= baseData.firstAppearance)
            {
                timeToAppear = 0;
            }
            else
            {
                timeToAppear = GenerateNextRewardTime();
            }
        }

        /// <summary>
        /// Ignored before firstAppearance or with negative input; counts add up, the interval is
        /// replaced and the countdown restarts at once, using one added appearance, e.g. (3, 5)
        /// from an empty queue gives three intervals of 5 before random ones resume.
        /// </summary>
        public void OverrideRewardAppearance(int rewardCount, float appearTime)
        {
            if(gamingState.TotalSessionTime < baseData.firstAppearance)
            {
                return;
            }

            if(rewardCount < 0 || appearTime < 0)
            {
                return;
            }

            overridedRewardCount += rewardCount;
            overridedRewardAppearTime = appearTime;
            timeToAppear = GenerateNextRewardTime();
        }

        internal void OnlineTick(float dt)
        {
            if (gamingState.Rockfall.IsHardRockfall)
            {
                return;
            }

            if (gamingState.TotalSessionTime < baseData.firstAppearance)
            {
                return;
            }

            var newForce = timeToAppear - dt;

            if (newForce < 0)
            {
                GenerateReward();
                newForce = GenerateNextRewardTime();
            }

            timeToAppear = newForce;
        }

        private float GenerateNextRewardTime()
        {
            if(overridedRewardCount > 0)
            {
                overridedRewardCount--;
                return overridedRewardAppearTime;
            }

            // Unity's float Random.Range includes both min and max.
            return UnityEngine.Random.Range(baseData.minAppearTime, baseData.maxAppearTime);
        }

        private void GenerateReward()
        {
            // Array order fixes the meaning of the returned index: 0 is a box, 1 a bubble, 2 a box
            // followed by a bubble.
            var distribution = new []{baseData.boxProb, baseData.bubbleProb, baseData.simultaneouslyProb};
            int indexRes = RandomUtils.GetRandomIndexFromProbabilityArray(distribution);

            switch (indexRes)
            {
                case 0:
                    BoxProcessor.GenerateBox();
                    break;
                case 1:
                    BubbleProcessor.GenerateBubble();
                    break;
                case 2:
                    BoxProcessor.GenerateBox();
                    // The cast truncates the drawn delay to whole seconds, e.g. 2.7 becomes 2; the
                    // bubble comes from a UniRx timer, so later OnlineTick calls do not affect it.
                    int timeBetweenGenerating = (int)UnityEngine.Random.Range(baseData.minBetweenTime, baseData.maxBetweenTime);
                    Observable.Timer(TimeSpan.FromSeconds(timeBetweenGenerating)).Subscribe(_ => BubbleProcessor.GenerateBubble());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Timing and probability settings read from JSON; the between-time range is in seconds, as
        /// passed to TimeSpan.FromSeconds.
        /// </summary>
        public class Base
        {
            public readonly float firstAppearance;
            public readonly float minAppearTime;
            public readonly float maxAppearTime;
            public readonly float boxProb;
            public readonly float bubbleProb;
            public readonly float simultaneouslyProb;
            public readonly float minBetweenTime;
            public readonly float maxBetweenTime;

            public Base(JSONNode json)
            {
                firstAppearance = json["first_appearance"].AsFloat;
                minAppearTime = json["min_appear_time"].AsFloat;
                maxAppearTime = json["max_appear_time"].AsFloat;
                boxProb = json["box_prob"].AsFloat;
                bubbleProb = json["bubble_prob"].AsFloat;
                simultaneouslyProb = json["simultaneously_prob"].AsFloat;
                minBetweenTime = json["min_between_time"].AsFloat;
                maxBetweenTime = json["max_between_time"].AsFloat;
            }
        }
    }

    /// <summary>
    /// A reward paired with its icon placement: position, size and rotation around Z.
    /// </summary>
    public struct OceanReward
    {
        public Reward reward;
        public Vector2 iconPos;
        public Vector2 size;
        public float rotationZ;

        public OceanReward(Reward reward, Vector2 iconPos, Vector2 size, float rotationZ)
        {
            this.iconPos = iconPos;
            this.reward = reward;
            this.rotationZ = rotationZ;
            this.size = size;
        }
    }
}
