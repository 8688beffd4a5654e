namespace TorroLor.RENRIREN.Modules.Purchasing.RemoteValidation
{
    /// <summary>
    /// An App Store purchase: the receipt is validated by the server.
    /// </summary>
    public sealed class PurchaseValidationIos : PurchaseValidationInfo
    {
        public PurchaseValidationIos(string receipt, PurchaseRENRIRENItem purchaseItem)
            : base(purchaseItem)
        {
            Receipt = receipt;
        }

        internal string Receipt { get; private set; }

        internal override bool EnoughData => !string.IsNullOrEmpty(Receipt);
    }
}
