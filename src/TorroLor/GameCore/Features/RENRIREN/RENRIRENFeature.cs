/*
 * Exposes the static RENRIREN backend through a Feature instance. Every property and every
 * purchase, file, locale and consent method forwards its arguments and callbacks unchanged to the
 * static member of the same name, so results and callbacks come straight from the backend.
 * InitProcess is the only member with its own logic: it starts the backend with the stored
 * configuration and turns the outcome into the feature's initialized state.
 */
using TorroLor.RENRIREN;
using TorroLor.RENRIREN.Modules.Purchasing;
using TorroLor.RENRIREN.Utils;
using SimpleJSON;
using System.Collections.Generic;

namespace TorroLor.GameCore.Features.RENRIREN
{
    /// <summary>
    /// Thin pass-through to the static RENRIREN backend for purchases, remote files, locale and privacy
    /// consent. Only startup goes through the feature's init flow.
    /// </summary>
    public sealed class RENRIRENFeature : Feature
    {
        /// <summary>
        /// Kept only so InitProcess can hand its Configuration to the backend when it starts.
        /// </summary>
        private RENRIRENFeatureConfig config;

        internal RENRIRENFeature(RENRIRENFeatureConfig config) : base(7, "RENRIREN Feature")
        {
            this.config = config;
        }

        /// <summary>
        /// These properties read the backend's static values on every access and cache nothing, so
        /// a caller always sees what the backend holds at that moment.
        /// </summary>
        public bool NeedForceUpdate => TorroLor.RENRIREN.RENRIREN.NeedForceUpdate;
        public bool RatingEnabled => TorroLor.RENRIREN.RENRIREN.RatingEnabled;
        public bool IsProduction => TorroLor.RENRIREN.RENRIREN.IsProduction;
        public long DayXTimestamp => TorroLor.RENRIREN.RENRIREN.DayXTimestamp;

        /// <summary>
        /// Calls the backend's method each time it is read rather than storing the locale.
        /// </summary>
        public string CurrentLocale => TorroLor.RENRIREN.RENRIREN.CurrentLocale();
        public string PathToFile(string fileName) =>
            TorroLor.RENRIREN.RENRIREN.PathToFile(fileName);

        public void InitializePurchases(PurchaseRENRIRENItem[] purchaseItems, Block onSuccess = null, FailBlock onFail = null) =>
            TorroLor.RENRIREN.RENRIREN.InitializePurchases(purchaseItems, onSuccess, onFail);
        public void SetGlobalValidationObserver(PurchasesGlobalBlock onSuccess = null, PurchasesGlobalBlock onCancel = null, PurchasesGlobalBlock onFail = null) =>
            TorroLor.RENRIREN.RENRIREN.SetGlobalValidationObserver(onSuccess, onCancel, onFail);
        public void GetPurchaseItemsPrices(PurchaseItemBlock onSuccess = null, FailBlock onFail = null) =>
            TorroLor.RENRIREN.RENRIREN.GetPurchaseItemsPrices(onSuccess, onFail);
        public void BuyProduct(PurchaseRENRIRENItem purchaseItems, Block<PurchaseAnswer> onSuccess = null, Block onCancel = null, FailBlock onFail = null) =>
            TorroLor.RENRIREN.RENRIREN.BuyProduct(purchaseItems, onSuccess, onCancel, onFail);
        /// <summary>
        /// Only the pending callback is exposed here; the backend's second callback argument is
        /// always passed as null.
        /// </summary>
        public void ProcessPendingProducts(PurchasesGlobalBlock onPending) => TorroLor.RENRIREN.RENRIREN.ProcessPendingProducts(onPending, null);
        public void RestorePurchases(Block onSuccess, FailBlock onFail) => TorroLor.RENRIREN.RENRIREN.RestorePurchases(onSuccess, onFail);
        public void ValidatePurchase(PurchaseRENRIRENItem purchaseItem, FailBlock onFail) => TorroLor.RENRIREN.RENRIREN.ValidatePurchase(purchaseItem, onFail);
        public void CheckPurchaseIsActive(PurchaseRENRIRENItem purchaseItem, Block<bool> onFinish) =>
            TorroLor.RENRIREN.RENRIREN.CheckPurchaseIsActive(purchaseItem, onFinish);
        public void CheckForActiveSubscriptions(string playerId, Block<List<string>> onSuccess, FailBlock onFail) =>
            TorroLor.RENRIREN.RENRIREN.CheckForActiveSubscriptions(playerId, onSuccess, onFail);
        public void SubscribeForBonusData(Block<JSONNode> dataCallback) =>
            TorroLor.RENRIREN.RENRIREN.SubscribeForBonusData(dataCallback);
        public void SignUpPrivacyPolicy(string playerId, string countryCode, Block<GDPRStatus> onSuccess, FailBlock onFail) =>
            TorroLor.RENRIREN.RENRIREN.SignUpPrivacyPolicy(playerId, countryCode, onSuccess, onFail);

        /// <summary>
        /// Completes asynchronously through the callbacks given to Start. The initialized state is
        /// set before the caller's callback runs, so an onSuccess or onFail handler already sees
        /// the feature as initialized or not.
        /// </summary>
        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            TorroLor.RENRIREN.RENRIREN.Start(config.Configuration, 
                () =>
                {
                    Initialized();
                    DelegateUtils.SafeInvoke(onSuccess);
                }, 
                (code, message) =>
                {
                    NotInitialized();
                    // The enum code is cast to int for the fail block, and the message is prefixed
                    // with the code's name: a code named X with message "m" becomes "X: m".
                    DelegateUtils.SafeInvoke(onFail, (int)code, $"{code}: {message}");
                });
        }
    }
}
