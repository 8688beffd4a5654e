/*
 * Purchase callback that takes an IAP name; its error code defaults to Common and its message to
 * null.
 */
namespace TorroLor.RENRIREN.Utils
{
    public delegate void PurchasesGlobalBlock(string iapName, FailCode errorCode = FailCode.Common,
        string errorMessage = null);
}
