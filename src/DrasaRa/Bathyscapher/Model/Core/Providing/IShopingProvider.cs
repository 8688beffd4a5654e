/*
 * Wallet and store operations. It reads current soft and hard currency and the chest key count,
 * and it adds or spends currencies, chest keys and repair kits. It also starts purchases of shop
 * items or subscriptions. Spending and buying report their outcome through success, cancel and
 * fail blocks, so follow-up work belongs inside those blocks rather than after the call returns.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Shop;
using DrasaRa.Bathyscapher.Model.Shoping;

namespace DrasaRa.Bathyscapher.Model.Core.Providing
{
    public interface IShopingProvider
    {
        long ChestKeyCount { get; }
        CurrencyAmount CurrentSoftCurrency { get; }
        CurrencyAmount CurrentHardCurrency { get; }
        string SubscriptionId { get; }
        ISubscriptionModule SubscriptionModule { get; }

        void AddSoftCurrency(CurrencyAmount currency);
        void AddHardCurrency(CurrencyAmount currency);
        void AddChestKey(long count);
        void AddRepairKits(long count);

        void SpendRepairKits(long count, Block onSuccess = null, FailBlock onFail = null);

        /// <summary>
        /// These two overloads start a purchase from either an item id or an item object. The
        /// fromAlert flag is false unless the caller sets it.
        /// </summary>
        void BuyShopItem(int shopItemId, Block onSuccess, Block onCancel, FailBlock onFail, bool fromAlert = false);
        void BuyShopItem(ShopItem shopItem, Block onSuccess, Block onCancel, FailBlock onFail, bool fromAlert = false);
        void BuySubscription(ShopSubscription subscription, Block onSuccess, Block onCancel, FailBlock onFail);

        void SpendSoftCurrency(CurrencyAmount currency, Block onSuccess = null, FailBlock onFail = null);
        /// <summary>
        /// This overload spends a soft amount together with a hard currency amount in a single
        /// call.
        /// </summary>
        void SpendSoftCurrency(CurrencyAmount softCurrency, CurrencyAmount hardCurrency, Block onSuccess = null, FailBlock onFail = null);
        void SpendHardCurrency(CurrencyAmount currency, Block onSuccess = null, FailBlock onFail = null);
        void SpendChestKey(long count, Block onSuccess = null, FailBlock onFail = null);
        void EnableSale(float salePower, long saleTime);
        void MultiplySoftCurrency(float percentages);

        ShopItem FindShopItemByIapName(string iapName);
    }
}
