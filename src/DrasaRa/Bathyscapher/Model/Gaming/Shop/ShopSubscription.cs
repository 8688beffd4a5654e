/*
 * Builds a shop subscription from JSON: its id, a feature bitmask, the linked shop item id, a hard
 * currency bonus, and the duration and trial keys. Icon and localisation keys are derived from Id.
 * SubscriptionUtils maps a bit index to its SubscriptionFeature flag value and name.
 */
using System;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;
using static DrasaRa.Bathyscapher.Model.Gaming.Shop.ShopSubscription;

namespace DrasaRa.Bathyscapher.Model.Gaming.Shop
{
    /// <summary>
    /// Модель данных для подписки в магазине.
    /// </summary>
    public class ShopSubscription : IBaseEntity
    {
        public static class SubscriptionUtils
        {
            /// <summary>
            /// Lazily filled cache; computed on first access and then reused while positive.
            /// </summary>
            private static int featuresCount = 0;

            public static int SubscriptionFeatureValuesCount
            {
                get
                {
                    if (featuresCount <= 0)
                    {
                        // One fewer than the number of names declared in SubscriptionFeature.
                        featuresCount = Enum.GetNames(typeof(SubscriptionFeature)).Length - 1;
                    }

                    return featuresCount;
                }
            }

            public static SubscriptionFeature GetValue(int id)
            {
                // The id is a bit index: 0 gives 1 and 3 gives 8. C# masks the shift count of an
                // int to its low five bits, so 32 gives 1 again.
                return (SubscriptionFeature)(1 << id);
            }

            public static string GetName(int id)
            {
                // Enum.GetName returns null when no member has that value.
                return Enum.GetName(typeof(SubscriptionFeature), GetValue(id));
            }
        }

        /// <summary>
        /// Конструктор модели данных для подписки в магазине.
        /// </summary>
        /// <param name="node">Данные с JSON.</param>
        public ShopSubscription(JSONNode node)
        {
            Id = node["id"].AsInt;
            // Stored as a raw bitmask; bits without a named member are kept.
            Features = (SubscriptionFeature)node["features"].AsInt;
            Name = node["name"];
            ShopItem = node["shop_item"].AsInt;
            HardCurrencyBonus = new CurrencyAmount((PDouble)node["bonus_hard_cur"].AsDouble);
            DurationKey = node["duration"];
            TrialPeriodKey = node["trial_period_key"];
        }

        /// <summary>
        /// Уникальный идентификатор.
        /// </summary>
        /// <value>Уникальный идентификатор.</value>
        public int Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Ссылка на товар в магазине.
        /// </summary>
        /// <value>Ссылка на товар в магазине.</value>
        public int ShopItem { get; private set; }

        public SubscriptionFeature Features { get; private set; }

        /// <summary>
        /// Бонус жёсткой валюты, после активации подписки.
        /// </summary>
        public CurrencyAmount HardCurrencyBonus { get; private set; }

        public string DurationKey { get; private set; }

        public string TrialPeriodKey { get; private set; }

        public string BigIconName
        {
            // Example: Id 2 gives "subscriptions-sub_2_big", and SmallIconName and NameKey follow
            // the same pattern.
            get { return $"subscriptions-sub_{Id}_big"; }
        }

        public string SmallIconName
        {
            get { return $"subscriptions-sub_{Id}_small"; }
        }

        public string NameKey
        {
            get { return $"SUBSCRIPTION_{Id}"; }
        }

        public bool IsHaveThisFeature(SubscriptionFeature feature)
        {
            // True if any bit of the argument is set in Features, so a combined argument needs
            // only one shared bit, and zero always gives false.
            return (feature & Features) != 0;
        }
    }
}
