using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Bathyscapher.Host;
using Bathyscapher.Server;
using DrasaRa.Bathyscapher;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Gaming.Rockfall;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using TorroLor.Chronometer;
using UnityEngine;
using UniRx;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bathyscapher.Tests
{
    /// <summary>
    /// One game for the whole test run, booted as host/ does it against the server stand-in on a free loopback
    /// port, with a copy of data/ (the engine and the framework hold static state, so it boots once).
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public readonly string Data = Path.Combine(Path.GetTempPath(), "bathyscapher-" + Guid.NewGuid().ToString("N"));
        public readonly LocalServer Server = new LocalServer();

        public GameFixture()
        {
            Copy(TestData.Folder, Data);
            int port = Server.Start(0, Data);
            Boot.Start(Data, Path.Combine(Data, "save"), "http://127.0.0.1:" + port);
            if (!Boot.RunUntil(() => App.IsInitialized, 60f))
            {
                throw new InvalidOperationException("the game did not initialize");
            }
        }

        public AppController App => Boot.App;

        public GameController Game => App.GameController;

        /// <summary>
        /// Runs frames of game time without waiting for the clock.
        /// </summary>
        public void Run(float seconds) => Boot.Run(seconds, false);

        /// <summary>
        /// Runs the dive until done, past the basic tutorial, pumping the tank as the Afloat scene does and dodging
        /// rocks as the Game scene's rocks do (the hard rockfall's rocks hit, so its paywall comes and goes).
        /// </summary>
        public bool Dive(Func<bool> done, float seconds)
        {
            if (!Game.TutorialManager.State.BasicTutorialCompleted)
            {
                Game.TutorialManager.SkipBaseTutorial();
            }
            var oxygen = Game.GamingManager.State.BathyscapheModule.OxygenStorage;
            var rockfall = Game.GamingManager.State.Rockfall;
            using (rockfall.OnRockDropped.Subscribe(rock => (rockfall.IsHardRockfall ? (Action<Rock>)rockfall.RockHit : rockfall.RockMiss)(rock)))
            {
                for (var time = 0f; time < seconds && !done(); time += 10f)
                {
                    oxygen.ManualPumping(oxygen.baseData.airCapacity);
                    Boot.RunUntil(done, 10f, false);
                }
            }
            return done();
        }

        /// <summary>
        /// Sets the time server's clock shift and lets the game check its time against it again.
        /// </summary>
        public void SetClock(long shift)
        {
            Server.ClockShift = shift;
            TimeModule.Validate();
            Assert.True(Boot.RunUntil(() => TimeModule.IsValid, 10f));
        }

        /// <summary>
        /// The app goes to the background for the given seconds: the device clock and the time server's clock move on
        /// that far; the caller brings it back with Engine.Pause(false).
        /// </summary>
        public void GoAway(long seconds)
        {
            Engine.Pause(true);
            var chronometer = UnityEngine.Object.FindObjectOfType<ChronometerBehaviour>();
            var pauseTime = typeof(ChronometerBehaviour).GetField("pauseTime", BindingFlags.Instance | BindingFlags.NonPublic);
            pauseTime.SetValue(chronometer, (long)pauseTime.GetValue(chronometer) - seconds);
            Server.ClockShift = TimeModule.ActualTime + seconds - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>
        /// Puts the shared game back after a test that un-initialized it: retries the start from its error alert until
        /// the game is initialized again, then sets the time server's clock shift back.
        /// </summary>
        public void Restore(long shift)
        {
            string title = LocalizationUtils.Instance.GetString("BBGC_INIT_ERROR_TITLE");
            if (!App.IsInitialized && Boot.RunUntil(() => App.IsInitialized || FrameworkTests.AlertButtons(title).Length > 0, 30f))
            {
                FrameworkTests.AlertButtons(title).FirstOrDefault()?.onClick.Invoke();
                Boot.RunUntil(() => App.IsInitialized, 30f);
            }
            SetClock(shift);
        }

        public int EffectsCount()
        {
            var effects = Game.GamingManager.State.EffectProcessor;
            return Enumerable.Range(0, effects.ModulesCount).Sum(i => effects[i].TempEffects.Count());
        }

        public void Dispose()
        {
            Boot.Stop();
            Server.Stop();
            Directory.Delete(Data, true);
        }

        internal static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (var dir in Directory.GetDirectories(from))
            {
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
