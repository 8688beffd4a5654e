/*
 * Callback contract for showing alerts about missing hard or soft currency and for taking a chest.
 * Each alert takes separate blocks to run on success, on failure, or on a combined soft-plus-hard
 * purchase.
 */
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;

namespace DrasaRa.Bathyscapher.Model.Alerting
{
    public interface IAlertingListener
    {
        void NotEnoughHardCurrency(CurrencyAmount needed, Block onSuccess, FailBlock onFail);
        void NotEnoughSoftCurrency(CurrencyAmount neededSoftCurrency, CurrencyAmount hardCost, Block onSuccess, Block onSoftPlusHardPurchase, FailBlock onFail);
        void TakeChest(IChest chest, Block onSuccess);
    }
}
