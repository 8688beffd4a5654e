/*
 * Requests not-enough-currency alerts and chest taking. Its methods match the alerting listener's,
 * with purchase, combined-purchase and failure callbacks.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;

namespace DrasaRa.Bathyscapher.Model.Core.Providing
{
    public interface IAlertingProvider
    {
        void RequestNotEnoughHardCurrencyAlert(CurrencyAmount neededHardCurrency, Block onPurchase, FailBlock onFail);
        void RequestNotEnoughSoftCurrencyAlert(CurrencyAmount needeSoftCurrency, CurrencyAmount hardCost, Block onPurchase, Block onSoftPlusHardPurchase, FailBlock onFail);
        void TakeChest(IChest chest, Block onSuccess);
    }
}
