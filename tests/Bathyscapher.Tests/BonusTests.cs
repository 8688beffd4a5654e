/*
 * Exercises the bonus features of a running game that the fixture holds: the daily bonus streak,
 * the lucky wheel, artifacts bought for soft currency, hard currency or ads, teleports, and
 * purchases refused when there is no currency. The tests move time in two ways. Later moves the
 * time server's clock forward so period-based checks roll over, while Sail and game.Run advance
 * the Game scene until a condition holds. The game outlives each test, so every test first puts
 * the state it needs into a known shape, such as taking a pending bonus, adding exactly the price
 * or resetting the wheel, instead of assuming a fresh start.
 */
using System;
using System.Linq;
using Bathyscapher.Host;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Shoping;
using TorroLor.Chronometer;
using UniRx;
using Xunit;

namespace Bathyscapher.Tests
{
    /// <summary>
    /// Classes in one xUnit collection do not run in parallel, which matters because they all
    /// change the same game and clock.
    /// </summary>
    [Collection("Game")]
    public class BonusTests
    {
        private readonly GameFixture game;

        public BonusTests(GameFixture game)
        {
            this.game = game;
        }

        private IGamingManager Gaming => game.Game.GamingManager;

        private IShopingState Shop => game.Game.ShopingManager.State;

        private IShopingProvider Provider => (IShopingProvider)game.Game.ShopingManager;

        private double Hard => Shop.HardCurrency.value.Value;

        private double Soft => Shop.SoftCurrency.value.Value;

        [Fact]
        public void TheDailyBonusPaysEachDayOfTheStreak()
        {
            var bonus = Shop.DailyBonusManager;
            var data = bonus.DailyBonusData;
            // An earlier test may already have taken today's bonus, so the clock moves a full
            // period to make a new one available.
            if (bonus.BonusIsTaken())
            {
                Later(data.timeBetweenBonuses);
            }
            // The current day indexes reward[] for the amount this take should pay.
            var day = bonus.NumberOfActiveDays;
            var hard = Hard;

            // The second take in the same period must pay nothing, since the assertion expects
            // only one reward[day] added.
            bonus.TakeDailyBonus();
            bonus.TakeDailyBonus();
            Assert.Equal(hard + data.reward[day], Hard);
            Assert.True(bonus.BonusIsTaken());

            Later(data.timeBetweenBonuses);
            bonus.TakeDailyBonus();
            // The streak wraps through the reward table. For example, with 7 rewards and day 6,
            // the second take pays reward[0] and the counter becomes (6 + 2) % 7 = 1.
            Assert.Equal(hard + data.reward[day] + data.reward[(day + 1) % data.reward.Length], Hard);
            Assert.Equal((day + 2) % data.reward.Length, bonus.NumberOfActiveDays);
        }

        [Fact]
        public void TheStreakStartsOverAfterAMissedDay()
        {
            var bonus = Shop.DailyBonusManager;
            var data = bonus.DailyBonusData;
            if (bonus.BonusIsTaken())
            {
                Later(data.timeBetweenBonuses);
            }
            bonus.TakeDailyBonus();

            // Two periods plus a second leave a whole period with no take, so the streak restarts:
            // reward[0] is paid and the day count is 1.
            Later(2 * data.timeBetweenBonuses + 1);
            var hard = Hard;
            bonus.TakeDailyBonus();
            Assert.Equal(hard + data.reward[0], Hard);
            Assert.Equal(1, bonus.NumberOfActiveDays);
        }

        [Fact]
        public void TheWheelSpinsForAnAdThenForCrystalsAtARisingPrice()
        {
            var wheel = Gaming.State.LuckyWheelManager;
            // The extra second makes sure the wait for the advertised spin has run out.
            Sail(wheel.State.timeToAdvertiseSpin + 1);
            // Outcomes are reset before the rewards are created, so the wheel starts with no
            // disabled outcomes.
            wheel.ResetOutcomes();
            wheel.CreateRewards(Gaming);
            // As a save where the first set outcome was taken: the second one (keys) comes next.
            wheel.State.firstOutcomesIndex = 2;
            var keys = Shop.ChestKeys;

            // The ad spin is made with null callbacks, and the game then runs briefly so the spin
            // can settle on an outcome.
            wheel.SpinForAdvertise(null, null);
            game.Run(1);
            var outcome = wheel.State.CurrentOutcome;
            Assert.Equal(wheel.State.data.firstOutcomes[1], outcome.Id);
            Assert.False(wheel.State.IsAdvertisementSpinReady);
            Gaming.ApplyLuckyWheelReward(outcome.Reward);
            Assert.Equal(keys + outcome.Reward.Keys, Shop.ChestKeys);

            // Adding exactly the current price makes the paid spin affordable without changing the
            // balance it is measured against.
            var price = wheel.State.GetSpinPrice();
            Provider.AddHardCurrency(price);
            var hard = Hard;
            wheel.SpinForHardCurrency(null, null);
            Assert.Equal(hard - price.value.Value, Hard);
            // Two spins since the reset leave two disabled outcomes, and the next spin costs more
            // than this one.
            Assert.Equal(2, wheel.State.GetDisabledOutcomesCount());
            Assert.True(wheel.State.GetSpinPrice() > price);
            // The reset leaves a fresh wheel for later tests.
            wheel.ResetOutcomes();
        }

        [Fact]
        public void AnArtifactBoughtForSoftCurrencyRunsItsEffectUntilItsTimeIsUp()
        {
            var artifacts = Gaming.State.ArtifactProcessor;
            var effects = Gaming.State.EffectProcessor.BathyscapheEffects;
            // Sail returns false if artifact 1 is not offered within 600 s, which fails the test.
            Assert.True(Sail(600, () => artifacts.AvailableArtifacts.Any(a => a.Id == 1)));
            var artifact = artifacts.AvailableArtifacts.First(a => a.Id == 1);
            Provider.AddSoftCurrency(artifact.baseData.softCost);
            var soft = Soft;

            artifacts.ActivateArtifactBySoftCurrency(artifact);
            Assert.Equal(soft - artifact.baseData.softCost.value.Value, Soft);
            Assert.Contains(artifact, artifacts.ActiveArtifacts);
            Assert.Contains(effects.TempEffects, e => e.idArtifact == artifact.Id);

            // Once the artifact's temporary effects have run out it is inactive and offered again,
            // so it can be bought a second time with hard currency.
            Assert.True(Sail(600, () => !effects.TempEffects.Any(e => e.idArtifact == artifact.Id)));
            Assert.False(artifact.IsActive);
            Assert.True(artifacts.IsAvailableArtifact(artifact));

            Provider.AddHardCurrency(artifact.baseData.hardCost);
            var hard = Hard;
            artifacts.ActivateArtifactByHardCurrency(artifact);
            Assert.Equal(hard - artifact.baseData.hardCost.value.Value, Hard);
            Assert.True(artifact.IsActive);
        }

        [Fact]
        public void AnAdsArtifactIsExtendedUpToItsMaxTimeAndItsEffectsEndWithIt()
        {
            var artifacts = Gaming.State.ArtifactProcessor;
            var effects = Gaming.State.EffectProcessor.BathyscapheEffects;
            var ads = artifacts.AdsArtifact;
            // Waits until the ads artifact is idle and ads may be used, so the first activation
            // starts it fresh.
            Assert.True(Sail(600, () => !ads.IsActive && artifacts.CanUseAdsArtifacts));

            // Four activations, each followed by a short run, would stack past the limit. The
            // timer is capped at maxTime, so allowing for the time run in between it ends within 2
            // of maxTime.
            for (int i = 0; i < 4; i++)
            {
                artifacts.ActivateArtifactByAds(ads);
                game.Run(1);
            }
            Assert.InRange(ads.Timer, ads.baseData.maxTime - 2, ads.baseData.maxTime);
            var running = effects.TempEffects.Where(e => e.idArtifact == ads.Id).ToList();
            // Each running effect matches one effect id of the artifact, in the same order, and
            // each has about the same time left as the artifact.
            Assert.Equal(ads.baseData.effects, running.Select(e => e.id));
            Assert.All(running, e => Assert.InRange(e.condition.TimeLeft, ads.baseData.maxTime - 2, ads.baseData.maxTime));

            // 900 s is allowed because the effects last up to maxTime.
            Assert.True(Sail(900, () => !effects.TempEffects.Any(e => e.idArtifact == ads.Id)));
            Assert.False(ads.IsActive);
        }

        [Fact]
        public void ATeleportIsPaidThenSkipsTimeAlongTheJourney()
        {
            var teleport = game.Game.Configuration.collections.teleports[0];
            var opening = game.Game.Configuration.data.openingOfScreens;
            var journey = Gaming.State.Journey;
            // Teleports are offered on the Artifacts screen, which opens this far down.
            Assert.True(Sail(600, () => journey.Kilometers > opening.artifactsKm
                || journey.Kilometers == opening.artifactsKm && journey.Meters >= opening.artifactsM));
            Provider.AddHardCurrency(teleport.cost);
            var hard = Hard;
            TeleportData shown = null;

            // Disposing the subscription right after ApplyTeleport captures only the event raised
            // by this call.
            using (Gaming.OnTeleportShowStarted.Subscribe(t => shown = t))
            {
                Gaming.ApplyTeleport(teleport);
            }
            Assert.Same(teleport, shown);
            Assert.Equal(hard - teleport.cost.value.Value, Hard);

            var kilometers = journey.Kilometers;
            var done = false;
            // The tick coroutine runs on the fixture's App, and its callback sets done.
            game.App.StartCoroutine(Gaming.TeleportTick(shown, () => done = true));
            game.Run(1);
            Assert.True(done);
            Assert.True(journey.Kilometers > kilometers);
            // Ending the teleport clears the shown flag for the tests that follow.
            Gaming.SetTeleportEnded();
            Assert.False(Gaming.TeleportIsShow);
        }

        [Fact]
        public void WithoutCurrencyNoSpinArtifactOrTeleportIsBought()
        {
            var wheel = Gaming.State.LuckyWheelManager;
            var artifacts = Gaming.State.ArtifactProcessor;
            // With 0 seconds, Sail skips the tutorial and pumps once, then returns at time 0
            // without running any frames.
            Sail(0);
            wheel.ResetOutcomes();
            var artifact = artifacts.AvailableArtifacts.First(a => !a.baseData.isForAds);
            // The full balances are kept so they can be restored at the end for the other tests.
            var hard = Shop.HardCurrency;
            var soft = Shop.SoftCurrency;
            Provider.SpendHardCurrency(hard);
            Provider.SpendSoftCurrency(soft);
            TeleportData shown = null;

            using (Gaming.OnTeleportShowStarted.Subscribe(t => shown = t))
            {
                wheel.SpinForHardCurrency(null, null);
                artifacts.ActivateArtifactBySoftCurrency(artifact);
                artifacts.ActivateArtifactByHardCurrency(artifact);
                Gaming.ApplyTeleport(game.Game.Configuration.collections.teleports[0]);
            }
            // Every refused purchase left the state alone: no outcome is disabled, the artifact is
            // still offered, no teleport was shown and both balances are 0.
            Assert.Equal(0, wheel.State.GetDisabledOutcomesCount());
            Assert.True(artifacts.IsAvailableArtifact(artifact));
            Assert.Null(shown);
            Assert.Equal(0, Hard);
            Assert.Equal(0, Soft);
            Provider.AddHardCurrency(hard);
            Provider.AddSoftCurrency(soft);
        }

        // Moves the time server's clock on and lets the chronometer take it.
        // Fast frames run the game's clock ahead of the server's, so the shift makes up the difference too.
        private void Later(long seconds)
        {
            // The loop repeats because one SetClock can still leave the actual time short. Each
            // pass adds the remaining gap to the current shift: target 1000, actual 990 and shift
            // 50 give a new shift of 60.
            var target = TimeModule.ActualTime + seconds;
            while (TimeModule.ActualTime < target)
            {
                game.SetClock(game.Server.ClockShift + target - TimeModule.ActualTime);
            }
        }

        // Sails in the Game scene for at most the given time, until done: the tutorial skipped, the tank pumped
        // full every 10 s, the rocks flying past as the ocean's RockDispencer lets them go (RockMiss).
        private bool Sail(float seconds, Func<bool> until = null)
        {
            // With no condition the sail never stops early and runs for the whole time.
            until = until ?? (() => false);
            var oxygen = Gaming.State.BathyscapheModule.OxygenStorage;
            var rockfall = Gaming.State.Rockfall;
            if (!game.Game.TutorialManager.State.BasicTutorialCompleted)
            {
                game.Game.TutorialManager.SkipBaseTutorial();
            }
            // Every dropped rock is counted as missed while sailing, and disposing the
            // subscription on return stops this.
            using (rockfall.OnRockDropped.Subscribe(rockfall.RockMiss))
            {
                // The time goes in 10 s steps, and the last step is cut to what remains. For 25 s
                // the runs are 10, 10 and 5, then at 30 the method returns.
                for (float time = 0; ; time += 10)
                {
                    oxygen.ManualPumping(oxygen.baseData.airCapacity);
                    if (until() || time >= seconds)
                    {
                        // The condition is checked again here, so running out of time returns
                        // false.
                        return until();
                    }
                    Boot.RunUntil(until, Math.Min(10, seconds - time), false);
                }
            }
        }
    }
}
