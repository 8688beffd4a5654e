/*
 * Save tests for the shared game. They check that a pause writes a save holding the expected
 * sections and the soft currency, that a save with one changed character fails its checksum, and
 * that a resume after 30 minutes away makes the clock invalid, leaves the save file alone on quit,
 * initializes again and applies offline progress. Saves are read back through a separate
 * SaveFeature that is set up from the save section of data/GCConfig.json.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Bathyscapher.Host;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Gaming;
using TorroLor.Chronometer;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Save;
using UnityEngine;
using Xunit;
using GameSave = DrasaRa.Bathyscapher.Model.Saving.SaveState;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class SaveTests
    {
        private readonly GameFixture game;

        public SaveTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// The save file that the tests read and modify.
        /// </summary>
        private static string SavePath => Path.Combine(Application.persistentDataPath, "main.state");

        [Fact]
        public void PausingSavesProgressThatTheSaveFeatureLoadsBack()
        {
            ((IShopingProvider)game.Game.ShopingManager).AddSoftCurrency(1234);
            // Pausing writes the save; the soft currency is read while paused, so it is the value
            // that was saved.
            Engine.Pause(true);
            var soft = game.Game.ShopingManager.State.SoftCurrency;
            Engine.Pause(false);

            var file = LoadSaveFile();
            var save = new GameSave();
            save.ReadData(file.GetSave());

            Assert.Equal(SaveState.Valid, file.SaveState);
            // The loaded section keys are sorted before comparing, so only the set of sections
            // matters, not their order.
            Assert.Equal(new[] { "app_prprts", "gmng", "plrsmgr", "shpng", "ttrl" }, save.loaded.Select(d => d.key).OrderBy(k => k));
            Assert.Equal(soft.value.Value, new CurrencyAmount(save.loaded.Single(d => d.key == "shpng").data["sft_crrnc"].Value).value.Value);
        }

        [Fact]
        public void ASaveFailingItsChecksumLoadsAsNoSave()
        {
            string text = File.ReadAllText(SavePath);
            try
            {
                // Changes the character at index 40 to A, or to B when it is already A, so the
                // file always differs and its checksum fails.
                File.WriteAllText(SavePath, text.Substring(0, 40) + (text[40] == 'A' ? 'B' : 'A') + text.Substring(41));
                var file = LoadSaveFile();

                Assert.Equal(SaveState.Corrupted, file.SaveState);
                // A corrupted save gives no data, the same as having no save; the original text is
                // written back in finally.
                Assert.Null(file.GetSave());
            }
            finally
            {
                File.WriteAllText(SavePath, text);
            }
        }

        [Fact]
        public void ResumingAfterTimeAwayRevalidatesTheClockAndAppliesOfflineProgress()
        {
            var state = game.Game.GamingManager.State;
            game.Game.TutorialManager.SkipBaseTutorial();
            var oxygen = state.BathyscapheModule.OxygenStorage;
            oxygen.ManualPumping(oxygen.baseData.airCapacity);
            game.Run(10f);
            // Runs frames without waiting for the clock, for up to 300 s, until no paywall is
            // shown, then tops up the oxygen.
            Boot.RunUntil(() => !state.PaywallManager.CurrentPaywall.IsEnabled, 300f, false);
            oxygen.ManualPumping(oxygen.baseData.airCapacity);
            // Distance travelled in metres, e.g. 2 km and 350 m gives 2350.
            double travelled = state.Journey.Kilometers * 1000.0 + state.Journey.Meters;

            // Away for 30 minutes: the device clock and the time server both move on.
            long shift = game.Server.ClockShift;
            try
            {
                game.GoAway(1800);
                Engine.Pause(false);
                string saved = File.ReadAllText(SavePath);
                // Quitting right after the resume, while the clock is not yet valid, must leave
                // the save file unchanged.
                game.Game.OnQuit();

                Assert.False(TimeModule.IsValid);
                Assert.Equal(saved, File.ReadAllText(SavePath));
                Assert.True(Boot.RunUntil(() => game.App.IsInitialized, 30f));
                var statistic = (OfflineStatistic)state.OfflineStatistic;
                // The offline time may exceed 1800 s by the few seconds of frames run since the
                // resume.
                Assert.InRange(statistic.timeInOffline, 1800f, 1805f);
                Assert.True(statistic.HasOfflineInfo);
                Assert.True(statistic.OxygenEndTime > 0f);
                // Offline progress moved the bathyscaphe on from where it stood before the pause.
                Assert.True(state.Journey.Kilometers * 1000.0 + state.Journey.Meters > travelled);
                oxygen.ManualPumping(oxygen.baseData.airCapacity);
            }
            finally
            {
                game.Restore(shift);
            }
        }

        // A second SaveFeature, set up as the boot scene's GCConfig sets the game's, reads the save file as the start does.
        private SaveFeature LoadSaveFile()
        {
            var config = new SaveFeatureConfig();
            // Only the save section of GCConfig.json is applied to the config.
            JsonUtility.FromJsonOverwrite(JsonNode.Parse(File.ReadAllText(Path.Combine(game.Data, "GCConfig.json")))["save"].ToJsonString(), config);
            var feature = new SaveFeature(BBGC.AppEvents, config);
            // Initializing with no callbacks reads the save file and sets SaveState.
            feature.Initialize(null, null, null);
            return feature;
        }
    }
}
