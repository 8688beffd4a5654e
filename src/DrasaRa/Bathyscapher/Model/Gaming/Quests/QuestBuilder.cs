/*
 * Builds a Quest either from saved progress, by finding the configuration whose Id equals the
 * saved "id", or fresh from the configuration at a list position. A separate helper reads the
 * saved quest id, giving 0 when there is no save.
 */
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Quests
{

    public class QuestBuilder
    {

        /// <summary>
        /// Створити новий квест.
        /// </summary>
        /// <param name="gamingState">Ігровий стан.</param>
        /// <param name="saveData">Данні для прогресу квеста.</param>
        public static Quest CreateQuest(IGamingState gamingState, System.Collections.Generic.IList<Quest.Base> quests, JSONNode saveData = null, int index = 0)
        {
            if (saveData != null)
            {
                foreach (var q in quests)
                {
                    // When no configuration matches the saved id, the loop ends and null is
                    // returned.
                    if (saveData["id"].AsInt == q.Id)
                    {
                        return new Quest(gamingState, q, saveData);
                    }
                }
            }
            else
            {
                // An index past the end, such as 3 with three configurations, returns null.
                if (quests.Count > index)
                {
                    return new Quest(gamingState, quests[index]);
                }
            }
            return null;
        }

        public static int GetIdQest(JSONNode saveData)
        {
            if (saveData == null || saveData.Tag == SimpleJSON.JSONNodeType.None)
            {
                return 0;
            }
            // SimpleJSON's implicit conversion turns the "id" node into an int.
            return saveData["id"];
        }
    }
}
