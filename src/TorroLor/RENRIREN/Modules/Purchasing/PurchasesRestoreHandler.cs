namespace TorroLor.RENRIREN.Modules.Purchasing
{
    /// <summary>
    /// Holds a restore in progress. Google Play gives owned purchases back on init, so the Android
    /// module never makes one.
    /// </summary>
    internal class PurchasesRestoreHandler
    {
    }
}
