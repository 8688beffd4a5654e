using System;
using System.Text;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace TorroLor.GameCore.Networking
{
    /// <summary>
    /// Sends a request as a JSON POST to "{url}/{path}" and hands the JSON reply to a
    /// DataConverter. A network or HTTP error, a reply that is not JSON, or a non-zero
    /// "error_code" in the reply (with its "error" message) fails the request.
    /// </summary>
    public class RequestSender
    {
        private readonly string url;

        public RequestSender(string url)
        {
            this.url = (url ?? string.Empty).TrimEnd('/');
        }

        public void Send<T>(string path, JSONNode parameters, DataConverter<T> converter, FailBlock onFail)
        {
            byte[] body = Encoding.UTF8.GetBytes((parameters ?? new JSONObject()).ToString());
            UnityWebRequest request = new UnityWebRequest(url + "/" + path, UnityWebRequest.kHttpVerbPOST,
                new DownloadHandlerBuffer(), new UploadHandlerRaw(body) { contentType = "application/json" });
            request.SendWebRequest().completed += (operation) =>
            {
                JSONNode data = null;
                if (!request.isNetworkError && !request.isHttpError)
                {
                    try
                    {
                        data = JSON.Parse(request.downloadHandler.text);
                    }
                    catch (Exception)
                    {
                    }
                }
                if (data == null)
                {
                    converter.Fail(request.responseCode != 0 ? request.responseCode : DataConverter<T>.WrongAnswerCode,
                        request.error ?? "Wrong answer to " + path, onFail);
                }
                else if (data["error_code"].AsLong != 0)
                {
                    converter.Fail(data["error_code"].AsLong, data["error"].Value, onFail);
                }
                else
                {
                    converter.Handle(data, onFail);
                }
                request.Dispose();
            };
        }
    }
}
