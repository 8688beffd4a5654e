using DrasaRa.Bathyscapher.Model.Core.Configuration;
using SimpleJSON;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
	/// <summary>
	/// The right to sell and buy one resource, bought once for soft or hard currency.
	/// </summary>
	public class License
	{
		public readonly Base baseData;

		public License(Base baseData)
		{
			this.baseData = baseData;
		}

		public int Id { get { return baseData.Id; } }

		public float PurchaseMultiplier { get { return baseData.purchaseMultiplier; } }

		/// <summary>
		/// Soft currency for the amount at the licence's price per unit, e.g. 30 units at 2 with
		/// multiplier 1.5 give 90.
		/// </summary>
		public CurrencyAmount CalculateSellPrice(ResourceAmount amount, float sellMultiplier)
		{
			return new CurrencyAmount(amount.value.Value * baseData.sellPrice * sellMultiplier);
		}

		public class Base : BaseEntity
		{
			public readonly CurrencyAmount softPrice;
			public readonly CurrencyAmount hardPrice;
			public readonly double sellPrice;
			public readonly float purchaseMultiplier;

			/// <summary>
			/// A missing or zero purchase multiplier becomes 1, as the detail coefficients do.
			/// </summary>
			public Base(JSONNode node) : base(node)
			{
				softPrice = new CurrencyAmount(node["coins"].AsDouble);
				hardPrice = new CurrencyAmount(node["crystals"].AsDouble);
				sellPrice = node["sell_price"].AsDouble;
				purchaseMultiplier = node["purchase_multiplier"].AsFloat == 0 ? 1f : node["purchase_multiplier"].AsFloat;
			}
		}
	}
}
