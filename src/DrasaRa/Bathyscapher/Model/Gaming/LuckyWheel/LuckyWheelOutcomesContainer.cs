/*
 * Supplies CreateEntity so the EntitiesContainer base can turn configuration JSON nodes into
 * LuckyWheelOutcome objects.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.LuckyWheel
{
    using DrasaRa.Bathyscapher.Model.Core.Configuration;
    using SimpleJSON;

    public class LuckyWheelOutcomesContainer : EntitiesContainer<LuckyWheelOutcome>
    {
        public LuckyWheelOutcomesContainer(JSONNode node) : base(node)
        {   }

        protected override LuckyWheelOutcome CreateEntity(JSONNode node)
        {
            return new LuckyWheelOutcome(node);
        }
    }
}
