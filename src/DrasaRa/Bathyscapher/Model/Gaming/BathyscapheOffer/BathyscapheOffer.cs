/*
 * Holds one configured bathyscaphe offer and builds the reward it sells. Base parses the offer's
 * configuration node: shop items, two bathyscaphe ids, detail level and duration. The offer wraps
 * a Base, and GenerateReward later fills Bathyscaphe from the BathyscapheModule's catalogue, so
 * Bathyscaphe stays null until that call succeeds.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;
using System.Collections.Generic;

namespace DrasaRa.Bathyscapher.Model.Gaming.BathyscapheOffer
{
    public class BathyscapheOffer
    {
        public BathyscapheOffer(Base baseData)
        {
            BaseData = baseData;
        }

        public Base BaseData { get; private set; }

        public Bathyscaphe Bathyscaphe { get; private set; }

        public class Base : BaseEntity
        {
            public readonly int shopItemId;
            public readonly int unprofitableShopItemId;
            public readonly int bathyscapheId;
            public readonly int detailLevel;
            public readonly int bathyscapheInstallId;
            public readonly float duration;

            public Base(JSONNode node) : base(node)
            {
                shopItemId = node["shop_item"].AsInt;
                unprofitableShopItemId = node["shop_item_unprofitable"].AsInt;
                bathyscapheId = node["bathyscaphe"].AsInt;
                bathyscapheInstallId = node["bathyscaphe_install"].AsInt;
                duration = node["duration"].AsFloat;
                detailLevel = node["detail_level"].AsInt;
            }
        }

        /// <summary>
        /// Once a reward exists, later calls return at once. The reward is looked up by
        /// bathyscapheInstallId, not bathyscapheId. If no bathyscaphe matches, Bathyscaphe stays
        /// null and the next call tries again.
        /// </summary>
        internal void GenerateReward(BathyscapheModule module)
        {
            if (Bathyscaphe != null)
            {
                return;
            }

            var bathyscaphes = module.AllBathyscaphes;
            Bathyscaphe bathyscaphe = null;
            foreach (var item in bathyscaphes)
            {
                if (item.Id != BaseData.bathyscapheInstallId)
                {
                    continue;
                }
                bathyscaphe = item;
                break;
            }

            if (bathyscaphe == null)
            {
                Bathyscaphe = null;
                return;
            }

            List<Details.Detail> details = new List<Details.Detail>();
            int detailsTypeValuesCount = Details.DetailsUtils.DetailsTypeValuesCount;
            // The loop starts at 1, so DetailType value 0 is skipped. Every other type contributes
            // its level-1 detail when the bathyscaphe has one, and types without such a detail are
            // left out of the copy.
            for (int t = 1; t < detailsTypeValuesCount; ++t)
            {
                var detail = bathyscaphe.GetDetailWithTypeAndLevel((Details.DetailType)t, 1);
                if (detail != null)
                {
                    details.Add(detail);
                }
            }
            Bathyscaphe = module.CopyBathyscapheWithDeatils(bathyscaphe, details);
        }
    }
}
