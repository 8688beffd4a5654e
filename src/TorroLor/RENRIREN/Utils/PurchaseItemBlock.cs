/*
 * Callback that receives an array of purchase items.
 */
using TorroLor.RENRIREN.Modules.Purchasing;

namespace TorroLor.RENRIREN.Utils
{
    public delegate void PurchaseItemBlock(PurchaseRENRIRENItem[] inApps);
}
