using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Shop
{
    /// <summary>
    /// Контейнер  данных для скидок предметов в магазине.
    /// </summary>
    public class ShopSaleDataContainer : EntitiesContainer<ShopSale>
    {
        /// <summary>
        /// Конструктор контейнера данных для скидок предметов в магазине.
        /// </summary>
        /// <param name="node">Json ноды с данными.</param>
        public ShopSaleDataContainer(JSONNode node)
            : base(node)
        {
        }

        /// <summary>
        /// Создет модель данных для скидок.
        /// </summary>
        /// <param name="node">Ноды с данными.</param>
        /// <returns>Модель данных для скидок.</returns>
        protected override ShopSale CreateEntity(JSONNode node)
        {
            // Creates one sale per JSON node. A node whose date does not match the exact format
            // makes this call throw.
            return new ShopSale(node);
        }
    }
}
