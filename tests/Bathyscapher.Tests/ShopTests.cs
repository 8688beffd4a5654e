/*
 * Exercises the shop and its currencies against the one running game held by `GameFixture`. Tests
 * in the same xUnit collection run one at a time, so balances, purchases and vessel upgrades left
 * by one test carry into the next. Each test therefore reads the current balances first and
 * asserts on the change, not on absolute amounts. A shortfall in soft or hard currency reaches the
 * alerting manager, so the tests that need a player's answer set a `ShopScreen` listener and clear
 * it in `finally`. `Upgrade` pushes the first vessel to a detail level, which makes the lucky
 * bonus or the vessel offer appear.
 */
using System.Collections.Generic;
using System.Linq;
using Bathyscapher.Host;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Alerting;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using DrasaRa.Bathyscapher.Model.Shoping;
using TorroLor;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Ads;
using UniRx;
using UnityEngine;
using Xunit;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class ShopTests
    {
        /// <summary>
        /// The game is shared across tests, so only references are kept here, never copies of
        /// balances.
        /// </summary>
        private readonly GameFixture game;
        /// <summary>
        /// The concrete manager is needed for `BuyShopItem`, `CalculateActualReward` and
        /// `SubscriptionId`.
        /// </summary>
        private readonly ShopingManager shop;
        /// <summary>
        /// This is the same object as `shop`, seen through its provider interface for direct adds
        /// and spends.
        /// </summary>
        private readonly IShopingProvider provider;
        private readonly Journey journey;

        public ShopTests(GameFixture game)
        {
            this.game = game;
            shop = (ShopingManager)game.Game.ShopingManager;
            provider = shop;
            journey = game.Game.GamingManager.State.Journey;
        }

        /// <summary>
        /// Reads the live soft balance each time it is used, so a value taken before a step can be
        /// compared with one taken after it.
        /// </summary>
        private double Soft => shop.State.SoftCurrency.value.Value;

        private double Hard => shop.State.HardCurrency.value.Value;

        [Fact]
        public void ASoftPackIsBoughtForHardCurrency()
        {
            // The pack is paid for in hard currency, and exactly its price is added so the buy
            // cannot fail for lack of funds.
            var pack = shop.FindShopItemById(3);
            provider.AddHardCurrency(pack.priceHardCurrency);
            var soft = Soft;
            var hard = Hard;
            // The reward is computed before the buy, because the purchase is expected to add
            // exactly this amount.
            var reward = shop.CalculateActualReward(pack).value.Value;
            var bought = false;

            shop.BuyShopItem(pack, () => bought = true, null, null);

            Assert.True(bought);
            Assert.True(reward > 0);
            // The last argument compares the doubles rounded to 6 decimal places.
            Assert.Equal(soft + reward, Soft, 6);
            Assert.Equal(hard - pack.priceHardCurrency.value.Value, Hard, 6);
        }

        [Fact]
        public void AnIapPackGivesNothingWhenUnpaidAndAPaidOneIsRefusedWithoutTheLicenceKeyEveryTime()
        {
            var hard = Hard;
            var results = new List<string>();
            Block paid = () => results.Add("paid");
            Block cancelled = () => results.Add("cancelled");
            FailBlock failed = (code, message) => results.Add("failed");

            // 5 is the non-consumable starter pack: a refused validation must not be stored as passed.
            shop.BuyShopItem(5, paid, cancelled, failed);
            // With this switch set, the store stub reports purchases as paid. The two calls inside
            // `try` then reach the licence check and are expected to fail, each time.
            AndroidJavaObject.Device.PurchasePaid = true;
            try
            {
                shop.BuyShopItem(5, paid, cancelled, failed);
                shop.BuyShopItem(5, paid, cancelled, failed);
                // The paid results come asynchronously, so this waits up to 5 until all three
                // callbacks have reported.
                Boot.RunUntil(() => results.Count == 3, 5f);
            }
            finally
            {
                // The switch is reset in `finally` so later purchases in other tests stay unpaid,
                // even if the wait above throws.
                AndroidJavaObject.Device.PurchasePaid = false;
            }

            Assert.Equal(new[] { "cancelled", "failed", "failed" }, results);
            // Neither outcome may touch hard currency.
            Assert.Equal(hard, Hard, 6);
        }

        [Fact]
        public void WithoutEnoughCurrencyNothingIsBoughtOrSpent()
        {
            var pack = shop.FindShopItemById(3);
            var owned = shop.State.HardCurrency;
            // Drains every unit of hard currency held, then adds the price minus one, so the buy
            // is short by exactly one unit.
            provider.SpendHardCurrency(owned, null, null);
            provider.AddHardCurrency(pack.priceHardCurrency - 1);
            var soft = Soft;
            var hard = Hard;
            var fails = 0;

            // A listener with `pay` false refuses every shortfall alert. Both attempts below
            // therefore end in their fail callbacks, which makes `fails` reach 2.
            game.Game.AlertingManager.SetListener(new ShopScreen(shop, false));
            try
            {
                shop.BuyShopItem(pack, null, null, (code, message) => fails++);
                // Asks for one more soft unit than is held, with a hard cost of 1 for the rest,
                // which the refusing listener turns down.
                provider.SpendSoftCurrency(shop.State.SoftCurrency + 1, 1, null, (code, message) => fails++);
            }
            finally
            {
                game.Game.AlertingManager.SetListener(null);
            }

            Assert.Equal(2, fails);
            Assert.Equal(soft, Soft, 6);
            Assert.Equal(hard, Hard, 6);
            // Adds back the amount drained at the start.
            provider.AddHardCurrency(owned);
        }

        [Fact]
        public void ShortOfSoftCurrencyThePlayerPaysTheMissingPartInHardCurrency()
        {
            // Drains soft currency to zero first, so the 300 added is the whole balance.
            provider.SpendSoftCurrency(shop.State.SoftCurrency);
            provider.AddSoftCurrency(300);
            provider.AddHardCurrency(20);
            var hard = Hard;
            var paid = false;

            // With `pay` true, the listener covers the soft shortfall through `SpendSoftPlusHard`,
            // and that path calls this spend's success block.
            game.Game.AlertingManager.SetListener(new ShopScreen(shop, true));
            try
            {
                provider.SpendSoftCurrency(500, 20, () => paid = true, null);
            }
            finally
            {
                game.Game.AlertingManager.SetListener(null);
            }

            // 200 of 500 missing: 20 * 0.4 * 1.2 (disadvantage_soft_plus_hard) = 9.6, rounded up.
            Assert.True(paid);
            // All 300 soft units are used before any hard currency is charged.
            Assert.Equal(0, Soft);
            Assert.Equal(hard - 10, Hard, 6);
        }

        [Fact]
        public void AnUnpaidSubscriptionGivesNoVipFeatures()
        {
            var subscriptions = shop.State.SubscriptionModule;
            var changes = 0;
            string result = null;

            using (subscriptions.OnChangeSubscription.Subscribe(_ => changes++))
            {
                // The last listed subscription is bought. The `using` drops the change counter
                // once the call returns, and an unpaid store result is expected to end as
                // cancelled.
                subscriptions.BuySubscription(subscriptions.Subscriptions.Last(), () => result = "paid", () => result = "cancelled", (code, message) => result = "failed");
            }

            Assert.Equal("cancelled", result);
            Assert.Equal(0, changes);
            Assert.False(subscriptions.IsThisFeatureAvailable(SubscriptionFeature.WITHOUT_ADS));
            Assert.Null(shop.SubscriptionId);
        }

        [Fact]
        public void TheLuckyBonusComesWithTheFirstLevelTwoDetailAndEndsUnpaidWithNothingGiven()
        {
            var bonus = journey.LuckyBonusProcessor;
            // Upgrading may or may not install a new level-2 detail, depending on where earlier
            // tests left the vessel. The assertions below therefore hold for both states, keyed on
            // `active`.
            var offered = Upgrade(2);
            var active = bonus.IsLuckyBonusActive;
            var hard = Hard;
            string result = null;

            bonus.BuyLuckyBonus(() => result = "paid", () => result = "cancelled", (code, message) => result = "failed");

            // A bonus that was offered must be active. With no active bonus, the buy fails; with
            // one, the unpaid store cancels it and it stays active.
            Assert.True(active || !offered);
            Assert.Equal(active ? "cancelled" : "failed", result);
            Assert.Equal(active, bonus.IsLuckyBonusActive);
            // The value the processor saves under this key must stay 0 after the unpaid attempt.
            Assert.Equal(0, bonus.ToJSON()["lst_unprcsd"].AsInt);
            Assert.Equal(hard, Hard, 6);
        }

        [Fact]
        public void TheBathyscapheOfferComesWithTheFirstLevelThreeDetailAndEndsUnpaidWithNothingGiven()
        {
            var offer = journey.BathyscapheOfferProcessor;
            var module = game.Game.GamingManager.State.BathyscapheModule;
            // Level 3 is the detail level that brings the vessel offer, as level 2 brings the
            // lucky bonus above.
            var offered = Upgrade(3);
            var active = offer.HasActiveOffer;
            var vessel = module.Bathyscaphe;
            string result = null;

            offer.BuyOffer(() => result = "paid", () => result = "cancelled", (code, message) => result = "failed");

            Assert.True(active || !offered);
            Assert.Equal(active ? "cancelled" : "failed", result);
            Assert.Equal(active, offer.HasActiveOffer);
            Assert.Equal(0, offer.ToJSON()["lst_unprcsd"].AsInt);
            // The unpaid offer must leave the same vessel object in place.
            Assert.Same(vessel, module.Bathyscaphe);
        }

        [Fact]
        public void AWatchedRewardedAdGivesTheKeysPack()
        {
            var chests = journey.ChestsProcessor;
            var keys = shop.State.ChestKeys;
            var watched = false;

            // A rewarded ad for the chests' keys pack. The wait below ends as soon as `watched` is
            // set, or after 2.
            chests.TakeAdsPack(() => watched = true, null);
            Boot.RunUntil(() => watched, 2f, false);

            Assert.True(watched);
            // The keys grow by exactly the pack's key count.
            Assert.Equal(keys + chests.AdsPackKeysCount, shop.State.ChestKeys);

            // An AppLovin ad closed before its reward was approved is skipped (the networks take turns at random).
            var outcomes = new List<string>();
            // This switch makes that network's ad close before its reward is approved; it is
            // cleared in `finally`.
            AppLovin.ClosedEarly = true;
            try
            {
                // The network is picked at random on each show, so up to 40 shows are tried until
                // that network has been hit once.
                for (var tries = 0; tries < 40 && !outcomes.Contains("applovin skipped"); tries++)
                {
                    // The first callback names the network that showed the ad; it is captured here
                    // so the skip message can include it.
                    string platform = null;
                    // The outcome count is taken before each show, so each wait ends on exactly
                    // one new outcome.
                    var count = outcomes.Count;
                    BBGC.Features.GetFeature<AdsFeature>().ShowRewarded(p => platform = p, p => outcomes.Add(p + " watched"),
                        () => outcomes.Add(platform + " skipped"), (code, message) => outcomes.Add("failed"));
                    Boot.RunUntil(() => outcomes.Count > count, 2f, false);
                }
            }
            finally
            {
                AppLovin.ClosedEarly = false;
            }
            Assert.Contains("applovin skipped", outcomes);
            // A skipped ad on that network must never also be reported as watched.
            Assert.DoesNotContain("applovin watched", outcomes);
        }

        // Licenses, crafts (for hard currency) and installs details of the first vessel as the Store's buttons do, up to
        // the level; true if this installed its first detail of that level. The offers are the first vessel's only: once
        // another test installed the next vessel they are gone for good.
        private bool Upgrade(int level)
        {
            var vessel = game.Game.GamingManager.State.BathyscapheModule.Bathyscaphe;
            // Nothing is done on any vessel but id 1, or when a detail at this level or higher is
            // already installed. For example, with level 2 and a level-2 detail installed, this
            // returns false.
            if (vessel.Id != 1 || vessel.InstalledDetails.Any(d => d.Level >= level))
            {
                return false;
            }
            // Currency is added up front to cover the licence and each craft below.
            provider.AddSoftCurrency(2000);
            provider.AddHardCurrency(50);
            game.Game.GamingManager.State.BathyscapheModule.ResourceStorage.Licensor.BuyLicenseBySoftCurrency(3, null, null);
            // Upgrades continue the type whose installed detail has the highest level.
            var type = vessel.InstalledDetails.OrderByDescending(d => d.Level).First().Type;
            // Each level from one above the installed level up to `level` is licensed, crafted and
            // installed in turn. Going from 1 to 3, for example, handles levels 2 and then 3.
            for (var next = vessel.GetInstalledDetail(type).Level + 1; next <= level; next++)
            {
                var id = vessel.GetDetailWithTypeAndLevel(type, next).Id;
                vessel.UnlockDetailBySoftCurrency(id);
                vessel.CraftDetailByHardCurrency(id);
                vessel.InstallDetail(id, null, null);
            }
            Assert.Equal(level, vessel.GetInstalledDetail(type).Level);
            return true;
        }

        // The Shop screen's part in a shortfall alert: with pay, its "soft + hard" button for missing soft currency;
        // otherwise the player closes it. Missing hard currency is bought by IAP, which ends unpaid here.
        private sealed class ShopScreen : IAlertingListener
        {
            private readonly IShopingManager shop;
            private readonly bool pay;

            public ShopScreen(IShopingManager shop, bool pay)
            {
                this.shop = shop;
                this.pay = pay;
            }

            /// <summary>
            /// Missing hard currency is always refused.
            /// </summary>
            public void NotEnoughHardCurrency(CurrencyAmount needed, Block onSuccess, FailBlock onFail) => onFail.SafeInvoke();

            public void NotEnoughSoftCurrency(CurrencyAmount needed, CurrencyAmount hardCost, Block onSuccess, Block onSoftPlusHard, FailBlock onFail)
            {
                if (pay)
                {
                    // `onSoftPlusHard` is passed on as the success block, so the caller's success
                    // runs only after the combined spend.
                    shop.SpendSoftPlusHard(needed, hardCost, onSoftPlusHard, onFail);
                }
                else
                {
                    onFail.SafeInvoke();
                }
            }

            /// <summary>
            /// Any chest offer is accepted at once.
            /// </summary>
            public void TakeChest(IChest chest, Block onSuccess) => onSuccess.SafeInvoke();
        }
    }
}
