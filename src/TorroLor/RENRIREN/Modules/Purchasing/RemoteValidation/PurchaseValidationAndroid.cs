/*
 * Gathers the Android product id, purchase JSON and signature needed for remote validation, either
 * by parsing a Unity IAP receipt or by copying the fields of the library's own Product type.
 */
using SimpleJSON;
using UnityEngine.Purchasing;

namespace TorroLor.RENRIREN.Modules.Purchasing.RemoteValidation
{
	public sealed class PurchaseValidationAndroid : PurchaseValidationInfo
	{
		internal readonly string productId;
		internal readonly string signature;
		internal readonly string responseData;

		public PurchaseValidationAndroid(UnityEngine.Purchasing.Product product, PurchaseRENRIRENItem purchaseItem)
			: base(purchaseItem)
		{
			JSONNode jsonNode = JSON.Parse(product.receipt);
			// The receipt's Payload is itself a JSON string, so it is parsed a second time to
			// reach the "json" and "signature" fields.
			JSONNode payload = JSON.Parse(jsonNode["Payload"]);
			productId = product.definition.storeSpecificId;
			responseData = payload["json"].Value;
			signature = payload["signature"].Value;
		}

		public PurchaseValidationAndroid(TorroLor.RENRIREN.Modules.Purchasing.Product product, PurchaseRENRIRENItem purchaseItem)
			: base(purchaseItem)
		{
			productId = product.inAppId;
			responseData = product.json;
			signature = product.signature;
		}


		internal string ProductId { get { return productId; } }

		/// <summary>
		/// Having either the signature or the purchase JSON counts as enough; both need not be
		/// present.
		/// </summary>
		internal override bool EnoughData { get { return !string.IsNullOrEmpty(signature) || !string.IsNullOrEmpty(responseData); } }
	}
}
