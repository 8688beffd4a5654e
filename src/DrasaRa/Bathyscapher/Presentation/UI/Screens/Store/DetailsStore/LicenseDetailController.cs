/*
 * Wires the licence stage's two buy buttons. UpdateViews fills both prices from the vessel for the
 * current Detail. A click asks the vessel to unlock that part by its Id, passing RequestUpdate as
 * the callback so the stage can refresh.
 */
using DrasaRa.Bathyscapher.Views.Buttons;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Store.DetailsStore
{
    /// <summary>
    /// Licence stage: the part's blueprint is bought for soft or hard currency.
    /// </summary>
    public class LicenseDetailController : BaseDetailController
    {
        [SerializeField] private CurrencyButton buySoftButton;
        [SerializeField] private CurrencyButton buyHardButton;

        public CurrencyButton BuySoftButton => buySoftButton;

        private void Awake()
        {
            // AddTo(this) ties both click subscriptions to this component, so they are disposed
            // when it is destroyed.
            buySoftButton.OnClickAsObservable().Subscribe(_ => BuyBySoftCurrency()).AddTo(this);
            buyHardButton.OnClickAsObservable().Subscribe(_ => BuyByHardCurrency()).AddTo(this);
        }

        public override void UpdateViews()
        {
            base.UpdateViews();
            // With no Detail, the buttons keep whatever amounts they last showed.
            if (Detail == null)
                return;

            var bathyscaphe = Module.Bathyscaphe;
            buySoftButton.Amount = bathyscaphe.GetUnlockSoftPriceForDetail(Detail);
            // Only the soft button is marked by whether the unlock is possible; the hard button
            // gets just its price.
            buySoftButton.IsPositive = Module.CanUnlockDetailBySoftCurrency(Detail);
            buyHardButton.Amount = bathyscaphe.GetUnlockHardPriceForDetail(Detail);
        }

        private void BuyBySoftCurrency()
        {
            if (Detail != null)
                Module.Bathyscaphe.UnlockDetailBySoftCurrency(Detail.Id, RequestUpdate);
        }

        private void BuyByHardCurrency()
        {
            if (Detail != null)
                Module.Bathyscaphe.UnlockDetailByHardCurrency(Detail.Id, RequestUpdate);
        }
    }
}
