/*
 * Kinds of purchase product: consumable, non-consumable or subscription.
 */
namespace TorroLor.RENRIREN.Modules.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }
}
