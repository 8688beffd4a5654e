// Stand-in for Unity IAP's UnityEngine.Purchasing (the package can't be had here): only the product data the game reads
// and the failure reasons it prints. No store runs behind it, so nothing is ever bought through it.
namespace UnityEngine.Purchasing
{
    public class Product
    {
        internal Product(ProductDefinition definition, string receipt)
        {
            this.definition = definition;
            this.receipt = receipt;
        }

        public ProductDefinition definition { get; }
        public string receipt { get; }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string storeSpecificId) { this.storeSpecificId = storeSpecificId; }

        public string storeSpecificId { get; }
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }
}
