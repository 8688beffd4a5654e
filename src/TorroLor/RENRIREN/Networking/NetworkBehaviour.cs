/*
 * Talks to the RENRIREN backend. Each public request builds its own parameters and hands them to
 * Send, which adds the common app and device fields, signs them and starts the Request coroutine.
 * DownloadArchive uses Request directly and saves the reply body to a file. Request owns and
 * disposes the UnityWebRequest and calls onDone only when there is no network or HTTP error.
 * Purchase and subscription requests pass the rand key their caller holds; every other request
 * gets a fresh one per call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorroLor.RENRIREN.General;
using TorroLor.RENRIREN.Modules.Purchasing.RemoteValidation;
using TorroLor.RENRIREN.Utils;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace TorroLor.RENRIREN.Networking
{
    /// <summary>
    /// The HTTP client of the RENRIREN backend. Every request is a form POST to "{ApiUrl}/{path}" that
    /// carries the app and device fields and is signed: "key" is the server key (Utils.Security) of the
    /// other fields, sorted by name and joined as "name=value&amp;...", with the request's "rand_key".
    /// Answers are JSON; a non-zero "error_code" in the answer fails the request.
    /// </summary>
    internal sealed class NetworkBehaviour : MonoBehaviour, INetworkBehaviour
    {
        /// <summary>
        /// This value is sent as "platform" on every request, whatever the device runs.
        /// </summary>
        private const string kPlatform = "android";
        /// <summary>
        /// The name is fixed, so each download overwrites the previous archive.
        /// </summary>
        private const string kArchiveFileName = "download.zip";

        public void RequestFirstLaunch(Block<JSONNode> onSuccess, FailBlock onFail)
        {
            Send("launch/first", new JSONObject(), null, onSuccess, onFail);
        }

        public void RequestVersionCheck(JSONNode parameters, Block<JSONNode> onSuccess, FailBlock onFail)
        {
            Send("version/check", parameters, null, onSuccess, onFail);
        }

        public void SendAdditionalAppInfo(JSONNode parameters, Block<JSONNode> onSuccess, FailBlock onFail)
        {
            // The device fields are added to the caller's own node, so that node still holds them
            // after the call.
            var adapter = Manager.Instance.State.NativeDataAdapter;
            parameters.Add("os_version", adapter.DeviceOSVersion);
            parameters.Add("advertising_id", adapter.AdvertisingIdentifier);
            parameters.Add("ext_info", adapter.FacebookExtInfo);
            Send("app/info", parameters, null, onSuccess, onFail);
        }

        /// <summary>
        /// A relative url is taken from ApiUrl. The archive is written under the storage directory.
        /// </summary>
        public void DownloadArchive(string urlString, Block<string> onSuccess, FailBlock onFail)
        {
            // The slash added to the base keeps its last path segment. With an ApiUrl ending in
            // "/api", "files/a.zip" resolves to ".../api/files/a.zip" instead of replacing "api".
            // An absolute urlString ignores the base.
            var url = new Uri(new Uri(Common.ApiUrl.TrimEnd('/') + "/"), urlString);
            StartCoroutine(Request(UnityWebRequest.Get(url.ToString()), (request) =>
            {
                string path = Path.Combine(Core.Instance.StorageDirectory, kArchiveFileName);
                // A reply with no body still writes an empty archive file.
                File.WriteAllBytes(path, request.downloadHandler.data ?? new byte[0]);
                DelegateUtils.SafeInvoke(onSuccess, path);
            }, onFail));
        }

        public void RequestIOSPurchaseValidation(PurchaseValidationIos validationInfo, Block<JSONNode> onSuccess, FailBlock onFail)
        {
            JSONNode parameters = ValidationParameters(validationInfo);
            parameters.Add("receipt", validationInfo.Receipt);
            Send("purchase/ios", parameters, validationInfo.RandKey, onSuccess, onFail);
        }

        public void RequestAndroidPurchaseValidation(PurchaseValidationAndroid validationInfo, Block<JSONNode> onSuccess, FailBlock onFail)
        {
            JSONNode parameters = ValidationParameters(validationInfo);
            parameters.Add("product_id", validationInfo.ProductId);
            parameters.Add("signature", validationInfo.signature);
            parameters.Add("response_data", validationInfo.responseData);
            Send("purchase/android", parameters, validationInfo.RandKey, onSuccess, onFail);
        }

        public void RequestSubscriptionValidation(string playerId, string randKey, bool needReceipt, Block<JSONNode> onSuccess, FailBlock onFail)
        {
            JSONObject parameters = new JSONObject();
            parameters.Add("player_id", playerId);
            // The flag is sent as "1" or "0" because every field travels as form text.
            parameters.Add("need_receipt", needReceipt ? "1" : "0");
            Send("subscription/check", parameters, randKey, onSuccess, onFail);
        }

        public void RequestRedeemCode(string code, Block<JSONNode> onSuccess, FailBlock onFail)
        {
            JSONObject parameters = new JSONObject();
            parameters.Add("code", code);
            Send("code/redeem", parameters, null, onSuccess, onFail);
        }

        public void RequestPrivacyPolicyAgreement(string playerId, string countryCode, Block<JSONNode> onSuccess, FailBlock onFail)
        {
            JSONObject parameters = new JSONObject();
            parameters.Add("player_id", playerId);
            parameters.Add("country", countryCode);
            Send("privacy/signup", parameters, null, onSuccess, onFail);
        }

        private static JSONNode ValidationParameters(PurchaseValidationInfo validationInfo)
        {
            JSONObject parameters = new JSONObject();
            parameters.Add("iap", validationInfo.Item.IapName);
            // Without a payload these two fields are null.
            parameters.Add("player_id", validationInfo.Item.Payload?.PlayerId);
            parameters.Add("currency", validationInfo.Item.Payload?.Currency);
            return parameters;
        }

        private void Send(string path, JSONNode parameters, string randKey, Block<JSONNode> onSuccess, FailBlock onFail)
        {
            IState state = Manager.Instance.State;
            var fields = new SortedDictionary<string, string>(StringComparer.Ordinal);
            // Only keyed children are copied, each as its string value. A parameter with the same
            // name as one of the common fields below is overwritten by that field.
            foreach (var pair in parameters.ChildsWithKeys)
            {
                fields[pair.Key] = pair.Value.Value;
            }
            fields["api_key"] = state.ApiKey;
            fields["version"] = Common.Version;
            fields["app_version"] = Application.version;
            fields["platform"] = kPlatform;
            fields["device_id"] = state.NativeDataAdapter.DeviceId;
            fields["locale"] = state.CurrentLocale;
            // The key is assigned back so the signature below uses the same rand key that is sent.
            fields["rand_key"] = randKey = randKey ?? Guid.NewGuid().ToString("N");

            WWWForm form = new WWWForm();
            foreach (var pair in fields)
            {
                form.AddField(pair.Key, pair.Value);
            }
            // The signature covers the sorted fields, rand_key included, and is made before "key"
            // itself is added. For a redeem request the signed string is
            // "api_key=..&app_version=..&code=..&device_id=..&locale=..&platform=android&rand_key=..&version=..",
            // and the rand key is also passed as a separate argument.
            form.AddField("key", Utils.Security.GetServerKey(string.Join("&", fields.Select(pair => pair.Key + "=" + pair.Value)), randKey));

            // Only the request's own parameters are logged, not the common fields, and only while
            // Logger.Verbose is on.
            Logger.LogRequest(path, parameters);
            StartCoroutine(Request(UnityWebRequest.Post(Common.ApiUrl.TrimEnd('/') + "/" + path, form), (request) =>
            {
                JSONNode data = null, errorCode = null;
                try
                {
                    data = JSON.Parse(request.downloadHandler.text);
                    // A reply that does not parse leaves data null, and the request fails below.
                    errorCode = data["error_code"];
                }
                catch (Exception)
                {
                }
                if (data == null)
                {
                    // A reply that does not parse fails with FailCode.NetworkRequest, the same
                    // code a transport error gets.
                    Common.SafeInvoke(onFail, FailCode.NetworkRequest, "Wrong answer to " + path);
                }
                else if (errorCode != null && errorCode.AsLong != 0)
                {
                    // The server's own code is passed as a raw long together with its "error"
                    // text.
                    DelegateUtils.SafeInvoke(onFail, errorCode.AsLong, data["error"].Value);
                }
                else
                {
                    DelegateUtils.SafeInvoke(onSuccess, data);
                }
            }, onFail));
        }

        private IEnumerator Request(UnityWebRequest request, Block<UnityWebRequest> onDone, FailBlock onFail)
        {
            // The request is disposed when the using block ends, so onDone must finish with it
            // before returning.
            using (request)
            {
                yield return request.SendWebRequest();

                // On a network or HTTP error onDone is skipped, so the callers' success paths
                // never see a failed request.
                if (request.isNetworkError || request.isHttpError)
                {
                    Common.SafeInvoke(onFail, FailCode.NetworkRequest, request.error);
                }
                else
                {
                    onDone(request);
                }
            }
        }
    }
}
