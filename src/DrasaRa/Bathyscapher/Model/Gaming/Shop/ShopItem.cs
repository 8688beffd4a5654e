using TorroLor;
using TorroLor.RENRIREN.Modules.Purchasing;
using DrasaRa.Bathyscapher.Model.Core;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;
using UnityEngine;


namespace DrasaRa.Bathyscapher.Model.Gaming.Shop
{
	/// <summary>
	/// Модель данных для предмета магазина.
	/// </summary>
	public class ShopItem : PurchaseRENRIRENItem
	{
		/// <summary>
		/// Контейнер данных для предмета магазина.
		/// </summary>
		public class ShopItemData : IBaseEntity
		{			
			/// <summary>
			/// The raw JSON is kept so that ShopItem can read every other field later; only Id is
			/// parsed up front.
			/// </summary>
			public readonly JSONNode json;
			/// <summary>
			/// Конструктор контейнера данных для предмета магазина.
			/// </summary>
			/// <param name="json">Json со всеми данными.</param>
			public ShopItemData(JSONNode json)
			{
				this.json = json;
				Id = json["id"].AsInt;
			}

			/// <summary>
			/// Уникальный идентификатор предмета магазина.
			/// </summary>
			/// <value>The identifier.</value>
			public int Id { get; private set; }
		}

		/// <summary>
		/// Уникальный идентификатор предмета магазина.
		/// </summary>
		public readonly int id;

		/// <summary>
		/// Определяет порядок кнопок в магазине.
		/// </summary>
		public readonly int index;

		/// <summary>
		/// Количество валюты за покупку.
		/// </summary>
		public readonly CurrencyAmount hardCurrency;

		/// <summary>
		/// Покупка за жёсткую валюту
		/// </summary>
		public readonly CurrencyAmount priceHardCurrency;

		/// <summary>
		/// Цена в долларах по умолчанию.
		/// </summary>
		public readonly string priceDefault;

		/// <summary>
		/// Эквивалент цены в долларах.
		/// </summary>
		public readonly int equivalent;

		/// <summary>
		/// Уникальный идентификатор для покупок.
		/// </summary>
		public readonly string iap;

		/// <summary>
		/// Название предмета.
		/// </summary>
		public readonly string name;

		/// <summary>
		/// Сообщение предмета.
		/// </summary>
		public readonly string message;

		/// <summary>
		/// Автивирует скрытность предмета.
		/// </summary>
		public readonly bool hidden;

		/// <summary>
		/// Множитель мягкой валюты.
		/// </summary>
		public readonly float coefficient;

		/// <summary>
		/// Является ли предмет предложением батискафа.
		/// </summary>
		public readonly bool isBathyscapheOffer;

		/// <summary>
		/// Является ли предмет предложением счастливого бонуса.
		/// </summary>
		public readonly bool isLuckyBonusOffer;

		/// <summary>
		/// Фактическая награда за покупку.
		/// </summary>
		private CurrencyAmount actualReward = CurrencyAmount.zero;

		/// <summary>
		/// Конструктор модели данных для предмета магазина.
		/// </summary>
		/// <param name="data">Данные из JSON.</param>
		/// <param name="playerId">Уникальный идентификатор игрока.</param>
		public ShopItem(ShopItemData data, string playerId) : base(data.json, new ValidationPayload(playerId, "USD"))
		{
			// The whole JSON goes to the purchase base class, together with the player id and
			// "USD" as the validation payload.
			id = data.Id;
			index = data.json["index"].AsInt;
			hardCurrency = new CurrencyAmount((PDouble)data.json["hard_cur"].AsDouble);
			// Any nonzero priceHardCurrency makes IsSoft true.
			priceHardCurrency = new CurrencyAmount((PDouble)data.json["price_hard_cur"].AsDouble);
			// An empty priceDefault makes IsSoldForHardCurrency true.
			priceDefault = data.json["price_default"].Value;
			// TaxFreeEquivalent is 67% of this value; for example, 10 gives 6.7.
			equivalent = data.json["equivalent"].AsInt;
			iap = data.json["iap"].Value;
			name = data.json["name"].Value;
			message = data.json["message"].Value;
			hidden = data.json["hidden"].AsBool;
			coefficient = data.json["coefficient"].AsFloat;
			isBathyscapheOffer = data.json["bath_offer"].AsBool;
			isLuckyBonusOffer = data.json["lucky_bonus"].AsBool;
		}


		/// <summary>
		/// Свойство, для проверки являеться ли товара - софт товаром или нет.
		/// </summary>
		/// <value><c>true</c> если товар софт, иначе <c>false</c></value>
		public bool IsSoft => priceHardCurrency != CurrencyAmount.zero;


		/// <summary>
		/// Возвращает true, если покупка была сделана за внутриигровую валюту
		/// </summary>
		public bool IsSoldForHardCurrency => string.IsNullOrEmpty(priceDefault);
		
		/// <summary>
		/// Эквивалент цены для пользователя без учета налогов (67%).
		/// </summary>
		public float TaxFreeEquivalent => equivalent * 0.67f;

		/// <summary>
		/// Фактическая награда за покупку, не меньше нуля.
		/// </summary>
		public CurrencyAmount ActualReward
		{
			get
			{
				// Zero or negative rewards read as zero. The stored value itself is not clamped,
				// so a later positive set is returned as is.
				if (actualReward <= CurrencyAmount.zero)
				{
					return CurrencyAmount.zero;
				}

				return actualReward;
			}
			set
			{
				actualReward = value;
			}
		}
	}
}
