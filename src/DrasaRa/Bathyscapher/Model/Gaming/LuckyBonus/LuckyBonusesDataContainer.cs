/*
 * Supplies CreateEntity so the EntitiesContainer base can turn configuration JSON nodes into
 * LuckyBonus.Base objects.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.LuckyBonus
{
    using DrasaRa.Bathyscapher.Model.Core.Configuration;
    using SimpleJSON;

    public class LuckyBonusesDataContainer : EntitiesContainer<LuckyBonus.Base>
    {
        public LuckyBonusesDataContainer(JSONNode node) : base(node)
        {

        }

        protected override LuckyBonus.Base CreateEntity(JSONNode node)
        {
            return new LuckyBonus.Base(node);
        }
    }
}
