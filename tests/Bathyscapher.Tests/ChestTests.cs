/*
 * Exercises chests and ocean rewards in the shared game: boxes and bubbles met while diving, ocean
 * chests opened keyhole by keyhole, a key pack bought with hard currency, and the daily chest,
 * which depends on the subscription and the clock. Each test dives until the object it needs
 * appears. It then resets the subscription or sets keys and currency to known amounts, and checks
 * a reward as the difference between readings taken before and after.
 */
using System;
using System.Linq;
using Bathyscapher.Host;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Boxes;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using DrasaRa.Bathyscapher.Model.Shoping;
using TorroLor.Chronometer;
using UniRx;
using UnityEngine;
using Xunit;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class ChestTests
    {
        private readonly GameFixture game;

        public ChestTests(GameFixture game)
        {
            this.game = game;
        }

        private IGamingState State => game.Game.GamingManager.State;

        private ChestsProcessor Chests => State.Journey.ChestsProcessor;

        private IShopingProvider Shop => (IShopingProvider)game.Game.ShopingManager;

        private SubscriptionModule Subscription => (SubscriptionModule)game.Game.ShopingManager.State.SubscriptionModule;

        [Fact]
        public void BrokenBoxesAndPoppedBubblesGiveTheirRewards()
        {
            var rewards = State.OceanRewardProcessor;
            Box box = null;
            EffectReward bubble = null;
            // A resource box can come empty (no resource of that rank here); those are left floating.
            using (rewards.BoxProcessor.OnBoxAppear.Where(b => !(b.reward is ResourceReward r) || r.resourcePack != null).Subscribe(b => box = box ?? b))
            using (rewards.BubbleProcessor.OnBubbleAppear.Subscribe(b => bubble = bubble ?? b))
            {
                // Dive returns false if the box and the bubble do not both appear within 600 s,
                // which fails the test.
                Assert.True(game.Dive(() => box != null && bubble != null, 600f));
            }
            Subscription.ResetSubscription();
            // Emptying the resource storage means Wealth is measured from a known resource total.
            foreach (var resource in State.BathyscapheModule.ResourceStorage.AppearedResources)
            {
                State.BathyscapheModule.ResourceStorage.TakeoutResource(resource.Id);
            }
            var wealth = Wealth();
            var effects = game.EffectsCount();

            // How many hits open the box depends on the box.
            while (!box.IsOpen)
            {
                box.Damage();
            }
            rewards.BoxProcessor.OpenBox(new OceanReward(box.reward, Vector2.zero, Vector2.zero, 0f));
            // A box's reward may add wealth or an effect, so either one counts.
            Assert.True(Wealth() > wealth || game.EffectsCount() > effects);
            effects = game.EffectsCount();
            rewards.BubbleProcessor.OpenBubble(new OceanReward(bubble, Vector2.zero, Vector2.zero, 0f));
            // A popped bubble adds exactly one effect.
            Assert.Equal(effects + 1, game.EffectsCount());
        }

        [Fact]
        public void AnOceanChestOpenedWithKeysGivesItsReward()
        {
            Subscription.ResetSubscription();
            var chest = NextChest();
            // Six keys match the loop's limit of six keyholes, and the key count is read only
            // after the reward is created.
            Shop.AddChestKey(6);
            Chests.CreateReward(chest);
            var keys = Shop.ChestKeyCount;
            var soft = Shop.CurrentSoftCurrency;

            var used = 0;
            for (; !chest.IsOpen && used < 6; used++)
            {
                // Each pass opens the first keyhole that is still shut.
                Chests.OpenKeyholeInChest(chest, Enumerable.Range(0, chest.KeyholesCount).First(i => !chest.IsKeyholeOpen(i)));
            }
            Assert.True(chest.IsOpen);
            Chests.TakeReward(chest);
            game.Game.GamingManager.SetTeleportEnded();

            Assert.Null(Chests.Chest);
            // The key balance loses one key for each keyhole opened and gains the chest's reward
            // keys.
            Assert.Equal(keys - used + chest.Reward.Keys, Shop.ChestKeyCount);
            Assert.Equal(soft + chest.Reward.SoftCurrency, Shop.CurrentSoftCurrency);
        }

        [Fact]
        public void AChestWithoutKeysStaysShutUntilAKeyPackIsTaken()
        {
            Subscription.ResetSubscription();
            var chest = NextChest();
            // With no keys and no hard currency, neither a keyhole nor a pack can be paid for.
            Shop.SpendChestKey(Shop.ChestKeyCount);
            Shop.SpendHardCurrency(Shop.CurrentHardCurrency);
            var level = chest.GetKeyhole(0).Level;
            var fails = 0;

            Chests.OpenKeyholeInChest(chest, 0);
            // The failure callback must run exactly once, and the keyhole level stays the same.
            Chests.TakeShopPack(null, (code, message) => fails++);
            Assert.Equal(level, chest.GetKeyhole(0).Level);
            Assert.Equal(0, Shop.ChestKeyCount);
            Assert.Equal(1, fails);

            // Adding exactly the pack price makes the second purchase succeed and gives exactly
            // PayPackKeysCount keys.
            Shop.AddHardCurrency(Chests.PayPackHardPrice);
            Chests.TakeShopPack(null, null);
            Assert.Equal(Chests.PayPackKeysCount, Shop.ChestKeyCount);
            Chests.OpenKeyholeInChest(chest, 0);
            Assert.Equal(level - 1, chest.GetKeyhole(0).Level);

            // Dropping the chest leaves no chest for later tests.
            Chests.ChestDrop(chest);
            Assert.Null(Chests.Chest);
        }

        [Fact]
        public void TheDailyChestIsTakenOncePerPeriod()
        {
            var daily = Chests.DailyChestManager;
            Assert.False(daily.ChestIsTaken);
            var hard = Shop.CurrentHardCurrency;

            var chest = daily.TakeDailyBonus();
            Chests.CreateReward(chest);
            Chests.TakeReward(chest, true);

            Assert.Equal(hard + chest.Reward.HardCurrency, Shop.CurrentHardCurrency);
            Assert.True(daily.ChestIsTaken);
            var shift = game.Server.ClockShift;
            try
            {
                // The clock is set back to the saved shift before the next shift is computed, so
                // the actual time read in that calculation is current. The second call moves the
                // time 10 s past TimeToNextChest.
                game.SetClock(shift);
                game.SetClock(shift + daily.TimeToNextChest - TimeModule.ActualTime + 10);
                Assert.False(daily.ChestIsTaken);
                Assert.NotSame(chest, daily.TakeDailyBonus());
            }
            finally
            {
                // The saved shift is restored even if an assertion fails, so later tests keep the
                // same clock.
                game.SetClock(shift);
            }
        }

        [Fact]
        public void TheDailyChestIsOnlyForSubscribers()
        {
            Subscription.ResetSubscription();
            Assert.False(Chests.DailyChestManager.ChestIsAvalible);
        }

        // Waits for the next ocean chest with keyholes; an ad chest is dropped as the player would.
        private IChest NextChest()
        {
            // Ad chests are dropped and diving goes on. If a dive times out the loop ends with no
            // chest, and the assertion below fails.
            while (game.Dive(() => Chests.Chest != null, 600f) && Chests.Chest.IsAds)
            {
                Chests.ChestDrop(Chests.Chest);
            }
            Assert.NotNull(Chests.Chest);
            return Chests.Chest;
        }

        private double Wealth()
        {
            // Soft currency, hard currency, keys and stored resources are summed into one number,
            // so a rise in any of them shows that a reward was paid.
            return Shop.CurrentSoftCurrency.value + Shop.CurrentHardCurrency.value + Shop.ChestKeyCount
                + State.BathyscapheModule.ResourceStorage.TotalAmount.value;
        }
    }
}
