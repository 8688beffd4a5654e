using TorroLor.RENRIREN.General;
using SimpleJSON;
using System.Collections.Generic;
using TorroLor.RENRIREN.Modules.Purchasing;
using TorroLor.RENRIREN.Utils;

namespace TorroLor.RENRIREN
{
    /// <summary>
    /// Utility class for the RENRIREN.
    /// </summary>
    public static class RENRIREN
    {
        /// <summary>
        /// Indicates if the RENRIREN was started
        /// </summary>
        public static bool IsStarted
        {
            // IsStarted becomes true once the manager's state holds an API key. Most members below
            // check it before touching the manager.
            get { return Manager.Instance.State.ApiKey != null; }
        }

        /// <summary>
        /// Starts the RENRIREN manager
        /// </summary>
        /// <param name="configuration">Configuration for the RENRIREN</param>
        /// <param name="onSuccess">On success block</param>
        /// <param name="onFail">On fail block</param>
        public static void Start(Configuration configuration, Block onSuccess = null, FailBlock onFail = null)
        {
            // Both checks return before the manager is touched, so a rejected Start changes no
            // manager state.
            if (configuration == null)
            {
                Common.SafeInvoke(onFail, FailCode.ConfigurationNotProvided, "There is no configuration provided at.");
                
                return;
            }

            // Verbose logging is applied before the API key check, so a start that fails for a
            // missing key still uses the configured logging.
            Logger.Verbose = configuration.VerboseLogging;

            // Only a null key is rejected here.
            if (configuration.ApiKey == null)
            {
                Common.SafeInvoke(onFail, FailCode.ApiKeyNotProvided, "There is no apiKey provided at.");

                return;
            }
            
            // Past this point Start reports nothing itself: onSuccess and onFail go to the version
            // check.
            var manager = Manager.Instance;

            // Starting and setting the configuration
            manager.Start(configuration);

            manager.FilesModule.UpdateRuntimeReplaceAllowed(true);

            // Sending version check request
            manager.VersionCheck(onSuccess, onFail);
        }

        /// <summary>
        /// Returns the current language of the platform.
        /// </summary>
        /// <returns>Platform Locale</returns>
        public static string CurrentLocale()
        {
            // Not guarded by IsStarted, unlike most members here. It reads the manager's state
            // directly.
            return Manager.Instance.State.CurrentLocale;
        }

        /// <summary>
        /// Returns the version of RENRIREN.
        /// </summary>
        /// <returns>Current version.</returns>
        public static string VersionString()
        {
            // The version comes from the configuration stored in the manager's state, not from a
            // constant.
            return Common.Version;
        }

        #region Files

        /// <summary>
        /// Path to the file by name
        /// </summary>
        /// <param name="fileName">File name</param>
        public static string PathToFile(string fileName)
        {
            // Returns null before start instead of reporting a failure.
            if (!IsStarted)
            {
                return null;
            }

            return Manager.Instance.FilesState.GetFilePath(fileName);
        }

        #endregion

        #region Purchases

        /// <summary>
        /// Sets the purchase items to verify.
        /// </summary>
        /// <param name="purchaseItems">Purchase item.</param>
        public static void InitializePurchases(PurchaseRENRIRENItem[] purchaseItems, Block onSuccess = null, FailBlock onFail = null)
        {
            // Members that take an onFail report NotInitializedProperly through NotStartedError
            // when not started.
            if (!IsStarted)
            {
                NotStartedError(onFail);
                return;
            }
            
            Manager.Instance.PurchasesModule.Initialize(purchaseItems, onSuccess, onFail);
        }

        /// <summary>
        /// Sets the global validation observer.
        /// </summary>
        /// <param name="onSuccess">On success block.</param>
        /// <param name="onCancel">On cancel block.</param>
        /// <param name="onFail">On fail block.</param>
        public static void SetGlobalValidationObserver(PurchasesGlobalBlock onSuccess = null, PurchasesGlobalBlock onCancel = null, PurchasesGlobalBlock onFail = null)
        {
            if (!IsStarted)
            {
                // Ignored before start, with no callback invoked. An observer passed too early is
                // not kept, so it must be set again after Start.
                return;
            }

            Manager.Instance.PurchasesModule.SetGlobalValidationObserver(onSuccess, onCancel, onFail);
        }
        
        /// <summary>
        /// Gets the info about purchase items
        /// </summary>
        public static void GetPurchaseItemsPrices(PurchaseItemBlock onSuccess = null, FailBlock  onFail = null)
        {
            if (!IsStarted)
            {
                NotStartedError(onFail);
                return;
            }

            Manager.Instance.PurchasesModule.GetProductsInfo(onSuccess, onFail);
        }

        /// <summary>
        /// Purchases the item.
        /// </summary>
        /// <param name="purchaseItems">Purchase item to buy.</param>
        /// <param name="onSuccess">On success block.</param>
        /// <param name="onCancel">On cancel block.</param>
        /// <param name="onFail">On fail block.</param>
        public static void BuyProduct(PurchaseRENRIRENItem purchaseItems, Block<PurchaseAnswer> onSuccess = null, Block onCancel = null, FailBlock onFail = null)
        {
            if (!IsStarted)
            {
                NotStartedError(onFail);
                return;
            }
            
            Manager.Instance.PurchasesModule.PurchaseItem(purchaseItems, onSuccess, onCancel, onFail);
        }

        /// <summary>
        /// Retries to validate all purchases which were not validated by reasons except fail codes <c>FailCode.UnrecognizedTransaction</c>, <c>FailCode.AlreadyProcessedTransaction</c> and <c>FailCode.WrongPlayer</c>
        /// </summary>
        /// <param name="onPending">On products processed.</param>
        /// <param name="onFail">On fail block.</param>
        public static void ProcessPendingProducts(PurchasesGlobalBlock onPending, FailBlock onFail = null)
        {
            if (!IsStarted)
            {
                NotStartedError(onFail);
                return;
            }
            
            // onFail is used only for the not-started case. It is not passed to the purchases
            // module.
            Manager.Instance.PurchasesModule.ProcessPendingProducts(onPending);
        }

        /// <summary>
        /// Restore all purchases.
        /// </summary>
        /// <param name="onSuccess">On successful restore.</param>
        /// <param name="onFail">On failed restore.</param>
        public static void RestorePurchases(Block onSuccess, FailBlock onFail)
        {
            if (!IsStarted)
            {
                NotStartedError(onFail);
                return;
            }

            Manager.Instance.PurchasesModule.RestorePurchases(onSuccess, onFail);
        }

        /// <summary>
        /// Validates the purchase with a specified purchase item
        /// </summary>
        /// <param name="purchaseItem">Purchase item to check the purchase for.</param>
        /// <param name="onFail">On fail block.</param>
        public static void ValidatePurchase(PurchaseRENRIRENItem purchaseItem, FailBlock onFail)
        {
            if (!IsStarted)
            {
                // Returns before start without calling onFail.
                return;
            }

            Manager.Instance.PurchasesModule.ValidatePurchase(purchaseItem, onFail);
        }

        /// <summary>
        /// Checks the purchase is active async.
        /// </summary>
        /// <param name="purchaseItem">Purchase item which purchase is needed to be checked.</param>
        /// <param name="onFinish">On finish callback.</param>
        public static void CheckPurchaseIsActive(PurchaseRENRIRENItem purchaseItem, Block<bool> onFinish)
        {
            if (!IsStarted)
            {
                // onFinish is not invoked when not started.
                return;
            }

            Manager.Instance.PurchasesModule.CheckPurchaseIsActive(purchaseItem, onFinish);
        }

        #endregion

        /// <summary>
        /// Sends a request for getting the actual list of active subscriptions for a player.
        /// </summary>
        /// <param name="playerId">Player unique identifier.</param>
        /// <param name="onSuccess">On success block.</param>
        /// <param name="onFail">On fail block.</param>
        public static void CheckForActiveSubscriptions(string playerId, Block<List<string>> onSuccess, FailBlock onFail)
        {
            if (!IsStarted)
            {
                // Neither callback is invoked when not started.
                return;
            }

            Manager.Instance.PurchasesModule.CheckForActiveSubscriptions(playerId, onSuccess, onFail);
        }

        /// <summary>
        /// Subscribes for RENRIREN's bonus data. The data form depends on the current placement.
        /// </summary>
        /// <param name="dataCallback">Data callback.</param>
        public static void SubscribeForBonusData(Block<JSONNode> dataCallback)
        {
            if (!IsStarted)
            {
                return;
            }
            
            // Only one bonus data callback is held, so subscribing replaces any earlier one.
            Manager.Instance.BonusDataCallback = dataCallback;
        }

        /// <summary>
        /// Unsubscribe from the bonus data from RENRIREN campaigns. Bonus data will be discarded after this call.
        /// </summary>
        public static void UnsubscribeForBonusData()
        {
            if (!IsStarted)
            {
                return;
            }

            // Clearing the callback means bonus data is discarded, as the summary states.
            Manager.Instance.BonusDataCallback = null;
        }

        /// <summary>
        /// Checking the privacy policy from a player
        /// </summary>
        /// <param name="playerId">string player id</param>
        /// <param name="countryCode">string country code</param>
        /// <param name="onSuccess">onSuccess response</param>
        /// <param name="onFail">onFail response</param>
        public static void SignUpPrivacyPolicy(string playerId, string countryCode, Block<GDPRStatus> onSuccess, FailBlock onFail)
        {
            if (!IsStarted)
            {
                // Neither callback is invoked when not started.
                return;
            }
            
            Manager.Instance.SignUpPrivacyPolicy(playerId, countryCode, onSuccess, onFail);
        }

        #region RENRIRENState

        /// <summary>
        /// Accessor for <c>NeedForceUpdate</c>
        /// </summary>
        public static bool NeedForceUpdate
        {
            get
            {
                // State accessors return false or 0 before start instead of reading state.
                if (!IsStarted)
                {
                    return false;
                }
                
                return Manager.Instance.State.NeedForceUpdate;
            }
        }

        /// <summary>
        /// Accessor for <c>RatingEnabled</c>
        /// </summary>
        public static bool RatingEnabled
        {
            get
            {
                if (!IsStarted)
                {
                    return false;
                }
                return Manager.Instance.State.RatingEnabled;
            }
        }

        /// <summary>
        /// Accessor for <c>IsProduction</c>
        /// </summary>
        public static bool IsProduction
        {
            get
            {
                if (!IsStarted)
                {
                    return false;
                }
                
                return Manager.Instance.State.IsProduction;
            }
        }

        /// <summary>
        /// Accessor for <c>DayXTimestamp</c>
        /// </summary>
        public static long DayXTimestamp
        {
            get
            {
                if (!IsStarted)
                {
                    return 0;
                }
                
                return Manager.Instance.State.DayXTimestamp;
            }
        }
    
        /// <summary>
        /// Common not started error
        /// </summary>
        /// <param name="onFail">On fail block</param>
        private static void NotStartedError(FailBlock onFail)
        {
            // nameof keeps the message in step with renames. It reads "RENRIREN is not started
            // yet. Call Start() before any other RENRIREN calls."
            Common.SafeInvoke(onFail,
                FailCode.NotInitializedProperly,
                $"{nameof(RENRIREN)} is not started yet. Call {nameof(Start)}() before any other RENRIREN calls.");
        }
        #endregion
    }
}
