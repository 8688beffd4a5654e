/*
 * Configuration container for bathyscaphe offers: CreateEntity turns each JSON node the
 * EntitiesContainer base passes it into a BathyscapheOffer.Base.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.BathyscapheOffer
{
    public class BathyscapheOfferDataContainer : EntitiesContainer<BathyscapheOffer.Base>
    {
        public BathyscapheOfferDataContainer(JSONNode node) : base(node)
        {
        }

        protected override BathyscapheOffer.Base CreateEntity(JSONNode node)
        {
            return new BathyscapheOffer.Base(node);
        }
    }
}
