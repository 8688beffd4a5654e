/*
 * Checks that tutorial flags survive a round trip through their JSON save text, and that setting
 * an already-true flag raises no completion event.
 */
using DrasaRa.Bathyscapher.Model.Tutorial;
using SimpleJSON;
using UniRx;
using Xunit;

namespace Bathyscapher.Tests
{
    public class TutorialStateTests
    {
        [Fact]
        public void TutorialProgressSurvivesTheSaveText()
        {
            var state = new TutorialState(true, null);
            state.FirstDiveCompleted = true;
            state.BasicTutorialCompleted = true;
            var basicEvents = 0;
            var loaded = new TutorialState(false, JSON.Parse(state.ToJSON().ToString()));

            Assert.True(loaded.FirstDiveCompleted);
            Assert.True(loaded.BasicTutorialCompleted);
            Assert.False(loaded.FirstAfloat);
            Assert.False(loaded.NewBathyscapheGiftCompleted);

            // The counter is subscribed after the flag is already true, so setting it true again
            // must leave the count at zero.
            state.OnBasicTutorialCompleted.Subscribe(_ => basicEvents++);
            state.BasicTutorialCompleted = true;
            Assert.Equal(0, basicEvents);
        }
    }
}
