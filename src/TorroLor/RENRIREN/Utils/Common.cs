using System;
using SimpleJSON;
using TorroLor.RENRIREN.General;
using TorroLor.RENRIREN.Modules.Purchasing;

namespace TorroLor.RENRIREN.Utils
{
    /// <summary>
    /// Shared constants, configuration accessors, and callback helpers that tolerate null
    /// delegates.
    /// </summary>
    internal static class Common
    {
        internal const int sdkVersion = 1;

        internal const string stateFileName = "state.dic";

        internal const string renrirenFilesArchivePassword = "";

        /// <summary>
        /// RENRIREN version Utils accessor
        /// </summary>
        internal static string Version => Manager.Instance.State.Configuration.Version;

        /// <summary>
        /// ApiUrl Util accessor
        /// </summary>
        internal static string ApiUrl => Manager.Instance.State.Configuration.ApiUrl;

        /// <summary>
        /// Secret key for the application
        /// </summary>
        internal static string SecretKey => Manager.Instance.State.Configuration.SecretKey;

        /// <summary>
        /// Safe invocation of <c>FailBlock</c>
        /// </summary>
        /// <param name="b">Instance of fail block</param>
        /// <param name="f">FailCode value</param>
        /// <param name="m">Description</param>
        internal static void SafeInvoke(this FailBlock b, FailCode f, string m)
        {
            // Every SafeInvoke overload does nothing for a null delegate, so callers may pass null
            // callbacks.
            if (b != null)
            {
                // The FailCode reaches the handler as its long value.
                b((long)f, m);
            }
        }

        /// <summary>
        /// Safe invocation of <c>Block</c>
        /// </summary>
        /// <param name="b">Instance of block</param>
        internal static void SafeInvoke(this Block<JSONNode> b, JSONNode n)
        {
            if (b != null)
            {
                b(n);
            }
        }

        /// <summary>
        /// Safe invocation of purchase items block.
        /// </summary>
        /// <param name="b">Instance of purchase items block</param>
        /// <param name="a">Purchase items</param>
        internal static void SafeInvoke(this PurchaseItemBlock b, PurchaseRENRIRENItem[] a)
        {
            if (b != null)
            {
                b(a);
            }
        }

        /// <summary>
        /// Safe invocation of <c>PurchasesGlobalBlock</c>.
        /// </summary>
        /// <param name="m">Description</param>
        internal static void SafeInvoke(this PurchasesGlobalBlock b, string iapName, FailCode f = FailCode.Common, string m = null)
        {
            // When omitted, the code defaults to FailCode.Common and the message to null.
            if (b != null)
            {
                b(iapName, f, m);
            }
        }
    }
}
