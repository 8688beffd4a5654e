/*
 * Keeps the two callbacks of one validation and fires them: success through DelegateUtils and
 * failure through Common.SafeInvoke.
 */
using TorroLor.RENRIREN.Utils;

namespace TorroLor.RENRIREN.Modules.Purchasing
{
    /// <summary>
    /// The outcome of one purchase validation, local and remote.
    /// </summary>
    internal class PurchasesValidationHandler
    {
        private Block onSuccess;
        private FailBlock onFail;

        internal PurchasesValidationHandler(Block onSuccess, FailBlock onFail)
        {
            this.onSuccess = onSuccess;
            this.onFail = onFail;
        }

        internal void CallSuccess()
        {
            DelegateUtils.SafeInvoke(onSuccess);
        }

        internal void CallFail(string failMessage)
        {
            // Every failure carries FailCode.FailedPurchaseValidation; only the message tells the
            // causes apart.
            Common.SafeInvoke(onFail, FailCode.FailedPurchaseValidation, failMessage);
        }
    }
}
