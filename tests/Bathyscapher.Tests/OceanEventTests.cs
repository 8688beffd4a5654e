/*
 * Ocean event tests run during a dive in the shared game: rockets shot down for an ad that grant
 * an effect, storms at their configured kilometres that are steered through, ridden out or paid to
 * stop, rocks and the repair paywall, and the repeller paywall. Sail moves game time forward in
 * steps of at most 10 s, keeps the oxygen tank full and either dodges or takes falling rocks.
 * Broke checks that an action spends nothing when no crystals are on hand. Before each purchase,
 * the tests add the exact price in crystals, so the balance after it must drop by exactly that
 * price.
 */
using System;
using System.Linq;
using Bathyscapher.Host;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using SimpleJSON;
using UniRx;
using Xunit;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class OceanEventTests
    {
        private readonly GameFixture game;

        public OceanEventTests(GameFixture game)
        {
            this.game = game;
        }

        private IGamingState State => game.Game.GamingManager.State;

        private IShopingProvider Provider => (IShopingProvider)game.Game.ShopingManager;

        /// <summary>
        /// The current hard currency (crystals) balance as a number.
        /// </summary>
        private double Hard => game.Game.ShopingManager.State.HardCurrency.value.Value;

        [Fact]
        public void ARocketShotDownForAnAdGivesItsEffect()
        {
            var rockets = State.RocketsProcessor;
            var effects = State.EffectProcessor;
            var appeared = 0;
            using (rockets.OnRocketAppear.Subscribe(_ => appeared++))
            {
                // The dive runs with rocks hitting for up to 3000 s until a rocket has appeared.
                Assert.True(Sail(3000, () => appeared > 0, false));
            }

            var watched = false;
            // The callback marks the ad as watched; one second of game time lets it run.
            rockets.Spin(() => watched = true, null);
            game.Run(1);
            Assert.True(watched);
            var reward = rockets.GetReward();
            // Counts the active temporary effects in all modules that carry the reward's effect ID
            // and no artifact; applying the reward must add exactly one.
            Func<int> count = () => Enumerable.Range(0, effects.ModulesCount).SelectMany(i => effects[i].TempEffects)
                .Count(e => e.id == reward.effectId && e.idArtifact == 0 && e.IsActive);
            var before = count();
            rockets.ApplyEffect(reward);
            Assert.Equal(before + 1, count());
        }

        [Fact]
        public void StormsAtTheirKilometresAreSteeredRiddenOutOrTowed()
        {
            var journey = State.Journey;
            var storm = journey.StormProcessor;
            var kilometers = storm.BaseData.kilometers;
            // The dive runs until it is under way with no storm active.
            Assert.True(Sail(1000, () => !storm.StormIsActive && journey.Kilometers > 0));
            // Back before the first storm, as a bonus code that replaces the journey does.
            journey.ReplaceBasicParameters(JSON.Parse("{\"km\":" + (kilometers[0].kilometer - 1) + "}"));

            // The storm must begin exactly at the first configured kilometre.
            Assert.True(Sail(1000, () => storm.StormIsActive));
            Assert.Equal(kilometers[0].kilometer, journey.Kilometers);
            Assert.False(storm.IsUserNotified);
            storm.UserNotified();
            // Adding the negation of the deviation steers it back to 0, and the speed then returns
            // to 1 within three decimal places.
            storm.AddDeviation(-storm.BathyscapheDeviation);
            Assert.Equal(0f, storm.BathyscapheDeviation);
            Assert.Equal(1f, storm.CurrentSpeed, 3);
            // Riding the storm out until it ends clears the notified flag again.
            Assert.True(Sail(1000, () => !storm.StormIsActive));
            Assert.False(storm.IsUserNotified);
            storm.UserNotified();
            Assert.True(storm.IsUserNotified);

            Assert.True(Sail(1000, () => storm.StormIsActive));
            // The second storm begins at the second configured kilometre.
            Assert.Equal(kilometers[1].kilometer, journey.Kilometers);
            // With no crystals, buying the stop leaves the storm active.
            Broke(storm.BuyStormStop);
            Assert.True(storm.StormIsActive);
            var price = storm.CurrentHelpHardPayoff;
            Provider.AddHardCurrency(price);
            var hard = Hard;
            storm.BuyStormStop();
            Assert.False(storm.StormIsActive);
            // With the price added, buying the stop ends the storm and costs exactly that price.
            Assert.Equal(hard - price.value.Value, Hard);
        }

        [Fact]
        public void RocksAreDodgedOrBreakTheBathyscapheUntilItsRepairIsPaid()
        {
            var rockfall = State.Rockfall;
            var paywalls = State.PaywallManager;
            // The dive runs with rocks hitting until the rockfall is standard and no paywall is
            // shown.
            Assert.True(Sail(1000, () => rockfall.Type == RockfallType.Standart && !paywalls.CurrentPaywall.IsEnabled, false));
            var health = rockfall.Player.CurrentHealth;
            var dropped = 0;
            using (rockfall.OnRockDropped.Subscribe(_ => dropped++))
            {
                // With dodging, three rocks are dropped and the health does not fall below its
                // starting value.
                Assert.True(Sail(100, () => dropped >= 3));
            }
            Assert.True(rockfall.Player.CurrentHealth >= health);

            // Without dodging, the dive runs until the rocks bring on the repair paywall.
            Assert.True(Sail(1000, () => paywalls.CurrentPaywall.IsEnabled, false));
            var paywall = paywalls.CurrentPaywall;
            var meters = State.Journey.Meters;
            // Five more seconds of sailing leave the meters unchanged, so the paywall halts the
            // journey.
            Sail(5);
            Assert.Equal(meters, State.Journey.Meters);
            var penalty = paywall.PenaltyTimer;
            // A purchase with no crystals leaves the penalty timer where it was.
            Broke(() => paywall.PurchasePaywall(null, null));
            Assert.Equal(penalty, paywall.PenaltyTimer);

            // Purchases needed to clear the penalty, rounded up: e.g. a penalty of 250 with a
            // period of 100 needs 3.
            var purchases = (int)Math.Ceiling(penalty / paywall.BaseData.penaltyPeriodTime);
            Provider.AddHardCurrency(paywall.BaseData.penaltyPeriodHardCost * purchases);
            var hard = Hard;
            for (int i = 0; i < purchases; i++)
            {
                paywall.PurchasePaywall(null, null);
            }
            Assert.Equal(hard - purchases * paywall.BaseData.penaltyPeriodHardCost.value.Value, Hard);
            Assert.False(paywalls.CurrentPaywall.IsEnabled);
            // Paying off every period removes the paywall and leaves the player alive.
            Assert.True(rockfall.Player.IsAlive);
        }

        [Fact]
        public void TheRepellerIsStoppedForCrystalsAfterItsFreeSession()
        {
            var repeller = State.RepellerProcessor;
            // The dive runs until the repeller is enabled after its free session.
            Assert.True(Sail(3000, () => repeller.IsEnabled && !repeller.IsFree));
            Broke(() => repeller.PurchasePaywall(null, null));
            Assert.True(repeller.IsEnabled);

            var price = repeller.CurrentHelpHardPayoff;
            Provider.AddHardCurrency(price);
            var hard = Hard;
            repeller.PurchasePaywall(null, null);
            Assert.False(repeller.IsEnabled);
            Assert.Equal(hard - price.value.Value, Hard);
        }

        // Runs the action with no crystals on hand (nothing may be spent), then gives them back.
        private void Broke(Action action)
        {
            var hard = game.Game.ShopingManager.State.HardCurrency;
            // Spends the whole balance, so the action has nothing to pay with and the balance must
            // still be 0 afterwards.
            Provider.SpendHardCurrency(hard);
            action();
            Assert.Equal(0, Hard);
            // The same amount is given back for the rest of the test.
            Provider.AddHardCurrency(hard);
        }

        // Sails for at most the given time, until done: the tutorial skipped, the tank pumped full every 10 s, the
        // rocks flying past as the ocean's RockDispencer lets them go (RockMiss), or falling on the bathyscaphe as
        // they do while no ocean takes them.
        private bool Sail(float seconds, Func<bool> until = null, bool dodge = true)
        {
            // With no condition, the dive runs for the full time.
            until = until ?? (() => false);
            var oxygen = State.BathyscapheModule.OxygenStorage;
            var rockfall = State.Rockfall;
            if (!game.Game.TutorialManager.State.BasicTutorialCompleted)
            {
                game.Game.TutorialManager.SkipBaseTutorial();
            }
            // A null resource in using is allowed; without a subscription, dropped rocks hit the
            // bathyscaphe.
            using (dodge ? rockfall.OnRockDropped.Subscribe(rockfall.RockMiss) : null)
            {
                // The condition is checked before each step, so a condition that is already met
                // returns at once; the last step is shortened, e.g. 5 seconds gives one 5 s step,
                // and the next check at 10 stops the loop.
                for (float time = 0; ; time += 10)
                {
                    oxygen.ManualPumping(oxygen.baseData.airCapacity);
                    if (until() || time >= seconds)
                    {
                        // Returns whether the condition holds, which can be false once the time is
                        // used up.
                        return until();
                    }
                    Boot.RunUntil(until, Math.Min(10, seconds - time), false);
                }
            }
        }
    }
}
