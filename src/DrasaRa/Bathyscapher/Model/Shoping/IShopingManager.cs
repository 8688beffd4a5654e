/*
 * Shop manager contract over IShopingState: it checks and spends soft and hard currency, prices
 * shop items and restores purchases. Spending, buying and restoring return void and hand their
 * outcome to Block or FailBlock callbacks rather than return values.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using UnityEngine.Purchasing;

namespace DrasaRa.Bathyscapher.Model.Shoping
{
    public interface IShopingManager
    {
        IShopingState State { get; }
		bool CanSpendSoftCurrency(CurrencyAmount currency);
		bool CanSpendHardCurrency(CurrencyAmount currency);
		CurrencyAmount CalculateActualReward(ShopItem shopItem);
		CurrencyAmount CalculateAmountOfSoftCurrencyPerHardCurrency(ShopItem shopItem);
		/// <summary>
		/// Charges neededSoft and hardCost together, and the outcome is delivered through onSuccess
		/// or onFail.
		/// </summary>
		void SpendSoftPlusHard(CurrencyAmount neededSoft, CurrencyAmount hardCost, Block onSuccess, FailBlock onFail);
		void BuyShopItem(ShopItem shopItem, Block onSuccess, Block onCancel, FailBlock onFail, bool fromAlert = false);
		ShopItem FindShopItemById(int id);
		string SubscriptionId { get; }
		ShopingManager.Base BaseData { get; }

		CurrencyAmount CalculateHardPriceForLacksSoft(CurrencyAmount neededCurrency, CurrencyAmount hardCost);

		void RestorePurchases(Block onSuccess, FailBlock onFail);
	}
}
