/*
 * Restores a level from its saved node. The saved id selects config data from the container, and
 * the presence of the infinite-meters key decides whether an InfiniteLevel or a StandartLevel is
 * built.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Traveling
{
    public class LevelBuilder
    {
        private LevelsDataContainer dataContainer;
        private JSONNode saveState;

        internal LevelBuilder(LevelsDataContainer dataContainer, JSONNode saveState)
        {
            this.dataContainer = dataContainer;
            this.saveState = saveState;
        }

        internal Level Build()
        {
            Level level;
            var levelId = Level.GetLevelId(saveState);
            var baseData = dataContainer.GetById(levelId);
            if (InfiniteLevel.IsInfiniteSave(saveState))
                level = new InfiniteLevel(baseData, saveState);
            else
                level = new StandartLevel(baseData, saveState);
            return level;
        }
    }
}
