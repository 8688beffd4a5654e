/*
 * Shop model contracts. IShopingState exposes soft and hard currency, chest keys, repair kits,
 * global sale data, shop items and sales, and pairs each of those four balances with an observable
 * for its changes. ISubscriptionModule exposes the subscriptions, the current one, bonus state,
 * and checks that map a SubscriptionFeature to availability or to a subscription that provides it.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Saving;
using System;
using System.Collections.Generic;

namespace DrasaRa.Bathyscapher.Model.Shoping
{
	/// <summary>
	/// модель магазина 
	/// </summary>
    public interface IShopingState
    {
		CurrencyAmount SoftCurrency { get; }
		CurrencyAmount HardCurrency { get; }
		float GlobalSalePower { get; }
		long GlobalSaleRevokeTime { get; }
		long ChestKeys { get; }
		long RepairKits { get; }
		bool IsGlobalSaleEnabled { get; }

		IList<ShopItem> ShopItems { get; }
		IList<ShopSale> ShopSales { get; }
		DailyBonusManager DailyBonusManager { get; }
		ISubscriptionModule SubscriptionModule { get; }


		/// <summary>
		/// Soft and hard currency changes push CurrencyAmount values, while the key and repair kit
		/// streams below push PLong counts.
		/// </summary>
		IObservable<CurrencyAmount> OnSoftCurrencyChanged { get; }
		IObservable<CurrencyAmount> OnHardCurrencyChanged { get; }
		IObservable<PLong> OnChestKeysCountChanged { get; }
		IObservable<PLong> OnRepairKitsCountChanged { get; }

		ShopItem GetShopItemById(int id);
    }

	public interface ISubscriptionModule
	{
		SubscriptionModule.Base Data { get; }

		bool IsAnySubscriptionActive { get; }
		IObservable<ShopSubscription> OnChangeSubscription { get; }
		IList<ShopSubscription> Subscriptions { get; }
		ShopSubscription CurrentSubscription { get; }
		bool IsLastSubscriptionActive { get; }
		PLong BonusEnd { get; }
		bool BonusIsActive { get; }
		/// <summary>
		/// This is the only settable member in either interface, so callers write IsUserNotified
		/// directly.
		/// </summary>
		bool IsUserNotified { get; set; }
		IObservable<Null> OnChangeBonus { get; }

		void BuySubscription(ShopSubscription subscription, Block onSuccess, Block onCancel, FailBlock onFail);
		bool IsThisFeatureAvailable(SubscriptionFeature feature);
		ShopSubscription FindNeededSubscription(SubscriptionFeature feature);
	}
}
