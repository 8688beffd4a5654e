/*
 * Network requests for first launch, version check, additional app info, archive download, and iOS
 * and Android purchase validation. It also covers subscription validation, redeem codes and
 * privacy policy agreement. Every call answers through either a success block or a fail block. The
 * success block receives a JSON node, except for the archive download, which receives a string.
 */
using TorroLor.RENRIREN.Modules.Purchasing.RemoteValidation;
using TorroLor.RENRIREN.Utils;
using SimpleJSON;

namespace TorroLor.RENRIREN.Networking
{
    public interface INetworkBehaviour
    {
        void RequestFirstLaunch(Block<JSONNode> onSuccess, FailBlock onFail);

        void RequestVersionCheck(JSONNode parameters, Block<JSONNode> onSuccess, FailBlock onFail);

        void SendAdditionalAppInfo(JSONNode parameters, Block<JSONNode> onSuccess, FailBlock onFail);

        void DownloadArchive(string urlString, Block<string> onSuccess, FailBlock onFail);

        void RequestIOSPurchaseValidation(PurchaseValidationIos validationInfo, Block<JSONNode> onSuccess,
            FailBlock onFail);

        void RequestAndroidPurchaseValidation(PurchaseValidationAndroid validationInfo, Block<JSONNode> onSuccess,
            FailBlock onFail);

        void RequestSubscriptionValidation(string playerId, string randKey, bool needReceipt, Block<JSONNode> onSuccess,
            FailBlock onFail);

        void RequestRedeemCode(string code, Block<JSONNode> onSuccess, FailBlock onFail);

        void RequestPrivacyPolicyAgreement(string playerId, string countryCode, Block<JSONNode> onSuccess,
            FailBlock onFail);
    }
}
