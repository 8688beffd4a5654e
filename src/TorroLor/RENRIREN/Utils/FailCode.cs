/*
 * Failure codes stored as long values. Common is -1 and the others are positive. They are not in
 * declaration order: PurchasePriceUpdateFailed is 15, while the codes after it go back to 8.
 */
namespace TorroLor.RENRIREN.Utils
{
    public enum FailCode : long
    {
        Common = -1L,
        NotInitializedProperly = 1,
        ApiKeyNotProvided = 2,
        ConfigurationNotProvided = 3,
        NetworkRequest = 4,
        PurchasesModuleNotInitialized = 5,
        PurchaseRestorationInProcess = 6,
        PurchaseRestorationFailed = 7,
        PurchasePriceUpdateFailed = 15,
        FailedPurchase = 8,
        FailedPurchaseValidation = 9,
        ProcessingArchive = 10,
        Unzipping = 11,
        EmptyPendingQuery = 12,
        IncorrectPendingCode = 13,
        FailedSubscriptionCheck = 14
    }
}
