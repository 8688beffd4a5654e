using System;
using SimpleJSON;

namespace TorroLor.RENRIREN.Modules.Purchasing
{
    /// <summary>
    /// A product the game sells, read from its shop item json: "iap" is its name in the store,
    /// "type" its ProductType (consumable when missing), "price_default" the price shown until the
    /// store gives the localized one.
    /// </summary>
    public class PurchaseRENRIRENItem
    {
        public PurchaseRENRIRENItem(JSONNode json, ValidationPayload payload)
        {
            IapName = json["iap"].Value;
            ProductType type;
            Type = Enum.TryParse(json["type"].Value.Replace("_", string.Empty), true, out type) ? type : ProductType.Consumable;
            LocalizedPrice = json["price_default"].Value;
            Payload = payload;
        }

        public string IapName { get; private set; }

        public string PlatformInAppName => IapName;

        public string LocalizedPrice { get; private set; }

        public ProductType Type { get; private set; }

        internal ValidationPayload Payload { get; private set; }

        internal void Update(ProductMetadata metadata)
        {
            LocalizedPrice = metadata.Price;
        }
    }
}
