/*
 * Holds managed copies of native purchase data. Product reads all its fields from a Java product
 * object once. ShopItem is a proxy that the Java side calls to read an item's id and type and to
 * push price metadata back.
 */
using UnityEngine;

namespace TorroLor.RENRIREN.Modules.Purchasing
{
    public class Product
    {
        public readonly string inAppId;
        public readonly string json;
        public readonly string signature;
        public readonly ProductType productType;
        public readonly AndroidJavaObject purchase;

        public Product(AndroidJavaObject jProduct)
        {
            // A null Java object leaves the strings and purchase null and the product type at enum
            // value 0.
            if (jProduct == null) return;

            inAppId = jProduct.Call<string>("getSku");
            json = jProduct.Call<string>("getJson");
            signature = jProduct.Call<string>("getSignature");
            // The Java int is cast directly to ProductType, so the numbering must agree on both
            // sides.
            productType = (ProductType)jProduct.Call<int>("getProductType");
            purchase = jProduct.Call<AndroidJavaObject>("getPurchase");
        }

        /// <summary>
        /// This constructor leaves purchase null, so ConfirmPendingPurchase would pass null for a
        /// non-consumable built this way.
        /// </summary>
        public Product(string inAppId, string json, string signature, ProductType productType)
        {
            this.inAppId = inAppId;
            this.json = json;
            this.signature = signature;
            this.productType = productType;
        }
    }
}

namespace TorroLor.RENRIREN.Modules.Purchasing.AndroidNative
{
    public class ShopItem : AndroidJavaProxy
    {
        public const string jClassName = "mobi.torrolor.unity.purchase.IShopItem";

        public PurchaseRENRIRENItem Item { get; private set; }
        public ProductType ProductType => Item.Type;

        public ShopItem(PurchaseRENRIRENItem item) : base("mobi.torrolor.unity.purchase.IShopItem")
        {
            Item = item;
        }

        #region AndroidJavaProxy methods
        public string getInAppId()
        {
            return Item.PlatformInAppName;
        }

        public int getProductType()
        {
            return (int)Item.Type;
        }

        /// <summary>
        /// Called from Java with currency code, price and title, which are written into the wrapped
        /// item.
        /// </summary>
        public void update(string currencyCode, string price, string title)
        {
            Item.Update(new ProductMetadata(currencyCode, price, title));
        }
        #endregion
    }
}
