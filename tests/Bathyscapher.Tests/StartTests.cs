using Xunit;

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
    }
}
