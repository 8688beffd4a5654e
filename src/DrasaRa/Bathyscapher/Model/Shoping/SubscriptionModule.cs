/*
 * Tracks which subscription tier the player holds and a time-limited bonus offered at certain
 * distances, and stores both through the shared save provider. Tiers come from config and are
 * sorted by Id; when purchases or store receipts are reconciled, the tier with the higher Id wins.
 * The constructor subscribes to the journey's kilometre changes, which can start a bonus while no
 * subscription is visible. SetSubscription is reached from ProcessPurchase,
 * SelectActiveSubscription and ResetSubscription. When it sets a tier, it pays out that tier's
 * hard currency bonus if the distance bonus is still running and then clears the bonus. In every
 * case it saves and notifies listeners. CurrentSubscription hides the held tier until the basic
 * tutorial is complete.
 */
namespace DrasaRa.Bathyscapher.Model.Shoping
{
    using System;
    using System.Collections.Generic;
    using TorroLor;
    using TorroLor.Chronometer;
    using TorroLor.RENRIREN.Modules.Purchasing;
    using DrasaRa.Bathyscapher.Model.Core.Providing;
    using DrasaRa.Bathyscapher.Model.Gaming.Shop;
    using DrasaRa.Bathyscapher.Model.Saving;
    using SimpleJSON;
    using UniRx;

    public class SubscriptionModule : ISubscriptionModule, IEncodable
    {
        private const string currentSubKey = "cur_sub";
        private const string bonusTimeKey = "bns_tm";
        private const string isUserNotifiedKey = "is_usr_ntfd";

        /// <summary>
        /// The tier actually held. CurrentSubscription can report null during the tutorial even
        /// when this is set.
        /// </summary>
        private ShopSubscription currentSub; 
        private Base data;
        /// <summary>
        /// The time at which the distance bonus ends; 0, or any time already past, means no bonus.
        /// </summary>
        private PLong bonusEnd = 0;
        private ISaveProvider saveProvider;
        private IProvidersRepository repository;

        /// <summary>
        /// Fires with null whenever bonusEnd is started or cleared, so listeners re-read BonusEnd.
        /// </summary>
        private Subject<Null> onChangeBonus = new Subject<Null>();
        private Subject<ShopSubscription> onChangeSubscription = new Subject<ShopSubscription>(); 

        private List<ShopSubscription> subscriptionData = new List<ShopSubscription>();

        public SubscriptionModule(Base data, ShopSubscriptionDataContainer subscriptionData, IProvidersRepository repository, SimpleJSON.JSONNode saveData)
        {
            this.data = data;
            this.subscriptionData.AddRange(subscriptionData);
            this.repository = repository;
            this.saveProvider = repository.SaveProvider;

            // From construction on, kilometre changes drive the bonus offer through
            // OnKilometersChanged.
            repository.GamingManagerProvider.Journey.OnKilometersChanged.Subscribe(OnKilometersChanged);

            // Sorting by Id makes the last element the top tier, which IsLastSubscriptionActive
            // relies on, and makes FindNeededSubscription return the lowest tier that has a
            // feature.
            this.subscriptionData.Sort((x, y) => x.Id - y.Id);

            // A null node means a new player: no subscription, bonusEnd 0 and IsUserNotified
            // false. A saved current id of -1 becomes null through FindSubscriptionById.
            if (saveData != null)
            {
                currentSub = FindSubscriptionById(PInt.Parse(saveData[currentSubKey].Value));
                bonusEnd = PLong.Parse(saveData[bonusTimeKey].Value);
                IsUserNotified = saveData[isUserNotifiedKey];
            }
        }

        /// <summary>
        /// Type of data
        /// </summary>
        public Base Data => data;

        /// <summary>
        /// Is any subscription active 
        /// </summary>
        public bool IsAnySubscriptionActive => CurrentSubscription != null;

        /// <summary>
        /// Time of bonus END
        /// </summary>
        public PLong BonusEnd => bonusEnd;

        /// <summary>
        /// True only while the end time is still ahead of TimeModule.ActualTime.
        /// </summary>
        public bool BonusIsActive => bonusEnd > (PLong)TimeModule.ActualTime;

        public bool IsUserNotified { get; set; }

        /// <summary>
        /// Compares against the tier with the highest Id; the list must be non-empty when this is
        /// read.
        /// </summary>
        public bool IsLastSubscriptionActive => subscriptionData[subscriptionData.Count - 1] == CurrentSubscription;

        public IObservable<Null> OnChangeBonus => onChangeBonus;

        public IObservable<ShopSubscription> OnChangeSubscription => onChangeSubscription;

        public IList<ShopSubscription> Subscriptions => subscriptionData;

        /// <summary>
        /// With no tutorial manager the held tier is reported as is; otherwise it shows only once
        /// the basic tutorial is completed.
        /// </summary>
        public ShopSubscription CurrentSubscription => repository.TutorialManager == null || repository.TutorialManager.State.BasicTutorialCompleted ? currentSub : null;

        public void BuySubscription(ShopSubscription subscription, Block onSuccess, Block onCancel, FailBlock onFail)
        {
            repository.ShopingProvider.BuySubscription(subscription, onSuccess, onCancel, onFail);
        }

        public void ProcessPurchase(ShopItem shopItem)
        {
            // Non-subscription products and null items are ignored, so any completed purchase can
            // be passed in.
            if (shopItem == null || shopItem.Type != ProductType.Subscription)
            {
                return;
            }

            ShopSubscription processedSub = null;

            // Takes the first tier linked to the bought shop item. If no tier is linked, nothing
            // changes.
            foreach (var subscription in subscriptionData)
            {
                if (subscription.ShopItem != shopItem.id)
                {
                    continue;
                }

                processedSub = subscription;
                break;
            }

            if (processedSub == null)
            {
                return;
            }

            // A lower tier never replaces a higher one; holding Id 3 and buying Id 2 keeps Id 3.
            // An equal Id passes the check and applies the tier again.
            if (currentSub != null && processedSub.Id < currentSub.Id)
            {
                return;
            }

            SetSubscription(processedSub);
        }

        private void SetSubscription(ShopSubscription subscription)
        {
            if (subscription != null)
            {
                // A bonus still running when a tier is set is turned into that tier's
                // HardCurrencyBonus, and the bonus is then ended either way.
                if (BonusIsActive)
                {
                    repository.ShopingProvider.AddHardCurrency(subscription.HardCurrencyBonus);
                }

                bonusEnd = 0;
                onChangeBonus.OnNext(null);
            }

            // The save is requested before listeners hear about the new tier.
            currentSub = subscription;
            saveProvider.Save();
            onChangeSubscription.OnNext(currentSub);
        }

        public bool IsThisFeatureAvailable(SubscriptionFeature feature)
        {
            // Goes through CurrentSubscription, so every feature stays unavailable until the
            // tutorial gate opens.
            return CurrentSubscription != null ? CurrentSubscription.IsHaveThisFeature(feature) : false;
        }

        public ShopSubscription FindNeededSubscription(SubscriptionFeature feature)
        {
            // Because the list is sorted by Id, this returns the lowest tier that offers the
            // feature, or null.
            foreach (var sub in subscriptionData)
            {
                if (sub.IsHaveThisFeature(feature))
                {
                    return sub;
                }
            }

            return null;
        }

        private ShopSubscription FindSubscriptionById(int id)
        {
            // Negative ids, such as the -1 saved for no subscription, resolve to null.
            if (id < 0)
            {
                return null;
            }

            foreach (var sub in subscriptionData)
            {
                if (sub.Id == id)
                {
                    return sub;
                }
            }

            return null;
        }

        private ShopSubscription FindSubscriptionByShopItemId(int id)
        {
            if (id < 0)
            {
                return null;
            }

            foreach (var sub in subscriptionData)
            {
                if (sub.ShopItem == id)
                {
                    return sub;
                }
            }

            return null;
        }

        private void OnKilometersChanged(PLong km)
        {
            // A player with a visible subscription never gets the distance bonus.
            if (IsAnySubscriptionActive) return;

            foreach (var item in data.alertBonusKm)
            {
                // Only an exact match counts. With alert distances 10 and 50 and alertBonusTime
                // 3600, reaching 50 sets bonusEnd to now + 3600 and clears the notified flag.
                if ((PLong)item == km)
                {
                    bonusEnd = TimeModule.ActualTime + data.alertBonusTime;
                    IsUserNotified = false;
                    onChangeBonus.OnNext(null);
                    break;
                }
            }
        }

        JSONNode IEncodable.ToJSON()
        {
            return new JSONObject()
            {
                [currentSubKey] = new PInt(currentSub != null ? currentSub.Id : -1).ToString(),
                [bonusTimeKey] = bonusEnd.ToString(),
                [isUserNotifiedKey] = IsUserNotified
            };
        }

        public void ResetSubscription()
        {
            // Passing null skips the payout branch, so a running bonus stays in place.
            SetSubscription(null);
        }

        internal void SelectActiveSubscription(List<string> subscriptions)
        {
            // When the store reports no active subscriptions, the tier is cleared.
            if (subscriptions == null || subscriptions.Count == 0)
            {
                SetSubscription(null);
                return;
            }

            ShopSubscription subscription = null;

            // Names with no shop item or no linked tier are skipped, and among the rest the
            // highest Id wins; names for tiers 1 and 3 select tier 3.
            foreach (var subscriptionName in subscriptions)
            {
                var shopItem = repository.ShopingProvider.FindShopItemByIapName(subscriptionName);

                if (shopItem == null)
                {
                    continue;
                }

                var subscrption = FindSubscriptionByShopItemId(shopItem.id);

                if (subscrption == null)
                {
                    continue;
                }

                if (subscription == null)
                {
                    subscription = subscrption;
                }
                else
                {
                    subscription = subscription.Id > subscrption.Id ? subscription : subscrption;
                }
            }

            // If no name matched, subscription is still null here, so the tier is cleared just as
            // for an empty list.
            SetSubscription(subscription);
        }

        /// <summary>
        /// Config values parsed from JSON. Only the alert fields are used in this file.
        /// </summary>
        public class Base
        {
            public readonly long alertBonusTime;
            public readonly int[] alertBonusKm;
            public readonly float sellResourcesPart;
            public readonly int showSellResourcesPartBathyscaphe;
            public readonly int showSellResourcesPartDetailLevel;

            public Base(JSONNode node)
            {
                alertBonusTime = node["alert_bonus_time"].AsLong;
                JSONArray bonusKm = node["alert_bonus_km"].AsArray;
                // The array is sized from the JSON array, so each configured distance maps to one
                // entry.
                alertBonusKm = new int[bonusKm.Count];
                for (int i = 0; i < alertBonusKm.Length; i++)
                {
                    alertBonusKm[i] = bonusKm[i].AsInt;
                }

                sellResourcesPart = node["sell_resources_part"].AsFloat;
                showSellResourcesPartBathyscaphe = node["show_sell_resources_part_bathyscaphe"].AsInt;
                showSellResourcesPartDetailLevel = node["show_sell_resources_part_detail_level"].AsInt;
            }
        }
    }
}
