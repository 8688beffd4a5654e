using System.Collections.Generic;
using DrasaRa.Bathyscapher.Initialization;
using DrasaRa.Bathyscapher.Resources;
using TorroLor.Resolutor;
using UniRx;
using Xunit;
using Object = UnityEngine.Object;

namespace Bathyscapher.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture game;

        public StartTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void TheBootSceneInitializesTheGame()
        {
            Assert.True(game.App.IsInitialized);
            Assert.NotNull(game.Game.GamingManager.State);
        }

        // A game cache still loading ends the run with an error, and a retry once it has loaded succeeds.
        [Fact]
        public void AFinishedGameInitializationRunsAgainWhenRetried()
        {
            // The shared bundler's cache is prepared already and reports nothing more, so the run leaves its check out.
            var initialization = new InitializationController { IsBundlerCheckEnabled = false };
            var cache = Object.FindObjectOfType<GameResourceCache>();
            var state = typeof(ResourceCache).GetProperty(nameof(ResourceCache.State));
            var loaded = state.GetValue(cache);
            var steps = new List<InitGameState>();
            using (initialization.OnGameInitializeStepChanged.Subscribe(step => steps.Add(step.state)))
            {
                state.SetValue(cache, CacheState.Initialising);
                try
                {
                    initialization.InitializeGame();
                }
                finally
                {
                    state.SetValue(cache, loaded);
                }
                initialization.InitializeGame();
                initialization.InitializeGame();
            }
            Assert.Equal(new[] { InitGameState.GameCacheError, InitGameState.Success, InitGameState.Success }, steps);
        }
    }
}
