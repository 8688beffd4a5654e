using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;

namespace DrasaRa.Bathyscapher.Model.Gaming.Shop
{
    /// <summary>
    /// Контейнер данных для подписок в магазине.
    /// </summary>
    public class ShopSubscriptionDataContainer : EntitiesContainer<ShopSubscription>
    {
        /// <summary>
        /// Конструктор контейнера данных для подписок в магазине.
        /// </summary>
        /// <param name="node">Ноды с данными.</param>
        public ShopSubscriptionDataContainer(JSONNode node)
            : base(node)
        {
        }

        /// <summary>
        /// Создет модель данных для подписок.
        /// </summary>
        /// <param name="node">Ноды с данными.</param>
        /// <returns>Модель данных для подписок.</returns>
        protected override ShopSubscription CreateEntity(JSONNode node)
        {
            // Creates one subscription per JSON node. The features mask and the string keys are
            // taken from the node as given.
            return new ShopSubscription(node);
        }
    }
}
