/*
 * Models the random rewards a configuration can offer: soft currency, hard currency, keys,
 * resources and effects. FromJSON reads an integer type code and builds the matching subclass.
 * That subclass's constructor reads the shared id, weight and display fields, plus its own ranges.
 * Each rollable subclass has a GenerateReward method that rolls its amount and then latches
 * IsRewardGenerated, so later calls keep the first result. Copy builds a fresh instance from the
 * same configuration so that a new roll can be made. Name, Description and the icon properties
 * turn the result into display text and sprite names.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Analytics;
using DrasaRa.Bathyscapher.Model.Gaming.Effects;
using DrasaRa.Bathyscapher.Model.Gaming.Quests;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using SimpleJSON;
using System;
using System.Collections.Generic;

namespace DrasaRa.Bathyscapher.Model.Gaming
{
    public abstract class Reward
    {
        public readonly RewardType type;
        public readonly int id;
        /// <summary>
        /// Weight read from "prob". RocketsProcessor.GetReward reads it when picking a reward, and
        /// copies keep it.
        /// </summary>
        public readonly float probability;
        public readonly float visualProbability;
        public readonly bool highlight;

        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string BigIconName { get; }
        public abstract string SmallIconName { get; }

        /// <summary>
        /// The first GenerateReward call on a subclass sets this to true, and nothing here clears
        /// it. Each instance therefore yields one roll; call Copy to get another.
        /// </summary>
        public bool IsRewardGenerated { get; protected set; }

        public abstract Reward Copy();

        protected Reward(RewardType type, JSONNode json)
        {
            this.type = type;
            id = json["id"].AsInt;
            probability = json["prob"].AsFloat;
            visualProbability = json["visual_prob"].AsFloat;
            highlight = json["highlight"].AsBool;
        }

        /// <summary>
        /// Used by each subclass's private copy constructor. It carries over type and probability,
        /// and the subclasses copy their own range fields themselves.
        /// </summary>
        protected Reward(Reward prototype)
        {
            type = prototype.type;
            probability = prototype.probability;
        }

        /// <summary>
        /// Returns null both for a null node and for a type code outside the five handled cases, so
        /// callers must handle null.
        /// </summary>
        public static Reward FromJSON(SimpleJSON.JSONNode json)
        {
            if (json == null) return null;
            RewardType type = (RewardType)json["type"].AsInt;

            switch (type)
            {
                case RewardType.Soft: return new SoftCurrencyReward(json);
                case RewardType.Hard: return new HardCurrencyReward(json);
                case RewardType.Keys: return new KeysReward(json);
                case RewardType.Resource: return new ResourceReward(json);
                case RewardType.Effect: return new EffectReward(json);
                default: return null;
            }
        }
    }

    public sealed class SoftCurrencyReward : Reward
    {
        public readonly float minRewardTime;
        public readonly float maxRewardTime;

        public SoftCurrencyReward(SimpleJSON.JSONNode json)
            : base(RewardType.Soft, json)
        {
            minRewardTime = json["soft_min_reward_time"].AsFloat;
            maxRewardTime = json["soft_max_reward_time"].AsFloat;
        }

        private SoftCurrencyReward(SoftCurrencyReward prototype)
            : base(prototype)
        {
            minRewardTime = prototype.minRewardTime;
            maxRewardTime = prototype.maxRewardTime;
        }

        /// <summary>
        /// Name formats the Reward amount, so it gives a meaningful value only after GenerateReward
        /// has run.
        /// </summary>
        public override string Name => LocalizationUtils.Instance.GetStringWithValue("PLURAL_SOFT_CUR", Reward.ToPrettyString());
        public override string Description => I2.Loc.ScriptLocalization.BOX_REWARD_SOFT_CUR_DESC;
        public override string BigIconName => "box-box_reward_soft_cur";
        public override string SmallIconName => "box-box_reward_soft_cur";

        public CurrencyAmount Reward { get; private set; }

        /// <summary>
        /// Needs a gaming state that supplies a journey and a bathyscaphe module. Only the first
        /// call on an instance rolls.
        /// </summary>
        public void GenerateReward(IGamingState gamingState)
        {
            if (IsRewardGenerated) return;
            IsRewardGenerated = true;

            // The float overload of UnityEngine.Random.Range includes both ends, so time can be
            // any value from minRewardTime to maxRewardTime.
            float time = UnityEngine.Random.Range(minRewardTime, maxRewardTime);
            var currencyPerSecond = gamingState.Journey.SoftCurrencyPerSecond;

            // Example: 3 per second over 10.5 s gives 31.5. A module coefficient of 1.5 makes that
            // 47.25, which is floored to 47.
            var reward = currencyPerSecond * time;
            reward *= gamingState.BathyscapheModule.CoefficientOfReward;
            reward = reward.Floor();

            Reward = reward;
        }

        public override Reward Copy() => new SoftCurrencyReward(this);
    }

    public sealed class HardCurrencyReward : Reward
    {
        public readonly int minCount;
        public readonly int maxCount;

        public HardCurrencyReward(SimpleJSON.JSONNode json)
            : base(RewardType.Hard, json)
        {
            minCount = json["hard_min_count"].AsInt;
            maxCount = json["hard_max_count"].AsInt;
        }

        private HardCurrencyReward(HardCurrencyReward prototype)
            : base(prototype)
        {
            minCount = prototype.minCount;
            maxCount = prototype.maxCount;
        }


        public override string Name => LocalizationUtils.Instance.GetPlural("PLURAL_HARD_CUR", Reward.ToPrettyString());
        public override string Description => I2.Loc.ScriptLocalization.BOX_REWARD_HARD_CUR_DESC;
        public override string BigIconName => "box-box_reward_hard_cur";
        public override string SmallIconName => "common-hard_currency_big";

        public CurrencyAmount Reward { get; private set; }

        public void GenerateReward()
        {
            if (IsRewardGenerated) return;
            IsRewardGenerated = true;

            // The int overload of Random.Range excludes its upper bound, hence maxCount + 1.
            // Bounds 5 and 10 yield any whole number from 5 to 10 inclusive, and equal bounds
            // always give that one count.
            Reward = (CurrencyAmount)UnityEngine.Random.Range(minCount, maxCount + 1);
        }

        public override Reward Copy() => new HardCurrencyReward(this);
    }

    public sealed class KeysReward : Reward
    {
        public readonly int minKeys;
        public readonly int maxKeys;

        public KeysReward(SimpleJSON.JSONNode json)
            : base(RewardType.Keys, json)
        {
            minKeys = json["keys_min_count"].AsInt;
            maxKeys = json["keys_max_count"].AsInt;
        }

        private KeysReward(KeysReward prototype)
            : base(prototype)
        {
            minKeys = prototype.minKeys;
            maxKeys = prototype.maxKeys;
        }

        public override string Name => LocalizationUtils.Instance.GetPlural("PLURAL_KEYS", Reward.ToString());
        public override string Description => I2.Loc.ScriptLocalization.BOX_REWARD_KEYS_DESC;
        public override string BigIconName => "box-box_reward_key";
        public override string SmallIconName => "chest-key_to_chest";

        public int Reward { get; private set; }

        public void GenerateReward()
        {
            if (IsRewardGenerated) return;
            IsRewardGenerated = true;

            // Uses the same inclusive roll as the hard-currency reward: bounds 1 and 3 give 1, 2
            // or 3 keys.
            Reward = UnityEngine.Random.Range(minKeys, maxKeys + 1);
        }

        public override Reward Copy() => new KeysReward(this);
    }

    public sealed class ResourceReward : Reward
    {
        /// <summary>
        /// Filled by GenerateReward, and Name and Description read them. They are meant for use
        /// after a successful roll.
        /// </summary>
        public ResourcePack resourcePack;
        public Resource resource;

        /// <summary>
        /// Parsed from "resource_probs". Copies hold this same dictionary object, not a duplicate
        /// of it.
        /// </summary>
        public readonly IDictionary<int, float> resourceProbabilities;
        public readonly float resourceTime;

        public ResourceReward(SimpleJSON.JSONNode json)
            : base(RewardType.Resource, json)
        {
            resourceProbabilities = json["resource_probs"].ToProbabilityDictionary();
            resourceTime = json["resource_time"].AsFloat;
        }

        private ResourceReward(ResourceReward prototype)
            : base(prototype)
        {
            resourceProbabilities = prototype.resourceProbabilities;
            resourceTime = prototype.resourceTime;
        }


        public override string Name => LocalizationUtils.Instance.GetString(resource.CaptionKey);
        public override string Description => resourcePack.TotalAmount.ToPrettyString();
        public override string BigIconName => null;
        public override string SmallIconName => null;

        public int Reward { get; private set; }

        /// <summary>
        /// Latches IsRewardGenerated before computing. A null pack therefore leaves resourcePack
        /// and resource as they were, and a later call will not retry.
        /// </summary>
        public void GenerateReward(Journey journey, BathyscapheModule module, ResourceFactory factory)
        {
            if (IsRewardGenerated) return;
            IsRewardGenerated = true;

            resourcePack = ResourceUtils.CalculateResourcePack(resourceTime, resourceProbabilities, module.Bathyscaphe, journey.LevelProcessor.ResourceProcessor, module.ResourceStorage, factory);
            if (resourcePack == null) return;

            var resources = resourcePack.NotEmptyResources;
            if (resources.Count > 0)
            {
                // The last non-empty resource becomes the one whose caption names the reward. With
                // no non-empty resources, resource is cleared.
                resource = resources[resources.Count - 1];
            }
            else
            {
                resource = null;
            }
        }

        public override Reward Copy() => new ResourceReward(this);
    }

    /// <summary>
    /// Built from a configured effect id, power, duration and notification space, with nothing to
    /// roll. RocketsProcessor uses these as rocket rewards.
    /// </summary>
    public sealed class EffectReward : Reward
    {
        public readonly int effectId;
        public readonly float power;
        public readonly float time;
        public readonly NotificationSpace space;
        public readonly string name;

        public EffectReward(SimpleJSON.JSONNode json)
            : base(RewardType.Effect, json)
        {
            effectId = json["effect_id"].AsInt;
            power = json["effect_power"].AsFloat;
            time = json["effect_time"].AsFloat;
            space = (NotificationSpace)json["notify"].AsInt;
            name = json["name"].Value;
        }

        private EffectReward(EffectReward prototype)
            : base(prototype)
        {
            effectId = prototype.effectId;
            power = prototype.power;
            time = prototype.time;
            space = prototype.space;
            // A copy is marked generated because an effect reward has no amount to roll.
            IsRewardGenerated = true;
        }

        /// <summary>
        /// All display values come from Effect's static helpers, keyed by effectId, power and time.
        /// </summary>
        public override string Name => Effect.GetEffectName(effectId, power);
        public override string Description => Effect.GetEffectDesc(effectId, power, time);
        public override string BigIconName => Effect.GetEffectBigIconName(effectId);
        public override string SmallIconName => Effect.GetTrayIconName(effectId);

        public override Reward Copy() => new EffectReward(this);
    }
}
