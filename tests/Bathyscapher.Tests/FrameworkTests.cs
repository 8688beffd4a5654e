/*
 * Framework tests run against the one booted game that the Game collection shares. They cover the
 * order and state of feature starts, the feature storage's stop and retry on failure, time
 * validation and server records, the rate alert's dependence on the server's version settings,
 * privacy signing, and time server outages on resume. Server records are read through private
 * LocalServer fields by reflection. Tests that move the clock, stop the server, swap a route or
 * rewrite the settings file put these back in finally blocks so that later tests find an
 * initialized game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Bathyscapher.Host;
using Bathyscapher.Server;
using DrasaRa.Bathyscapher.Presentation;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using TorroLor;
using TorroLor.Chronometer;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Localization;
using TorroLor.GameCore.Features;
using TorroLor.GameCore.Features.GDPR;
using TorroLor.GameCore.Features.Rate;
using TorroLor.RENRIREN.General;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class FrameworkTests
    {
        private readonly GameFixture game;

        public FrameworkTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void TheBootStartedEveryFeatureInBuilderOrder()
        {
            // The feature's initialization state is private, so it is read by reflection.
            var state = typeof(Feature).GetField("state", BindingFlags.Instance | BindingFlags.NonPublic);
            var features = BBGC.Features.AllFeatures.ToList();

            // Each name is the type name without "Feature", e.g. LocalizationFeature gives
            // "Localization"; the order is compared too, so any change to the builder's feature
            // order must change this list.
            Assert.Equal(new[] { "Localization", "JellyB", "Alerts", "Notifications", "BackPress", "Emulator", "Chronometer", "RENRIREN",
                "RENRIRENFiles", "CoreDefaults", "GDPR", "AppUpdate", "Rate", "Ads", "Referals", "GameServer", "BBGames", "Clans", "Save" },
                features.Select(f => f.GetType().Name.Replace("Feature", "")));
            Assert.All(features, f => Assert.Equal(InitializeState.Initialized, state.GetValue(f)));
        }

        [Fact]
        public void TheFirstFailingFeatureStopsTheStartAndARetryResumesFromIt()
        {
            // Three stub features: the middle one fails with code 7 until Works is set.
            var first = new Step(true);
            var failing = new Step(false);
            var last = new Step(true);
            var storage = new FeatureStorage(new Feature[] { first, failing, last });
            long error = 0;
            bool done = false;

            // The first run stops at the failing step: onFail gets its code 7, the success
            // callback never runs and the last step is never started.
            storage.Initialize(null, () => done = true, (code, message) => error = code);
            Assert.Equal(7, error);
            Assert.False(done);
            Assert.Equal(0, last.Starts);

            failing.Works = true;
            // No fail callback is given because this run is expected to succeed.
            storage.Initialize(null, () => done = true, null);
            Assert.True(done);
            // The counts 1, 2, 1 show that the retry does not start the first step again, starts
            // the failing step a second time and then starts the last step once.
            Assert.Equal(new[] { 1, 2, 1 }, new[] { first.Starts, failing.Starts, last.Starts });
        }

        [Fact]
        public void TheStartValidatedTimeDownloadedTheFilesAndCreatedThePlayerOnTheServers()
        {
            string defaults = BBGC.Features.RENRIRENFiles().PathToFile("defaults.json");

            Assert.True(TimeModule.IsValid);
            // After the start, the server's Devices record holds at least one entry.
            Assert.NotEmpty(ServerState<Dictionary<string, Dictionary<string, string>>>("Devices"));
            // The defaults were downloaded under persistentDataPath and match the server's copy in
            // data/RENRIREN.
            Assert.StartsWith(Application.persistentDataPath, defaults);
            Assert.Equal(File.ReadAllText(Path.Combine(game.Data, "RENRIREN", "defaults.json")), File.ReadAllText(defaults));
            Assert.Contains(game.Game.PlayerId, ServerState<Dictionary<string, Dictionary<string, string>>>("Players").Keys);
        }

        [Fact]
        public void TheRateQuestionWaitsForTheBackendAndComesBackOnlyAfterItsResetDay()
        {
            var rate = BBGC.Features.GetFeature<RateFeature>();
            var header = BBGC.Features.GetFeature<LocalizationFeature>().Get("BBGC_RATE_ALERT_HEADER");
            var renriren = (State)Manager.Instance.State;
            string settings = File.ReadAllText(Path.Combine(game.Data, "server", "version.json"));
            // The rate feature's saved data from before the test; loading it back resets the rate
            // state, both mid-test and in finally.
            var answer = ((ISaveable)rate).GenerateSaveData();
            try
            {
                // The server's answer at the start allows rating.
                rate.TryToOpenRate();
                // Pressing the first button of the rate alert makes a second request show no
                // alert.
                AlertButtons(header)[0].onClick.Invoke();
                game.Run(0.1f);
                rate.TryToOpenRate();
                Assert.Empty(AlertButtons(header));

                var changed = JsonNode.Parse(settings);
                // A reset point just past the current time; CheckVersion waits until the game has
                // taken it as its DayXTimestamp.
                long day = TimeModule.ActualTime + 1;
                changed["time_rating_reset"] = day;
                CheckVersion(changed.ToJsonString(), () => renriren.DayXTimestamp == day);
                rate.TryToOpenRate();
                // With the reset point passed, the alert appears again and its second button is
                // pressed.
                AlertButtons(header)[1].onClick.Invoke();
                game.Run(0.1f);

                changed["show_rating"] = false;
                // Once the server turns rating off, the alert stays away even after the rate state
                // is reloaded.
                CheckVersion(changed.ToJsonString(), () => !renriren.RatingEnabled);
                ((ISaveable)rate).PrepareFromLoad(answer);
                rate.TryToOpenRate();
                Assert.Empty(AlertButtons(header));
            }
            finally
            {
                // The original settings go back to the server, and the test waits until rating is
                // enabled again with no reset point, then reloads the rate state.
                CheckVersion(settings, () => renriren.RatingEnabled && renriren.DayXTimestamp == 0);
                ((ISaveable)rate).PrepareFromLoad(answer);
            }
        }

        [Fact]
        public void TheStartSignsThePrivacyPolicyAndAResumeWithAnUncheckedClockRetriesTheTimeServer()
        {
            bool gdprChecked = false;
            // Signing must record the player ID in the server's SignedPrivacy set and then run the
            // callback.
            BBGC.Features.GetFeature<GDPRFeature>().CheckForGDPR(game.Game.PlayerId, () => gdprChecked = true);
            Assert.Contains(game.Game.PlayerId, ServerState<HashSet<string>>("SignedPrivacy"));
            Assert.True(gdprChecked);

            game.Run(0.1f);
            // Away for 10 minutes with the time server down.
            long shift = game.Server.ClockShift;
            try
            {
                game.GoAway(600);
                int port = game.Server.Port;
                string title = LocalizationUtils.Instance.GetString("BBGC_INIT_ERROR_TITLE");
                bool alerted;
                // With the server stopped, the time check of the resume cannot get an answer.
                game.Server.Stop();
                try
                {
                    Engine.Pause(false);
                    // Resuming starts the boot again; it is given up to 30 s to fail and show the
                    // start error alert.
                    alerted = Boot.RunUntil(() => AlertButtons(title).Length > 0, 30f);
                }
                finally
                {
                    // The server restarts on the same port even if the wait throws, so the game's
                    // server URL still reaches it.
                    game.Server.Start(port, game.Data);
                }

                Assert.True(alerted);
                Assert.False(game.App.IsInitialized);
                // The alert's first button retries the start, which now reaches the server,
                // initializes and validates the time.
                AlertButtons(title)[0].onClick.Invoke();
                Assert.True(Boot.RunUntil(() => game.App.IsInitialized, 30f));
                Assert.True(TimeModule.IsValid);
            }
            finally
            {
                // Restore retries the start if it is still failing and puts the clock shift back.
                game.Restore(shift);
            }
        }

        [Fact]
        public void AResumeWhoseTimeServerAnswersAnErrorPageShowsTheStartErrorAlert()
        {
            game.Run(0.1f);
            long shift = game.Server.ClockShift;
            // The original time route, put back in finally.
            var time = Routes.Map["time"];
            try
            {
                game.GoAway(600);
                lock (Routes.Map)
                {
                    // The time route now throws with an HTML error page as its message, so the
                    // resume gets an error in place of a time.
                    Routes.Map["time"] = r => throw new InvalidOperationException("<html><body>502 Bad Gateway</body></html>");
                }
                Engine.Pause(false);

                // The resume must end on the same start error alert as a stopped server, with the
                // game left uninitialized.
                Assert.True(Boot.RunUntil(() => AlertButtons(LocalizationUtils.Instance.GetString("BBGC_INIT_ERROR_TITLE")).Length > 0, 30f));
                Assert.False(game.App.IsInitialized);
            }
            finally
            {
                lock (Routes.Map)
                {
                    // The route is swapped back under the same lock, and Restore then restarts the
                    // game from the alert.
                    Routes.Map["time"] = time;
                }
                game.Restore(shift);
            }
        }

        // The server's version settings (<data>/server/version.json) reach the game with the version check of a resume.
        private void CheckVersion(string settings, Func<bool> answered)
        {
            File.WriteAllText(Path.Combine(game.Data, "server", "version.json"), settings);
            // A pause followed by a resume makes the game check its version again; the caller's
            // condition says when the new settings are applied, and the test fails if that takes
            // more than 10 s.
            Engine.Pause(true);
            Engine.Pause(false);
            Assert.True(Boot.RunUntil(answered, 10f));
        }

        /// <summary>
        /// Reads a private LocalServer field by name and casts it to T; a wrong name or type
        /// throws.
        /// </summary>
        private T ServerState<T>(string field) => (T)typeof(LocalServer).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(game.Server);

        // The buttons of the alert on screen with this header (AlertsFeature puts it under the alerts root).
        internal static Button[] AlertButtons(string header)
        {
            // Finds the Text named "Header" with this text under the alerts root; its parent is
            // the alert, whose buttons are returned.
            var text = Object.FindObjectOfType<ServiceCanvasController>().Alerts.GetComponentsInChildren<Text>()
                .FirstOrDefault(t => t.name == "Header" && t.text == header);
            // When no such alert is shown, the result is an empty array, so callers can assert
            // Empty or test Length.
            return text == null ? new Button[0] : text.transform.parent.GetComponentsInChildren<Button>();
        }

        /// <summary>
        /// Stub feature that counts its starts; it either marks itself initialized and reports
        /// success, or fails with code 7 and "down".
        /// </summary>
        private sealed class Step : Feature
        {
            public bool Works;
            public int Starts;

            public Step(bool works) : base(0, "Step")
            {
                Works = works;
            }

            protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
            {
                Starts++;
                if (Works)
                {
                    // The state is set to initialized before success is reported.
                    Initialized();
                    onSuccess();
                }
                else
                {
                    onFail(7, "down");
                }
            }
        }
    }
}
