/*
 * Represents one timed bonus offer for a bathyscaphe: its configuration, plus a reward filled in
 * by GenerateReward. The reward is the next detail of each of four types, a hard-currency amount,
 * and a bathyscaphe copy carrying those details. The hard currency starts from the configured
 * amount. The unlock price of each locked detail and the resource purchase price of each
 * overpriced license are subtracted, and the result is floored at zero. Until GenerateReward runs,
 * every reward property is null or default; callers can run it again to refresh the reward.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.LuckyBonus
{
    using TorroLor;
    using DrasaRa.Bathyscapher.Model.Core.Configuration;
    using DrasaRa.Bathyscapher.Model.Gaming.Details;
    using SimpleJSON;
    using System.Collections.Generic;

    public class LuckyBonus
    {
        private Base baseData;

        private Detail hold;

        private Detail engine;

        private Detail booster;

        private Detail harvester;

        private CurrencyAmount hardCurrency;

        private List<Detail> details;

        private Bathyscaphe bathyscaphe;

        public LuckyBonus(Base baseData)
        {
            this.baseData = baseData;
        }

        public Base BaseData
        {
            get
            {
                return baseData;
            }
        }

        public Detail Hold
        {
            get
            {
                return hold;
            }
        }

        public Detail Engine
        {
            get
            {
                return engine;
            }
        }

        public Detail Booster
        {
            get
            {
                return booster;
            }
        }

        public Detail Harvester
        {
            get
            {
                return harvester;
            }
        }

        public bool IsHaveHold
        {
            get
            {
                return hold != null;
            }
        }

        public bool IsHaveEngine
        {
            get
            {
                return engine != null;
            }
        }

        public bool IsHaveBooster
        {
            get
            {
                return booster != null;
            }
        }

        public bool IsHaveHarvester
        {
            get
            {
                return harvester != null;
            }
        }

        public CurrencyAmount HardCurrency
        {
            get
            {
                return hardCurrency;
            }
        }

        public IList<Detail> Details
        {
            get
            {
                return details;
            }
        }

        public Bathyscaphe Bathyscaphe
        {
            get
            {
                return bathyscaphe;
            }
        }

        /// <summary>
        /// Builds the reward fresh on each call, replacing any earlier reward.
        /// </summary>
        public void GenerateReward(BathyscapheModule module)
        {
            Bathyscaphe bathyscaphe = module.Bathyscaphe;

            this.hold = bathyscaphe.GetNextIntalledDetail(DetailType.Hold);
            this.engine = bathyscaphe.GetNextIntalledDetail(DetailType.Engine);
            this.booster = bathyscaphe.GetNextIntalledDetail(DetailType.Booster);
            this.harvester = bathyscaphe.GetNextIntalledDetail(DetailType.Harvester);

            this.hardCurrency = baseData.hardCurrency;

            details = new List<Detail>();

            // Always holds four entries in the fixed order hold, engine, booster, harvester,
            // including nulls where no next detail exists.
            details.Add(hold);
            details.Add(engine);
            details.Add(booster);
            details.Add(harvester);

            foreach (var detail in details)
            {
                if (detail == null)
                {
                    continue;
                }

                // Example: base 100, one locked detail with unlock price 30, and another detail
                // with an overpriced license costing 80 gives 100 - 30 - 80 = -10.
                hardCurrency -= bathyscaphe.IsLockedDetail(detail) ? bathyscaphe.GetUnlockHardPriceForDetail(detail) : (CurrencyAmount)0;
                hardCurrency -= bathyscaphe.IsDetailLicenseOverpriced(detail) ? module.ResourceStorage.GetPricePurchaseResurces(detail.baseData.craftPack, false) : (CurrencyAmount)0;
            }

            // Clamps negative results to zero, so the -10 above becomes 0.
            this.hardCurrency = (CurrencyAmount)(this.hardCurrency.value < (PDouble)0 ? (PDouble)0 : this.hardCurrency.value);
            // The list passed here still contains any null entries.
            this.bathyscaphe = module.CopyBathyscapheWithDeatils(bathyscaphe, details);
        }

        /// <summary>
        /// Configuration read from JSON; hard_cur is read as an integer before it is wrapped as
        /// currency.
        /// </summary>
        public class Base : BaseEntity
        {
            public readonly int shopItemId;

            public readonly int unprofitableShopItemId;

            public readonly int bathyscapheId;

            public readonly int detailLevel;

            public readonly CurrencyAmount hardCurrency;

            public readonly float duration;

            public Base(JSONNode node) : base(node)
            {
                shopItemId = node["shop_item"].AsInt;
                bathyscapheId = node["bathyscaphe"].AsInt;
                detailLevel = node["detail_level"].AsInt;
                hardCurrency = new CurrencyAmount((PDouble)node["hard_cur"].AsInt);
                duration = node["duration"].AsFloat;
                unprofitableShopItemId = node["shop_item_unprofitable"].AsInt;
            }
        }
    }
}
