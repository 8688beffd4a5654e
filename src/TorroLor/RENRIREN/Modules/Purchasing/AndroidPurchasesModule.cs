/*
 * Connects the shared purchase API to a native Android resolver object that it gets from the
 * current Unity activity. Initialize builds ShopItem proxies and passes them, with a
 * PurchaseListener, to the resolver's init, and the resolver then calls back into ProcessPurchase,
 * PurchaseFailed and PurchaseCanceled. Each purchase request registers a PurchaseItemHandler, and
 * callbacks find it again by the in-app id. A product that arrives with no handler goes to the
 * pending handler or waits in pendingItems. A stored purchase passes Java-side signature
 * validation, then server validation, then confirmation for non-consumables, before success is
 * reported. Initialize must run first, because most methods call resolver directly.
 */
using System;
using System.Collections.Generic;
using TorroLor.RENRIREN.Modules.Purchasing.AndroidNative;
using TorroLor.RENRIREN.Modules.Purchasing.RemoteValidation;
using TorroLor.RENRIREN.Networking;
using TorroLor.RENRIREN.Security;
using SimpleJSON;
using UnityEngine;
using TorroLor.RENRIREN.Utils;

namespace TorroLor.RENRIREN.Modules.Purchasing
{
    internal sealed partial class AndroidPurchasesModule : PurchasesModule
    {
        /// <summary>
        /// Proxy for the Java purchase-processor interface. AndroidJavaProxy dispatches Java calls
        /// by method name, so these lowercase names must match that interface exactly.
        /// </summary>
        private class PurchaseListener: AndroidJavaProxy
        {
            private readonly AndroidPurchasesModule androidPurchasesModule;

            public PurchaseListener(AndroidPurchasesModule androidPurchasesModule) : base("mobi.torrolor.unity.purchase.IPurchaseProcessor")
            {
                this.androidPurchasesModule = androidPurchasesModule;
            }

            /// <summary>
            /// Copies the Java product into a managed Product before handing it to the module.
            /// </summary>
            private void processPurchase(AndroidJavaObject jProduct)
            {
                Product product = jProduct != null ? new Product(jProduct) : null;
                androidPurchasesModule.ProcessPurchase(product);
            }

            private void purchaseFailed(string inAppId, string errorMessage)
            {
                androidPurchasesModule.PurchaseFailed(inAppId, errorMessage);
            }

            private void purchaseCanceled(string inAppId)
            {
                androidPurchasesModule.PurchaseCanceled(inAppId);
            }
        }

        /* Fields */
        private AndroidJavaObject resolver;
        /// <summary>
        /// Filled once by CreateShopItemsArray during Initialize. These are the same proxy objects
        /// given to Java, so a lookup here returns the item the resolver knows.
        /// </summary>
        private List<ShopItem> allShopItems = new List<ShopItem>();
        /// <summary>
        /// Holds products that arrived before ProcessPendingProducts registered a handler. They are
        /// replayed and cleared there.
        /// </summary>
        private List<Product> pendingItems = new List<Product>();

#region Properties and Init
        internal AndroidPurchasesModule(INetworkBehaviour networkBehaviour, JSONNode data = null)
            : base(networkBehaviour, data)
        {}

        /// <summary>
        /// Builds a new list on every read by asking the resolver for its Java List and reading
        /// getSku from each element. It returns an empty list when Java returns null, so callers
        /// never see null from here.
        /// </summary>
        private List<string> ActiveSubscriptions
        {
            get
            {
                var result = new List<string>();

                AndroidJavaObject jList = resolver.Call<AndroidJavaObject>("getActiveSubscriptions");
                if (jList != null)
                {
                    int size = jList.Call<int>("size");
                    for (int i = 0; i < size; i++)
                    {
                        string id = jList.Call<AndroidJavaObject>("get", i).Call<string>("getSku");
                        result.Add(id);
                    }

                    // Releases the JNI reference for the Java list once all ids are copied out.
                    jList.Dispose();
                }

                return result;
            }
        }

        /// <summary>
        /// The resolver is assigned synchronously in Initialize, but native init finishes later.
        /// During that gap, resolver is non-null while this still reports false.
        /// </summary>
        internal override bool Initialized => resolver != null && resolver.Call<bool>("isInitiated");

        internal override void Initialize(PurchaseRENRIRENItem[] purchases, Block onSuccess, FailBlock onFail)
        {
            // After a resolver has been obtained, a second call returns without invoking onSuccess
            // or onFail, even if the first init is still running or has failed.
            if (resolver != null)
            {
                return;
            }

            Logger.LogMessage("Initializing Android Purchases module...");
            // Must be set before CreateShopItemsArray, which reads the items back from state.
            state.CurrentPurchaseItems = purchases;

            // Get resolver
            using (AndroidJavaClass jUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject jActivity = jUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                // The activity itself must expose getPurchaseResolver; the resolver comes from it
                // rather than from a static class.
                resolver = jActivity.Call<AndroidJavaObject>("getPurchaseResolver");
            }

            // Prepare shop items
            AndroidJavaObject jInAppIdsArray = CreateShopItemsArray();

            // Init purchase module
            AndroidJavaRunnable onSuccessRunnable = new AndroidJavaRunnable(() =>
            {
                Logger.LogMessage("Purchases module initialized.");
                DelegateUtils.SafeInvoke(onSuccess);
            });

            AndroidJavaRunnable onFailRunnable = new AndroidJavaRunnable(() =>
            {
                string errorMessage = "Native purchases initialization failed.";
                Logger.LogMessage(errorMessage);
                Common.SafeInvoke(onFail, FailCode.PurchasesModuleNotInitialized, errorMessage);
            });

            // Arguments are, in order: the shop item array, the listener for purchase callbacks,
            // the key from KeyGenerator, and the two runnables that report how native init ended.
            resolver.Call("init", jInAppIdsArray, new PurchaseListener(this), KeyGenerator.GetKey(), onSuccessRunnable, onFailRunnable);
        }
#endregion

        /// <summary>
        /// The base call sets pendingProductsHandler first. The queued products are then replayed
        /// by id and the queue cleared, so any later product goes straight to the handler through
        /// StorePendingProduct.
        /// </summary>
        internal override void ProcessPendingProducts(PurchasesGlobalBlock onPending)
        {
            base.ProcessPendingProducts(onPending);

            foreach (var product in pendingItems)
            {
                pendingProductsHandler.CallPending(product.inAppId);
            }

            pendingItems.Clear();
        }
        
        /// <summary>
        /// Re-runs storage and validation for an owned product. The registered handler has no
        /// callbacks, so the outcome reaches only globalHandler and the stored record. onFail is
        /// used only for the two lookup failures below.
        /// </summary>
        internal override void ValidatePurchase(PurchaseRENRIRENItem purchaseItem, FailBlock onFail)
        {
            // Check if ShopItem with inAppId exists
            ShopItem shopItem = GetShopItemWithId(purchaseItem?.PlatformInAppName);
            if (shopItem == null)
            {
                Common.SafeInvoke(onFail, FailCode.FailedPurchaseValidation, "There is no ShopItem with the same product_id");
                return;
            }

            AndroidJavaObject jOptionalProduct = resolver.Call<AndroidJavaObject>("getProductForShopItem", shopItem);
            if (jOptionalProduct == null)
            {
                Common.SafeInvoke(onFail, FailCode.FailedPurchaseValidation, "There is no Product with the same product_id");
                return;
            }

            // At this point we know id, purchase data and signature of this purchase
            Product product = new Product(jOptionalProduct);
            // Product has already copied its strings. Its purchase field holds the separate object
            // returned by getPurchase, which is not disposed here.
            jOptionalProduct.Dispose();

            PurchaseItemHandler purchaseHandler = new PurchaseItemHandler(purchaseItem, null, null, null);
            // Registered before StorePurchase so that ProcessRemoteValidation can read the
            // handler's Item for this id.
            purchaseHandlers.Add(purchaseHandler);
            StorePurchase(product);
        }

        /// <summary>
        /// playerId and onFail are not used. Success is always reported with the current list,
        /// which may be empty.
        /// </summary>
        internal override void CheckForActiveSubscriptions(string playerId, Block<List<string>> onSuccess, FailBlock onFail)
        {
            var activeSubscrs = ActiveSubscriptions;
            if (activeSubscrs != null)
            {
                foreach (var item in activeSubscrs)
                {
                    Logger.LogMessage($"Active subscription found: {item}");
                }
            }

            DelegateUtils.SafeInvoke(onSuccess, activeSubscrs);
        }

        // Google Play hands owned purchases back through the listener on init, so nothing is left to restore.
        internal override void RestorePurchases(Block onSuccess, FailBlock onFail) => DelegateUtils.SafeInvoke(onSuccess);

        /// <summary>
        /// Reports true only when a stored record exists for the platform id and is active. A
        /// missing record gives false.
        /// </summary>
        internal override void CheckPurchaseIsActive(PurchaseRENRIRENItem purchaseItem, Block<bool> onFinish) =>
            DelegateUtils.SafeInvoke(onFinish, state.GetStoredPurchase(purchaseItem.PlatformInAppName)?.IsActive == true);

        /// <summary>
        /// The success runnable returns state.CurrentPurchaseItems. These are the items that the
        /// ShopItem proxies wrap, so metadata pushed by the native side through ShopItem.update is
        /// read from them.
        /// </summary>
        protected override void InvokeGetProductsInfo(PurchaseItemBlock onSuccess, FailBlock onFail)
        {
            AndroidJavaRunnable onSuccessRunnable = new AndroidJavaRunnable(() =>
            {
                Common.SafeInvoke(onSuccess, state.CurrentPurchaseItems);
            });

            AndroidJavaRunnable onFailRunnable = new AndroidJavaRunnable(() =>
            {
                Common.SafeInvoke(onFail, FailCode.PurchasePriceUpdateFailed, "Purchase update failed");
            });

            resolver.Call("getProductsInfo", onSuccessRunnable, onFailRunnable);
        }

        /// <summary>
        /// The handler is added before the native call so that listener callbacks can find it by
        /// id. If two requests share an id, GetPurchaseHandler returns the earlier handler.
        /// </summary>
        protected override void InvokePurchaseItem(PurchaseRENRIRENItem purchaseItem, Block<PurchaseAnswer> onSuccess, Block onCancel, FailBlock onFail)
        {
            // Check if shop item with inAppId exists
            ShopItem shopItem = GetShopItemWithId(purchaseItem.PlatformInAppName);
            if (shopItem == null)
            {
                Common.SafeInvoke(onFail, FailCode.FailedPurchase, "There is no active and available product with: " + purchaseItem.IapName);
                return;
            }

            // Add handler
            PurchaseItemHandler purchaseHandler = new PurchaseItemHandler(purchaseItem, onSuccess, onCancel, onFail);
            purchaseHandlers.Add(purchaseHandler);

            // Call native
            if (purchaseItem.Type == ProductType.Subscription)
            {
                UpdateSubscription(shopItem);
            }
            else
            {
                InitiatePurchaseInApp(shopItem);
            }
        }

        private void UpdateSubscription(ShopItem item)
        {
            InitiatePurchaseSubscription(item.Item.PlatformInAppName, ActiveSubscriptions);
        }

        private void InitiatePurchaseInApp(ShopItem item)
        {
            resolver.Call("purchaseInApp", item);
        }

        private void InitiatePurchaseSubscription(string subId, List<string> oldSubIds)
        {
            // ActiveSubscriptions never returns null, so on this path an array is always built,
            // possibly with length zero.
            AndroidJavaObject jOldSubIds = oldSubIds == null ? null : CreateJavaStringArray(oldSubIds);
            resolver.Call("purchaseSubscription", jOldSubIds, subId);
        }
        
        /// <summary>
        /// If no handler matches the id, the product was not started by InvokePurchaseItem or
        /// ValidatePurchase. It is then reported as pending instead of being validated.
        /// </summary>
        private void ProcessPurchase(Product product)
        {
            string id = product.inAppId;
            Logger.LogMessage($"Processing purchase: {id}");

            PurchaseItemHandler purchaseHandler = GetPurchaseHandler(id);
            if (purchaseHandler == null)
            {
                StorePendingProduct(product);
            }
            else
            {
                StorePurchase(product);
            }
        }

        /// <summary>
        /// The handler is not removed here, unlike in PurchaseCanceled, so it stays in
        /// purchaseHandlers after the failure callbacks.
        /// </summary>
        private void PurchaseFailed(string inAppId, string errorMessage)
        {
            Logger.LogMessage($"Purchase failed: {inAppId}; Message: {errorMessage}");

            PurchaseItemHandler purchaseHandler = GetPurchaseHandler(inAppId);
            
            globalHandler?.CallFail(inAppId, FailCode.FailedPurchase, $"Failed with reason: {errorMessage}");

            purchaseHandler?.CallFail(errorMessage);
        }

        private void PurchaseCanceled(string inAppId)
        {
            Logger.LogMessage($"Purchase canceled: {inAppId}");

            PurchaseItemHandler purchaseHandler = GetPurchaseHandler(inAppId);

            globalHandler?.CallCancel(inAppId);
            purchaseHandler?.CallCancel();

            // Removing a null handler is a no-op for List<T>.Remove.
            purchaseHandlers.Remove(purchaseHandler);
        }

        /// <summary>
        /// Pending products are neither validated nor confirmed here. Only their id is passed on,
        /// either now or later when ProcessPendingProducts runs.
        /// </summary>
        private void StorePendingProduct(Product product)
        {
            Logger.LogMessage("Need to process pending iap: " + product.inAppId);
            if (pendingProductsHandler != null)
            {
                pendingProductsHandler.CallPending(product.inAppId);
            }
            else
            {
                pendingItems.Add(product);
            }
        }

        /// <summary>
        /// Reuses an existing stored record for the id. Without one, only a non-consumable gets a
        /// record added to state. For other types, newPurchase is a local object never added to
        /// state, so later MakeValidated calls through GetStoredPurchase find nothing for them.
        /// </summary>
        private void StorePurchase(Product product)
        {
            Logger.LogMessage("Storing purchase...");

            StoredPurchase newPurchase = new StoredPurchase(product.inAppId);
            StoredPurchase oldPurchase = state.GetStoredPurchase(newPurchase.IapId);

            if (oldPurchase != null)
            {
                newPurchase = oldPurchase;
            } 
            else if (product.productType == ProductType.NonConsumable)
            {
                state.StoredPurchases.Add(newPurchase);
            }

            // Direct success and validated success both end up in SuccessPurchaseValidation
            // through this handler, so confirmation happens on both paths.
            PurchasesValidationHandler validationHandler = new PurchasesValidationHandler(() =>
            {
                Logger.LogMessage("Storing: success validation.");
                SuccessPurchaseValidation(product);
            }, (errorCode, message) =>
            {
                Logger.LogError(errorCode, "Storing: failed validation.");
                FailedPurchaseValidation(product);
            });

            // Validation runs unless the stored record passed it and does not yet ask for it again;
            // otherwise the success path runs directly, including confirmation.
            if (newPurchase.IsNeedValidation || !newPurchase.IsActive)
            {
                ProcessLocalValidation(product, validationHandler);
            }
            else
            {
                Logger.LogMessage("Storing: isNeedValidation == false");
                validationHandler.CallSuccess();
            }
        }

        /// <summary>
        /// Confirmation runs only after validation passed. If it returns false, the purchase is
        /// reported as a validation failure. The handler is removed in both branches, and on
        /// success the answer carries the signature and raw JSON.
        /// </summary>
        private void SuccessPurchaseValidation(Product product)
        {
            // Get the handler
            PurchaseItemHandler purchaseHandler = GetPurchaseHandler(product.inAppId);

            //If previous operations completed without any error, we need to confirm pending purchase for NonConsumables
            bool confirmed = ConfirmPendingPurchase(product);

            // Validation was successful
            if (confirmed) // Success
            {
                globalHandler?.CallSuccess(product.inAppId);
                AndroidPurchaseAnswer answer = new AndroidPurchaseAnswer(product.signature, product.json);
                purchaseHandler?.CallSuccess(answer);
            }
            else // failed
            {
                globalHandler?.CallFail(product.inAppId, FailCode.FailedPurchaseValidation, $"Product {product.inAppId} not confirmed");
                purchaseHandler?.CallFail(FailCode.FailedPurchaseValidation);
            }
            purchaseHandlers.Remove(purchaseHandler);
        }

        /// <summary>
        /// Runs for local, missing-data, network and server failures alike. On most of those paths
        /// MakeValidated(false) has already been called, so the call here repeats it.
        /// </summary>
        private void FailedPurchaseValidation(Product product)
        {
            // Get the handler
            StoredPurchase purchase = state.GetStoredPurchase(product.inAppId);
            purchase?.MakeValidated(false);

            PurchaseItemHandler purchaseHandler = GetPurchaseHandler(product.inAppId);

            globalHandler?.CallFail(product.inAppId, FailCode.FailedPurchaseValidation, "Purchase failed. Can't pass remote verification");

            if (purchaseHandler != null)
            {
                purchaseHandler.CallFail(FailCode.FailedPurchaseValidation);
                purchaseHandlers.Remove(purchaseHandler);
            }
        }

        /// <summary>
        /// Remote validation starts only when the resolver accepts the signature for the JSON. A
        /// local rejection marks the record and fails without any network call.
        /// </summary>
        private void ProcessLocalValidation(Product product, PurchasesValidationHandler validationHandler)
        {
            bool isSuccess = true;

            isSuccess = resolver.Call<bool>("validatePurchase", product.signature, product.json);

            if (isSuccess)
            {
                Logger.LogMessage("Purchase local validation passed.");
                ProcessRemoteValidation(product, validationHandler);
            }
            else
            {
                Logger.LogMessage("Purchase local validation failed.");

                StoredPurchase purchase = state.GetStoredPurchase(product.inAppId);
                purchase?.MakeValidated(false);

                validationHandler?.CallFail("Local validation failed.");
            }
        }

        /// <summary>
        /// A handler must be registered for this product's id, because its Item is needed to build
        /// PurchaseValidationAndroid.
        /// </summary>
        private void ProcessRemoteValidation(Product product, PurchasesValidationHandler validationHandler)
        {
            PurchaseItemHandler purchaseHandler = GetPurchaseHandler(product.inAppId);
            StoredPurchase storedPurchase = state.GetStoredPurchase(product.inAppId);

            Logger.LogMessage("Processing Android remote validation...");
            PurchaseValidationAndroid validationInfo = new PurchaseValidationAndroid(product, purchaseHandler.Item);

            // If the request lacks required data, validation fails here and no network request is
            // made.
            if (!validationInfo.EnoughData)
            {
                Logger.LogMessage("Can't start validating. Not enough information provided.");
                storedPurchase?.MakeValidated(false);
                validationHandler?.CallFail("Not enough information provided.");
                return;
            }

            // Both the network error callback and the response check set the stored record's
            // validation state before notifying the handler.
            networkBehaviour.RequestAndroidPurchaseValidation(
                validationInfo,
                (JSONNode data) => CheckRemoteValidationData(product, validationInfo, data, validationHandler),
                (errorCode, message) =>
                {
                    Logger.LogError(errorCode, message);
                    storedPurchase?.MakeValidated(false);
                    validationHandler?.CallFail(message);
                }
            );
        }

        /// <summary>
        /// The server's out_key is checked against a string built from the verify flag, the product
        /// id and the device id, using the random key from the request. For verify true, id "gems"
        /// and device "d1", the string is "verifytruegemsd1". If the key is invalid, the result is
        /// failure whatever verify says. If it is valid, the result equals verify.
        /// </summary>
        private void CheckRemoteValidationData(Product product, PurchaseValidationInfo validationInfo, JSONNode data, PurchasesValidationHandler validationHandler)
        {
            bool isSuccess = true;    
            string responseKey = data["out_key"].Value;
            bool isVerified = data["verify"].AsBool;
            string verificationString = $"verify{(isVerified ? "true" : "false")}{product.inAppId}{validationInfo.DeviceId}";

            bool isServerKeyValid = Utils.Security.IsServerKeyValid(responseKey, verificationString, validationInfo.RandKey);
            if (!isServerKeyValid)
            {
                Logger.LogMessage("Remote verification failed because of a different keys.");
                isSuccess = false;
            }
            else
            {
                isSuccess = isVerified;
                Logger.LogMessage($"Remote server verified: {isVerified}");
            }

            StoredPurchase storedPurchase = state.GetStoredPurchase(product.inAppId);
            storedPurchase?.MakeValidated(isSuccess);

            if (isSuccess)
            {
                Logger.LogMessage("Remote validation passed.");
                validationHandler?.CallSuccess();
            }
            else
            {
                Logger.LogError(FailCode.FailedPurchaseValidation, "Remote server validation failed.");
                validationHandler?.CallFail("Remote server validation failed.");
            }
        }

        /// <summary>
        /// Only non-consumables make a native call, which passes the Java purchase object held by
        /// Product. Every other type returns true without one.
        /// </summary>
        private bool ConfirmPendingPurchase(Product product)
        {
            switch (product.productType)
            {
                // For NonConsumables we need to confirm them to not receive them on every init
                case ProductType.NonConsumable:
                    // false if the Java purchase is invalid
                    return resolver.Call<bool>("confirmPendingPurchase", product.purchase);
                // For other just always positive
                default:
                    return true;
            }
        }

        /// <summary>
        /// Uses an ordinal match on the platform name and returns the first match, or null when
        /// nothing matches.
        /// </summary>
        private ShopItem GetShopItemWithId(string inAppId)
        {
            return allShopItems.Find((item) => string.Equals(item.Item.PlatformInAppName, inAppId));
        }
#region Creation
        /// <summary>
        /// Creates a Java IShopItem[] of the same length through java.lang.reflect.Array. Each
        /// ShopItem proxy is added to allShopItems and set into the same slot, so both sides share
        /// the same proxies. CurrentPurchaseItems must be non-null.
        /// </summary>
        private AndroidJavaObject CreateShopItemsArray()
        {
            PurchaseRENRIRENItem[] items = state.CurrentPurchaseItems;
            AndroidJavaClass jArrays = new AndroidJavaClass("java.lang.reflect.Array");
            AndroidJavaClass jShopItem = new AndroidJavaClass("mobi.torrolor.unity.purchase.IShopItem");
            AndroidJavaObject jInAppIdsArray = jArrays.CallStatic<AndroidJavaObject>("newInstance", jShopItem, items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                ShopItem shopItem = new ShopItem(items[i]);
                allShopItems.Add(shopItem);
                jArrays.CallStatic("set", jInAppIdsArray, i, shopItem);
            }
            return jInAppIdsArray;
        }

        /// <summary>
        /// Uses the same reflection approach to build a String[], wrapping each entry in a new
        /// java.lang.String. A null list gives a null result.
        /// </summary>
        private AndroidJavaObject CreateJavaStringArray(List<string> strings)
        {
            if (strings == null)
            {
                return null;
            }

            AndroidJavaClass jArrays = new AndroidJavaClass("java.lang.reflect.Array");
            AndroidJavaClass jString = new AndroidJavaClass("java.lang.String");
            AndroidJavaObject jItems = jArrays.CallStatic<AndroidJavaObject>("newInstance", jString, strings.Count);
            for (int i = 0; i < strings.Count; i++)
            {
                jArrays.CallStatic("set", jItems, i, new AndroidJavaObject("java.lang.String", strings[i]));
            }

            return jItems;
        }
#endregion
    }
}
