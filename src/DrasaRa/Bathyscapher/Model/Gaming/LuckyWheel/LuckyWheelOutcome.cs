/*
 * Describes one lucky wheel outcome read from configuration: its base probability, name, and the
 * reward configuration parsed from the nested "reward" node. The concrete reward is attached later
 * through the Reward setter, and outcomes sort by ascending Id.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel
{
    using DrasaRa.Bathyscapher.Model.Core.Configuration;
    using SimpleJSON;
    using System;
    using System.Collections.Generic;

    public class LuckyWheelOutcome : BaseEntity, IComparable<LuckyWheelOutcome>
    {
        private readonly Dictionary<string, object> info;

        private readonly string name;

        private float probability;

        private readonly LuckyWheelReward.Base rewardBase;

        private LuckyWheelReward luckyWheelReward;

        public bool disabled;

        public LuckyWheelOutcome(JSONNode node) : base(node)
        {
            probability = node["base_p"].AsFloat;

            rewardBase = new LuckyWheelReward.Base(node["reward"]);
            name = node["name"].Value;
        }

        public float Probability
        {
            get
            {
                return probability;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public LuckyWheelReward.Base RewardBase
        {
            get
            {
                return rewardBase;
            }
        }

        public LuckyWheelReward Reward
        {
            get
            {
                return luckyWheelReward;
            }
            set
            {
                luckyWheelReward = value;
            }
        }

        /// <summary>
        /// Orders by Id: 3 against 7 returns -4, so 3 sorts first.
        /// </summary>
        int IComparable<LuckyWheelOutcome>.CompareTo(LuckyWheelOutcome other)
        {
            return Id - other.Id;
        }
    }
}
