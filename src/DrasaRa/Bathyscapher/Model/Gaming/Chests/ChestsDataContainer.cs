/*
 * Loads chest configurations from JSON; the override tells the base container to turn each node
 * into a Chest.Base.
 */
using SimpleJSON;
using DrasaRa.Bathyscapher.Model.Core.Configuration;

namespace DrasaRa.Bathyscapher.Model.Gaming.Chests
{
    public class ChestsDataContainer : EntitiesContainer<Chest.Base>
    {
        public ChestsDataContainer(JSONNode node) : base(node)
        {
        }

        protected override Chest.Base CreateEntity(JSONNode node)
        {
            return new Chest.Base(node);
        }
    }

}
