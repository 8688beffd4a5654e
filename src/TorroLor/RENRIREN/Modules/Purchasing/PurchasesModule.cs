/*
 * Defines the platform-neutral base of the purchases module and its persisted state.
 * PurchasesModule builds PurchasesState from saved JSON, checks Initialized in its public entry
 * points before calling the abstract Invoke methods, and matches per-item handlers by name. ToSave
 * serializes the state under kPurchasesStateName. PurchasesState round-trips stored purchases and
 * the subscription receipt flag through JSON, and decrements a counter on each loaded record when
 * it is constructed.
 */
using System.Collections.Generic;
using SimpleJSON;
using TorroLor.RENRIREN.Networking;
using TorroLor.RENRIREN.Utils;
using TorroLor.RENRIREN.Saving;

namespace TorroLor.RENRIREN.Modules.Purchasing
{
    public class PurchaseAnswer
    {}

    public class AndroidPurchaseAnswer : PurchaseAnswer
    {
        public readonly string signature;
        public readonly string responseData;

        internal AndroidPurchaseAnswer(string signature, string responseData)
        {
            this.signature = signature;
            this.responseData = responseData;
        }
    }

    internal abstract class PurchasesModule : Module, ISavable
    {
        /* Constants */
        internal const string kPurchasesStateName = "purchases_state";

        /* Fields */
        protected PurchasesState state;
        protected PurchasesGlobalHandler globalHandler;
        protected PurchasesRestoreHandler restoreHandler;
        protected PurchasesPendingProductsHandler pendingProductsHandler;

        /// <summary>
        /// Holds one entry per request in flight. Lookups return the first match, so two requests
        /// with the same name share the earlier handler.
        /// </summary>
        protected List<PurchaseItemHandler> purchaseHandlers = new List<PurchaseItemHandler>();
        protected bool isRestoringPurchases = false;

        /* Properties */
        internal abstract bool Initialized { get; }
        internal override string Abbrevation => "i";
        protected override ModuleState ModuleState => state;

        /* Public methods */
        internal PurchasesModule(INetworkBehaviour networkBehaviour, JSONNode data = null)
            : base(networkBehaviour)
        {
            Logger.LogMessage("Creating Purchases module...");
            // With null data, DecodeData returns early and the state keeps its defaults. The state
            // is assigned before Activate, so ModuleState is non-null by then.
            state = new PurchasesState(data);
            Activate();

            Logger.LogMessage("Purchases module created.");
        }

        internal abstract void Initialize(PurchaseRENRIRENItem[] purchases, Block onSuccess, FailBlock onFail);
        internal abstract void RestorePurchases(Block onSuccess, FailBlock onFail);
        internal abstract void CheckPurchaseIsActive(PurchaseRENRIRENItem purchaseItem, Block<bool> onFinish);
        internal abstract void ValidatePurchase(PurchaseRENRIRENItem purchaseItem, FailBlock onFail);
        internal abstract void CheckForActiveSubscriptions(string playerId, Block<List<string>> onSuccess, FailBlock onFail);

        /// <summary>
        /// Encodes the whole state on every call, including the fields added by the base
        /// ModuleState.
        /// </summary>
        public Save ToSave()
        {
            return new Save(kPurchasesStateName, state.EncodeData().ToString());
        }
        
        /// <summary>
        /// Replaces any observer set earlier.
        /// </summary>
        internal void SetGlobalValidationObserver(PurchasesGlobalBlock onSuccess, PurchasesGlobalBlock onCancel, PurchasesGlobalBlock onFail)
        {
            globalHandler = new PurchasesGlobalHandler(onSuccess, onCancel, onFail);
        }

        internal void GetProductsInfo(
            PurchaseItemBlock onSuccess,
            FailBlock onFail
        )
        {
            // When not initialized, onFail is invoked synchronously with
            // PurchasesModuleNotInitialized and the platform call is skipped.
            if (!Initialized)
            {
                NotInitializedError(onFail);
                return;
            }

            InvokeGetProductsInfo(onSuccess, onFail);
        }

        internal void PurchaseItem(
            PurchaseRENRIRENItem purchaseItem,
            Block<PurchaseAnswer> onSuccess,
            Block onCancel,
            FailBlock onFail
            )
        {
            if (!Initialized)
            {
                NotInitializedError(onFail);
                return;
            }

            InvokePurchaseItem(purchaseItem, onSuccess, onCancel, onFail);
        }

        /// <summary>
        /// The base only stores the handler. Subclasses may replay queued products after calling
        /// it.
        /// </summary>
        internal virtual void ProcessPendingProducts(PurchasesGlobalBlock onPending)
        {
            this.pendingProductsHandler = new PurchasesPendingProductsHandler(onPending);
        }

        /* Private methods */
        private static void NotInitializedError(FailBlock onFail)
        {
            Common.SafeInvoke(onFail, FailCode.PurchasesModuleNotInitialized, "Need to call Initialize() before calling another methods");
        }

        /// <summary>
        /// Performs a linear scan with Equals on each handler's IapName. The first match wins, and
        /// null is returned when none match.
        /// </summary>
        protected PurchaseItemHandler GetPurchaseHandler(string iapName)
        {
            foreach (var item in purchaseHandlers)
            {
                if (item.IapName.Equals(iapName))
                {
                    return item;
                }
            }

            return null;
        }

        protected abstract void InvokeGetProductsInfo(PurchaseItemBlock onSuccess, FailBlock onFail);
        protected abstract void InvokePurchaseItem(PurchaseRENRIRENItem purchaseItem, Block<PurchaseAnswer> onSuccess, Block onCancel, FailBlock onFail);
    }

    internal sealed class PurchasesState : ModuleState, IEncodable
    {
        private static string kStoredPurchases = "purchases";
        private static string kSubCheckNeedReceipt = "sub_check_need_receipt";

        private PurchaseRENRIRENItem[] currentPurchaseItems;
        private List<StoredPurchase> storedPurchases = new List<StoredPurchase>();

        private bool subscriptionCheckNeedReceipt = true;

        /* Public methods */
        internal PurchasesState(JSONNode data)
        {
            DecodeData(data);

            foreach (StoredPurchase item in storedPurchases)
            {
                item.launchesToInvalid--;
            }
        }

        /// <summary>
        /// Appends the stored purchases array and the receipt flag to the node built by the base
        /// class.
        /// </summary>
        public override JSONNode EncodeData()
        {
            JSONNode jNode = base.EncodeData();

            JSONArray jArray = new JSONArray();
            foreach (StoredPurchase item in storedPurchases)
            {
                JSONNode data = item.EncodeData();
                jArray.Add(data);
            }
            jNode.Add(kStoredPurchases, jArray);

            jNode.Add(kSubCheckNeedReceipt, subscriptionCheckNeedReceipt);

            return jNode;
        }

        /// <summary>
        /// Null or JSON-null data returns early and keeps the defaults: an empty list and the flag
        /// set to true. Otherwise the list is replaced as a whole rather than merged.
        /// </summary>
        public override void DecodeData(JSONNode data)
        {
            if(data == null || data.IsNull)
            {
                return;
            }

            base.DecodeData(data);

            List<StoredPurchase> storedPurchases = new List<StoredPurchase>();
            foreach (JSONNode item in data[kStoredPurchases].AsArray)
            {
                StoredPurchase purchase = new StoredPurchase(item);
                storedPurchases.Add(purchase);
            }
            this.storedPurchases = storedPurchases;

            this.subscriptionCheckNeedReceipt = data[kSubCheckNeedReceipt].AsBool;
        }

        /// <summary>
        /// Scans in order and returns the first record whose IapId matches, or null.
        /// </summary>
        internal StoredPurchase GetStoredPurchase(string iapId)
        {
            foreach (StoredPurchase item in storedPurchases)
            {
                if (item.IapId.Equals(iapId))
                {
                    return item;
                }
            }
            return null;
        }

        /* Properties */
        internal PurchaseRENRIRENItem[] CurrentPurchaseItems { get => currentPurchaseItems; set => currentPurchaseItems = value; }

        internal List<StoredPurchase> StoredPurchases { get => storedPurchases; set => storedPurchases = value; }
        internal bool SubscriptionCheckNeedReceipt { get => subscriptionCheckNeedReceipt; set => subscriptionCheckNeedReceipt = value; }
    }
}
