/*
 * Holds a store product's currency code, price and title as given, all as strings.
 * PurchaseRENRIRENItem.Update copies only Price into its LocalizedPrice.
 */
namespace TorroLor.RENRIREN.Modules.Purchasing
{
    /// <summary>
    /// The store's localized data of a product.
    /// </summary>
    public class ProductMetadata
    {
        public ProductMetadata(string currencyCode, string price, string title)
        {
            CurrencyCode = currencyCode;
            Price = price;
            Title = title;
        }

        public string CurrencyCode { get; private set; }

        public string Price { get; private set; }

        public string Title { get; private set; }
    }
}
