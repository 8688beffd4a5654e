/*
 * Runs dives in the game held by the shared GameFixture and checks what a dive changes: the
 * distance travelled, the resources extracted into the hold, the air used and the air bought. The
 * properties below read through the game's managers on every access, so each read shows the state
 * after the frames run so far. Most tests call ReadyToDive first, so the tutorial, the tank, the
 * paywall and the hold start from known values whatever earlier tests left behind.
 */
using System.Collections.Generic;
using System.Linq;
using Bathyscapher.Host;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans;
using DrasaRa.Bathyscapher.Presentation.Game.Oceans.Decoration;
using DrasaRa.Common.CameraUtils;
using UniRx;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Bathyscapher.Tests
{
    /// <summary>
    /// Tests in the "Game" collection are not run in parallel with each other, which matters
    /// because they all work on one game's state.
    /// </summary>
    [Collection("Game")]
    public class DiveTests
    {
        private readonly GameFixture game;

        public DiveTests(GameFixture game)
        {
            this.game = game;
        }

        private IGamingState State => game.Game.GamingManager.State;
        private ResourceStorage Hold => State.BathyscapheModule.ResourceStorage;
        private OxygenStorage Oxygen => State.BathyscapheModule.OxygenStorage;
        private IShopingProvider Shop => (IShopingProvider)game.Game.ShopingManager;
        /// <summary>
        /// Journey distance in meters: 2 kilometers and 350 meters read as 2350.
        /// </summary>
        private double Distance => State.Journey.Kilometers * 1000.0 + State.Journey.Meters;
        private double Held => Hold.TotalAmount.value.Value;
        private double Hard => game.Game.ShopingManager.State.HardCurrency.value.Value;

        // Tutorial done, a full tank, a frame run (the hold gets its capacity on the first tick), no paywall
        // penalty running, an empty hold.
        private void ReadyToDive()
        {
            game.Game.TutorialManager.SkipBaseTutorial();
            Oxygen.ManualPumping(Oxygen.baseData.airCapacity);
            game.Run(0.1f);
            // Waits, with a limit of 300, until no paywall is enabled, so no paywall penalty is
            // running when the test starts.
            Boot.RunUntil(() => !State.PaywallManager.CurrentPaywall.IsEnabled, 300f, false);
            // Takes every stored resource out, so amounts added by a test can be compared with the
            // hold's total.
            foreach (var resource in Hold.AppearedResources)
            {
                Hold.TakeoutResource(resource.Id);
            }
        }

        [Fact]
        public void GameControllerBuiltFromConfigurationAndSaveLinkedLaunchedAndTickedTravelsAndExtracts()
        {
            ReadyToDive();
            double distance = Distance, held = Held;
            float air = Oxygen.Reserve;
            game.Run(5f);
            Assert.True(Distance > distance);
            Assert.True(Held > held);
            Assert.True(Oxygen.Reserve < air);
        }

        // Long steps or a fast harvester give more than a unit a step: here 1.9 of the first resource, so 100 steps give
        // about 190.
        [Fact]
        public void ExtractionAboveAUnitAStepKeepsTheFractionsOver()
        {
            var levels = State.Journey.LevelProcessor;
            var provider = levels.MetaLevel.ResourceProviders.First();
            // speed is 1.9 divided by the provider's production speed, so each one-second step
            // yields 1.9 units: a production speed of 0.5 gives a speed of 3.8. The fraction above
            // each whole unit must add up across steps rather than be dropped.
            double speed = 1.9 / provider.ProductionSpeed.value.Value, extracted = 0;
            for (int i = 0; i < 100; i++)
            {
                extracted += levels.ResourceProcessor.Process(1f, speed).GetResourceAmount(provider.ResourceId).value.Value;
            }
            // 100 steps of 1.9 give 190, and the range allows for rounding; dropping each step's
            // 0.9 would give about 100 and fail.
            Assert.InRange(extracted, 170, 210);
        }

        // The ocean's views start their loops again when shown again: the background, hidden for an empty sprite list,
        // cross-fades once it has sprites, and a bubble taken back to its pool flashes again when it is spawned.
        [Fact]
        public void TheOceanBackgroundAndABubbleAnimateAgainWhenShownAgain()
        {
            // The scaler and the presenters are made asleep, so nothing of theirs runs before the
            // test injects and shows them.
            var scaler = ProgressTests.Make<OrthographicScaler>(false);
            var background = ProgressTests.Make<BackgroundPresenter>(false);
            var render = new GameObject("render").AddComponent<SpriteRenderer>();
            // The renderer is a child of the background, so the cross-fade can be read from its
            // alpha, and it is destroyed along with the background.
            render.transform.SetParent(background.transform, false);
            var bubble = ProgressTests.Make<BubbleBehaviour>(false);
            try
            {
                Boot.Container.Inject(background);
                background.gameObject.SetActive(true);
                background.Sprites = new List<Sprite>();
                Assert.False(background.gameObject.activeSelf);
                background.Sprites = new List<Sprite> { new Sprite() };
                // Half a second with one sprite is enough for the fade to lower the renderer's
                // alpha below 1.
                game.Run(0.5f);
                Assert.True(render.color.a < 1f);

                // Shown, hidden and shown again, as a bubble goes back to its pool and comes out
                // again; the private "sequence" field must then hold an animation sequence.
                bubble.gameObject.SetActive(true);
                bubble.gameObject.SetActive(false);
                bubble.gameObject.SetActive(true);
                Assert.NotNull(ProgressTests.Field<LTSeq>(bubble, "sequence"));
            }
            finally
            {
                foreach (var component in new Component[] { scaler, background, bubble })
                {
                    Object.Destroy(component.gameObject);
                }
            }
        }

        [Fact]
        public void PickingUpAnOceanResourceStoresItsPack()
        {
            ReadyToDive();
            var pack = State.Journey.LevelProcessor.ResourceFeeder.GenerateResourcePack();
            double soft = game.Game.ShopingManager.State.SoftCurrency.value.Value;
            Hold.AddResourcePack(pack);
            // Whether a reward is given is left to the game, so the test only requires soft
            // currency to rise exactly when a reward is reported.
            bool rewarded = Hold.TryGiveSoftRewardForPack(pack);
            Assert.True(pack.TotalAmount.value.Value > 0);
            Assert.Equal(pack.TotalAmount.value.Value, Held, 3);
            Assert.Equal(rewarded, game.Game.ShopingManager.State.SoftCurrency.value.Value > soft);
        }

        [Fact]
        public void AFullHoldTakesNothingMoreFromTheDiveOrPickUps()
        {
            ReadyToDive();
            int filled = 0;
            // Disposing the subscription after the single add keeps later fills from being
            // counted.
            using (Hold.OnFillUp.Subscribe(_ => filled++))
            {
                // Ten more than the capacity: the hold fills, signals the fill once and stores
                // only up to its capacity.
                Hold.AddResourcePack(new ResourcePack(1, Hold.Capacity + 10, State.ResourceFactory));
            }
            Assert.Equal(1, filled);
            Assert.True(Hold.IsFull);
            Assert.Equal(Hold.Capacity.value.Value, Held, 6);
            var pack = State.Journey.LevelProcessor.ResourceFeeder.GenerateResourcePack();
            // A full hold gives no soft reward and takes nothing from the pack added next.
            Assert.False(Hold.TryGiveSoftRewardForPack(pack));
            Hold.AddResourcePack(pack);
            double distance = Distance;
            // The dive still travels with a full hold, but the hold's total stays at capacity.
            game.Run(2f);
            Assert.True(Distance > distance);
            Assert.Equal(Hold.Capacity.value.Value, Held, 6);
            Hold.TakeoutResource(1);
            Assert.False(Hold.IsFull);
        }

        [Fact]
        public void OutOfOxygenTheDiveStopsUntilTheAfloatPumpRefillsTheTank()
        {
            ReadyToDive();
            int emptied = 0;
            using (Oxygen.OnOxygenEmpty.Subscribe(_ => emptied++))
            {
                // Taking the whole reserve empties the tank and fires OnOxygenEmpty once; with no
                // air, the distance is exactly unchanged after two seconds.
                Oxygen.TakeAir(Oxygen.Reserve);
            }
            Assert.Equal(1, emptied);
            double distance = Distance;
            game.Run(2f);
            Assert.Equal(distance, Distance);
            for (int i = 0; i < 3; i++)
            {
                // Three pumps of a third each add up to emptyAirCharge (with 30, three pumps of
                // 10); the float sum is compared to 3 decimals.
                Oxygen.ManualPumping(Oxygen.baseData.emptyAirCharge / 3f);
            }
            Assert.Equal(Oxygen.baseData.emptyAirCharge, Oxygen.Reserve, 3);
            game.Run(2f);
            Assert.True(Distance > distance);
        }

        [Fact]
        public void ExtraOxygenIsBoughtForHardCurrencyOnlyWhenPaidForAndNotOverABoughtTank()
        {
            ReadyToDive();
            // The tank is emptied and all hard currency is spent, so the first purchase must fail
            // and leave the reserve at 0.
            Oxygen.TakeAir(Oxygen.Reserve);
            var hard = game.Game.ShopingManager.State.HardCurrency;
            Shop.SpendHardCurrency(hard);
            int failed = 0, bought = 0;
            Oxygen.BuyPumping(() => bought++, (c, m) => failed++);
            Assert.Equal(0f, Oxygen.Reserve);
            // Exactly the cost of one purchase is added: the second purchase succeeds, fills the
            // reserve to extendAirCapacity and leaves no hard currency.
            Shop.AddHardCurrency(Oxygen.baseData.extendAirCost);
            Oxygen.BuyPumping(() => bought++, (c, m) => failed++);
            Assert.Equal(Oxygen.baseData.extendAirCapacity, Oxygen.Reserve);
            Assert.Equal(0, Hard);
            // The third purchase, made over the bought tank, fails too, which gives one success
            // and two failures in all.
            Oxygen.BuyPumping(() => bought++, (c, m) => failed++);
            Shop.AddHardCurrency(hard);
            Assert.Equal(1, bought);
            Assert.Equal(2, failed);
        }
    }
}
