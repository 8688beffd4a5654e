using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Shop
{
    /// <summary>
    /// Контейнер  данных для магазина.
    /// </summary>
    public class ShopItemsDataContainer : EntitiesContainer<ShopItem.ShopItemData>
    {
        /// <summary>
        /// Конструктор контейнера данных для магазина.
        /// </summary>
        /// <param name="node">Json с данными.</param>
        public ShopItemsDataContainer(JSONNode node)
            : base(node)
        {
        }

        /// <summary>
        /// Создает модель данных для магазина основываясь на Json.
        /// </summary>
        /// <param name="node">Json строка с данными.</param>
        /// <returns>
        /// Сущность описывающая предмет в магазине.
        /// </returns>
        protected override ShopItem.ShopItemData CreateEntity(JSONNode node)
        {
            // Builds one entry from a JSON node. Only the id is parsed here; the other fields are
            // read when a ShopItem is constructed from this entry with a player id.
            return new ShopItem.ShopItemData(node);
        }
    }
}
