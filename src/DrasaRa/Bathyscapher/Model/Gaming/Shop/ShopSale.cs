using TorroLor;
using TorroLor.Chronometer;
using TorroLor.Utils;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;
using System;
using System.Globalization;

namespace DrasaRa.Bathyscapher.Model.Gaming.Shop
{
    /// <summary>
    /// Модель скидки на товары в магазине.
    /// </summary>
    public class ShopSale : IBaseEntity
    {
        /// <summary>
        /// Идентификатор предмета магазина.
        /// </summary>
        private readonly int shopItem;

        /// <summary>
        /// Процент сниженой цены предмета.
        /// </summary>
        private readonly float power;

        /// <summary>
        /// По какой час активируеться скидка.
        /// </summary>
        private readonly long dateStart;

        /// <summary>
        /// По какой час деактивируеться скидка.
        /// </summary>
        private readonly long dateEnd;    

        /// <summary>
        /// Конструктор модели данных для скидки в магазине.
        /// </summary>
        /// <param name="node">Данные с JSON.</param>
        public ShopSale(JSONNode node)
        {
            // Dates must match "yyyy-MM-dd HH:mm:ss" exactly under the invariant culture; any
            // other form throws FormatException and the sale is not built. Both dates are stored
            // as Unix timestamps so that IsActive can compare them with TimeModule.ActualTime.
            Id = node["id"].AsInt;
            shopItem = node["shop_item"].AsInt;
            power = node["power"].AsFloat;
            dateStart = DateTime.ParseExact(node["date_start"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).UnixTimestamp();
            dateEnd = DateTime.ParseExact(node["date_end"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).UnixTimestamp();
        }

        /// <summary>
        /// Уникальный идентификатор.
        /// </summary>
        /// <value>Уникальный идентификатор.</value>
        public int Id
        {
            get;
            private set;
        }

        /// <summary>
        /// Идентификатор предмета магазина.
        /// </summary>
        /// <value>
        /// Идентификатор предмета магазина.
        /// </value>
        public int ShopItem
        {
            get
            {
                return shopItem;
            }
        }

        /// <summary>
        /// Процент сниженой цены предмета.
        /// </summary>
        /// <value>
        /// Процент сниженой цены предмета.
        /// </value>
        public float Power
        {
            get
            {
                return power;
            }
        }

        /// <summary>
        /// По какой час активируеться скидка.
        /// </summary>
        /// <value>Время когда скидка начнет работать.</value>
        public long DateStart
        {
            get
            {
                return dateStart;
            }
        }

        /// <summary>
        /// По какой час деактивируеться скидка.
        /// </summary>
        /// <value>Время когда скидка перестанет работать.</value>
        public long DateEnd
        {
            get
            {
                return dateEnd;
            }
        }

        /// <summary>
        /// Проверяет активна ли сейчас скидка.
        /// </summary>
        /// <value>Возвращает <c>true</c> если скидка действует иначе, ложь.</value>
        public bool IsActive
        {
            get
            {
                var time = TimeModule.ActualTime;
                // Both bounds are inclusive, so a sale is active at its exact start and end
                // seconds. A sale whose start equals its end is active only at that instant. A
                // sale whose end is before its start is never active.
                return DateStart <= time && time <= DateEnd;
            }
        }
    }
}
