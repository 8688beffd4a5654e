/*
 * Small holders of purchase callbacks that invoke them through the SafeInvoke helpers.
 * PurchasesGlobalHandler reports any product's outcome to app-wide callbacks, PurchaseItemHandler
 * binds callbacks to one purchased item, and PurchasesPendingProductsHandler reports pending
 * products with the same global signature. PurchaseItemHandler maps each kind of failure input to
 * a FailCode and a message before calling its fail callback.
 */
using TorroLor.RENRIREN.Utils;

namespace TorroLor.RENRIREN.Modules.Purchasing
{
	/// <summary>
	/// Forwards per-product outcomes to app-wide callbacks that share the PurchasesGlobalBlock
	/// signature; success and cancel pass FailCode.Common and a null message.
	/// </summary>
	internal class PurchasesGlobalHandler
    {
        private PurchasesGlobalBlock onSuccess;
        private PurchasesGlobalBlock onCancel;
        private PurchasesGlobalBlock onFail;

        internal PurchasesGlobalHandler(PurchasesGlobalBlock onSuccess,
				PurchasesGlobalBlock onCancel,
				PurchasesGlobalBlock onFail)
        {
			this.onSuccess = onSuccess;
			this.onCancel = onCancel;
			this.onFail = onFail;
        }

        internal void CallSuccess(string iapName)
        {
            Logger.LogMessage("Global success " + iapName);
            Common.SafeInvoke(onSuccess, iapName, FailCode.Common, null);
        }

        internal void CallCancel(string iapName)
        {
            Logger.LogMessage("Global cancel " + iapName);
            Common.SafeInvoke(onCancel, iapName, FailCode.Common, null);
        }

        internal void CallFail(string iapName, FailCode failCode, string failMessage)
        {
            Logger.LogMessage("Global failed " + iapName + " " + failMessage);
            Common.SafeInvoke(onFail, iapName, failCode, failMessage);
        }
    }

    internal class PurchaseItemHandler
    {
        private PurchaseRENRIRENItem item;
        private Block<PurchaseAnswer> onSuccess;
        private Block onCancel;
        private FailBlock onFail;

        /// <summary>
        /// Every callback is optional; null ones are handed to SafeInvoke as they are.
        /// </summary>
        internal PurchaseItemHandler(
				PurchaseRENRIRENItem item,
				Block<PurchaseAnswer> onSuccess = null,
				Block onCancel = null,
				FailBlock onFail = null)
        {
			this.item = item;
			this.onSuccess = onSuccess;
			this.onCancel = onCancel;
			this.onFail = onFail;
        }

        internal PurchaseRENRIRENItem Item
        {
            get { return item; }
        }

        internal string IapName
        {
            get { return item.IapName; }
        }

        internal void CallSuccess(PurchaseAnswer answer)
        {
			DelegateUtils.SafeInvoke(onSuccess, answer);
        }

        internal void CallCancel()
        {
			DelegateUtils.SafeInvoke(onCancel);
        }

        /// <summary>
        /// The store's reason becomes its enum name inside the message, for example "Failed with
        /// reason: UserCancelled".
        /// </summary>
        internal void CallFail(UnityEngine.Purchasing.PurchaseFailureReason r)
        {
            CallFail(r.ToString());
        }

        internal void CallFail(string failMessage)
        {
            Common.SafeInvoke(onFail,
                    FailCode.FailedPurchase,
                    string.Format("Failed with reason: {0}", failMessage));
        }

        /// <summary>
        /// Used for failed remote validation; the message is fixed whatever failCode is passed.
        /// </summary>
        internal void CallFail(FailCode failCode)
        {
            Common.SafeInvoke(onFail,
                    failCode,
                    "Failed purchase. Can't pass remote validation.");
        }
    }

    internal class PurchasesPendingProductsHandler
    {
        private PurchasesGlobalBlock onPending;

        internal PurchasesPendingProductsHandler(PurchasesGlobalBlock onPending)
        {
			this.onPending = onPending;
        }

        internal void CallPending(string iapName)
        {
            // Pending products share the global signature, with FailCode.Common and no message.
            Common.SafeInvoke(onPending, iapName, FailCode.Common, null);
        }
    }
}
