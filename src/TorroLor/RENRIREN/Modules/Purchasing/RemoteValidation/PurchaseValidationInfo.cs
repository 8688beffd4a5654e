using System;
using TorroLor.RENRIREN.General;

namespace TorroLor.RENRIREN.Modules.Purchasing.RemoteValidation
{
    /// <summary>
    /// What the server needs to validate a purchase. The server signs its answer with DeviceId and
    /// RandKey, a fresh random key per validation.
    /// </summary>
    public abstract class PurchaseValidationInfo
    {
        protected PurchaseValidationInfo(PurchaseRENRIRENItem item)
        {
            Item = item;
            DeviceId = Manager.Instance.State.NativeDataAdapter.DeviceId;
            RandKey = Guid.NewGuid().ToString("N");
        }

        internal PurchaseRENRIRENItem Item { get; private set; }

        public string DeviceId { get; private set; }

        public string RandKey { get; private set; }

        internal abstract bool EnoughData { get; }
    }
}
