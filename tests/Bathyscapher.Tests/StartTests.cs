using DrasaRa.Bathyscapher.Initialization;
using UniRx;
using Xunit;

namespace Bathyscapher.Tests
{
    /// <summary>
    /// Tests in the "Game" collection share one GameFixture and run one after another, so state one
    /// test leaves behind is seen by the next.
    /// </summary>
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

        [Fact]
        public void AFinishedGameInitializationRunsAgainWhenRetried()
        {
            // The shared bundler's cache is prepared already and reports nothing more, so the run leaves its check out.
            var initialization = new InitializationController { IsBundlerCheckEnabled = false };
            int successes = 0;
            using (initialization.OnGameInitializeStepChanged.Subscribe(step => successes += step.IsSuccess ? 1 : 0))
            {
                initialization.InitializeGame();
                initialization.InitializeGame();
            }
            // Each InitializeGame run must report exactly one successful step, so 2 shows the
            // second call ran again rather than returning early.
            Assert.Equal(2, successes);
        }
    }
}
