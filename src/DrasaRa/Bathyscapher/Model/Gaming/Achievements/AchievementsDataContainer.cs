/*
 * Builds an EntitiesContainer of Achievement.Base records, creating one record from each JSON node
 * the base container passes to CreateEntity.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Achievements
{
    public class AchievementsDataContainer : EntitiesContainer<Achievement.Base>
    {
        public AchievementsDataContainer(JSONNode node) : base(node)
        {
        }

        protected override Achievement.Base CreateEntity(JSONNode node)
        {
            return new Achievement.Base(node);
        }
    }
}
