/*
 * Drives the shared game's tutorial manager through its basic and new-vessel steps and checks what
 * each stage allows. The basic test resets every basic step flag and empties the hold. It then
 * shows that while only the first scene and dive are done, oxygen and depth stay put, rockfall
 * messages are refused and resource collection stays open, and that once all basic steps are done
 * the vessel travels again. The gift test walks through the license and craft windows, lets the
 * statistics screen finish the tutorial, and restores the flags it changed.
 */
using System.Linq;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
using DrasaRa.Bathyscapher.Model.Messaging;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.GameScene.Statistic;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using DrasaRa.Common.CameraUtils;
using UnityEngine;
using Xunit;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class TutorialTests
    {
        private readonly GameFixture game;

        public TutorialTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void TheBasicStepsHoldTheDiveAndTheHintsUntilTheTutorialIsDone()
        {
            var tutorial = game.Game.TutorialManager;
            var state = game.Game.GamingManager.State;
            var storage = state.BathyscapheModule.ResourceStorage;
            var oxygen = state.BathyscapheModule.OxygenStorage;
            // The Tutorial scene's start (the shared game may have skipped it): every basic step to do, an empty hold.
            var steps = (TutorialState)tutorial.State;
            steps.FirstSceneCompleted = steps.FirstDiveCompleted = steps.FirstAfloat = steps.BathyscapheMoveCompleted = false;
            steps.SaleOfResourcePartCompleted = steps.LicenseOfDetailPartCompleted = steps.CraftOfDetailPartCompleted = false;
            steps.InstalOfDetailPartCompleted = steps.ResourcesMessagesShowed = steps.ResourcesCollected = steps.BasicTutorialCompleted = false;
            // Empties the hold so that only the packs added later can satisfy the resource
            // collection check.
            foreach (var resource in storage.AppearedResources)
            {
                storage.TakeoutResource(resource.Id);
            }
            // The reserve after a manual pump is the baseline that the held dive must leave
            // unchanged.
            oxygen.ManualPumping();
            var air = oxygen.Reserve;
            // Depth in whole meters: 2 kilometers and 350 meters give 2350, so a change in either
            // unit shows up in one comparison.
            var meters = state.Journey.Kilometers * 1000 + state.Journey.Meters;

            tutorial.FirstSceneCompleted();
            tutorial.FirstDiveCompleted();
            // Runs the game forward by 5 with only the first scene and first dive done; neither
            // oxygen nor depth may change and resources must not count as collected.
            game.Run(5);
            Assert.Equal(air, oxygen.Reserve);
            Assert.Equal(meters, state.Journey.Kilometers * 1000 + state.Journey.Meters);
            Assert.False(game.Game.ShortMessagingManager.AddMessage(ShortMessageType.Rockfall));
            Assert.False(tutorial.State.ResourcesCollected);

            tutorial.FirstAfloat();
            tutorial.BathyscapheMoveCompleted();
            tutorial.ResourcesMessagesShowed();
            // Adds exactly the amounts the tutorial's base data asks for; the short run after lets
            // the manager notice and set ResourcesCollected.
            foreach (var needed in tutorial.BaseData.neededResources)
            {
                storage.AddResourcePack(new ResourcePack(needed.id_resource, needed.amount, state.ResourceFactory));
            }
            game.Run(0.1f);
            Assert.True(tutorial.State.ResourcesCollected);
            tutorial.SaleOfResourcePartCompleted();
            tutorial.LicenseOfDetailPartCompleted();
            tutorial.CraftOfDetailPartCompleted();
            tutorial.InstalOfDetailPartCompleted();
            tutorial.BasicTutorialCompleted();
            // With every basic step done, travelling must take the depth past the recorded
            // baseline.
            Assert.True(ProgressTests.Travel(game, () => state.Journey.Kilometers * 1000 + state.Journey.Meters > meters));
        }

        [Fact]
        public void TheGiftStepsOpenThePriceAndCraftWindowsInTurnAndTheStatisticsEndThem()
        {
            var tutorial = game.Game.TutorialManager;
            // The gift steps come after the basic tutorial, so it is skipped if still open in the
            // shared game.
            if (!tutorial.State.BasicTutorialCompleted)
            {
                tutorial.SkipBaseTutorial();
            }
            // The new-vessel gift from its start; the steps are put back after, as other tests may buy that vessel.
            var steps = (TutorialState)tutorial.State;
            // Saves the four new-vessel flags so the end of the test can put them back for later
            // tests.
            var was = new[] { steps.NewBathyscapheGiftCompleted, steps.NewBathyscapheLicenseCompleted, steps.NewBathyscapheCraftCompleted, steps.NewBathyscapheTutorialCompleted };
            steps.NewBathyscapheGiftCompleted = steps.NewBathyscapheLicenseCompleted = steps.NewBathyscapheCraftCompleted = false;
            steps.NewBathyscapheTutorialCompleted = false;
            // The scaler, screen system and statistics controller are created for the windows and
            // statistics call, and all three are destroyed at the end.
            var scene = new Component[] { ProgressTests.Make<OrthographicScaler>(false), ProgressTests.Make<ScreenSystem>(false) };
            var statistics = ProgressTests.Make<BathyscapheStatisticController>();

            tutorial.NewBathyscapheGiftCompleted();
            Assert.True(tutorial.ShowNewBathyscapheLicenseCost);
            Assert.False(tutorial.ShowNewBathyscapheResourcesCraft);
            tutorial.NewBathyscapheLicenseCompleted();
            Assert.False(tutorial.ShowNewBathyscapheLicenseCost);
            Assert.True(tutorial.ShowNewBathyscapheResourcesCraft);
            // Showing statistics before the craft step must not finish the tutorial; after the
            // craft step the same call does.
            statistics.Show();
            Assert.False(tutorial.State.NewBathyscapheTutorialCompleted);
            tutorial.NewBathyscapheCraftCompleted();
            Assert.False(tutorial.ShowNewBathyscapheResourcesCraft);
            statistics.Show();
            Assert.True(tutorial.State.NewBathyscapheTutorialCompleted);

            steps.NewBathyscapheGiftCompleted = was[0];
            steps.NewBathyscapheLicenseCompleted = was[1];
            steps.NewBathyscapheCraftCompleted = was[2];
            steps.NewBathyscapheTutorialCompleted = was[3];
            foreach (var component in scene.Append(statistics))
            {
                Object.Destroy(component.gameObject);
            }
        }
    }
}
