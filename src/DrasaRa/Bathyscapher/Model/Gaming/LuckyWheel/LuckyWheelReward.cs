/*
 * Turns a wheel reward's configuration into concrete amounts at construction time. Hard currency
 * comes straight from config. The resource pack is computed by ResourceUtils from the current
 * bathyscaphe, resource processor and storage. Soft currency is per-second income times the
 * configured seconds times the module's reward coefficient, rounded down. The remaining values
 * pass through from Base, whose constructor also fixes the reward type from the first positive
 * field in a set priority order.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel
{
    using TorroLor;
    using DrasaRa.Bathyscapher.Model.Gaming.Details;
    using DrasaRa.Bathyscapher.Model.Gaming.Effects;
    using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
    using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
    using SimpleJSON;
    using System;
    using System.Collections.Generic;

    public class LuckyWheelReward
    {
        private Base baseData;

        /// <summary>
        /// Amounts are computed once here from the journey and module state at that moment, and are
        /// not recomputed later.
        /// </summary>
        public LuckyWheelReward(Base baseData, Journey journey, BathyscapheModule module, ResourceFactory factory)
        {
            this.baseData = baseData;
            HardCurrency = new CurrencyAmount((PDouble)baseData.hardCurrency);
            ResourcePack = ResourceUtils.CalculateResourcePack(baseData.resourceTime, baseData.resourceProbabilities, module.Bathyscaphe, journey.LevelProcessor.ResourceProcessor, module.ResourceStorage, factory);
            SoftCurrency = CalculateSoftCurrency(baseData.softCurrencyTime, journey, module);
        }

        public float SalePower
        {
            get
            {
                return baseData.salePower;
            }
        }

        public long SaleTime
        {
            get
            {
                return baseData.saleTime;
            }
        }

        public CurrencyAmount HardCurrency { get; private set; }

        public ResourcePack ResourcePack { get; private set; }

        public int Keys
        {
            get
            {
                return baseData.keys;
            }
        }

        public float TeleportTime
        {
            get
            {
                return baseData.teleportTime;
            }
        }

        public int TeleportRewardCount
        {
            get
            {
                return baseData.teleportRewardCount;
            }
        }

        public float TeleportRewardBetweenTime
        {
            get
            {
                return baseData.teleportRewardBetweenTime;
            }
        }
        public int ChestId
        {
            get
            {
                return baseData.chestId;
            }
        }

        public CurrencyAmount SoftCurrency { get; private set; }

        public int EffectId
        {
            get
            {
                return baseData.effectId;
            }
        }

        public float EffectPower
        {
            get
            {
                return baseData.effectPower;
            }
        }

        public float EffectTime
        {
            get
            {
                return baseData.effectTime;
            }
        }

        public NotificationSpace EffectSpace
        {
            get
            {
                return baseData.effectSpace;
            }
        }

        public TypeReward Type
        {
            get
            {
                return baseData.type;
            }
        }

        /// <summary>
        /// Example: income 7 per second over 30 seconds gives 210; with coefficient 1.25 that is
        /// 262.5, floored to 262.
        /// </summary>
        private CurrencyAmount CalculateSoftCurrency(float softCurrencyTime, Journey journey, BathyscapheModule module)
        {
            // A zero or negative time returns zero without reading journey income.
            if (softCurrencyTime <= 0)
            {
                return CurrencyAmount.zero;
            }

            CurrencyAmount softCurrency = journey.SoftCurrencyPerSecond;
            CurrencyAmount result = softCurrency * (CurrencyAmount)softCurrencyTime;

            result *= (CurrencyAmount)module.CoefficientOfReward;

            return result.Floor();
        }

        public class Base
        {
            public readonly float salePower;

            public readonly long saleTime;

            public readonly float softCurrencyTime;

            public readonly float resourceTime;

            public readonly IDictionary<int, float> resourceProbabilities;

            public readonly int keys;

            public readonly int chestId;

            public readonly int hardCurrency;

            public readonly int teleportTime;

            public readonly int effectId;

            public readonly float effectPower;

            public readonly float effectTime;

            public readonly NotificationSpace effectSpace;

            public readonly int teleportRewardCount;

            public readonly float teleportRewardBetweenTime;

            public readonly TypeReward type;

            public Base(JSONNode node)
            {
                this.salePower = node["sale_power"].AsFloat;

                this.saleTime = node["sale_time"].AsLong;

                this.softCurrencyTime = node["soft_currency_time"].AsFloat;

                this.resourceTime = node["resource_time"].AsFloat;
                this.resourceProbabilities = node["resource_probs"].ToProbabilityDictionary();

                this.keys = node["keys"].AsInt;

                this.chestId = node["chest_id"].AsInt;

                this.hardCurrency = node["hard_currency"].AsInt;

                // Read as an integer; the TeleportTime property widens it to float.
                this.teleportTime = node["teleport_time"].AsInt;
                this.teleportRewardCount = node["reward_count"].AsInt;
                this.teleportRewardBetweenTime = node["reward_time"].AsFloat;

                this.effectId = node["effect_id"].AsInt;
                this.effectPower = node["effect_power"].AsFloat;
                this.effectTime = node["effect_time"].AsFloat;
                // The stored integer is cast directly to NotificationSpace.
                this.effectSpace = (NotificationSpace)node["eff_notify"].AsInt;

                // The first positive field decides the type, so salePower 0.2 with keys 3 gives
                // Sale. If none is positive, type keeps its default value.
                if (salePower > 0)
                {
                    type = TypeReward.Sale;
                }
                else if (softCurrencyTime > 0)
                {
                    type = TypeReward.SoftPPS;
                }
                else if (resourceTime > 0)
                {
                    type = TypeReward.Resource;
                }
                else if (keys > 0)
                {
                    type = TypeReward.Keys;
                }
                else if (chestId > 0)
                {
                    type = TypeReward.Chest;
                }
                else if(hardCurrency > 0)
                {
                    type = TypeReward.HardCurrency;
                }
                else if(teleportTime > 0)
                {
                    type = TypeReward.Teleport;
                }
                else if(effectId > 0)
                {
                    type = TypeReward.Effect;
                }
            }
        }
    }
}
