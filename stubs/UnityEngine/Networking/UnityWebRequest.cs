// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest, its handlers and async operation, WWWForm; the engine
// can't be had here): real HTTP through one shared HttpClient (file:// URLs read the file); the operation's isDone turns
// true (and `completed` fires, on the frame loop) when the response or the failure has arrived.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private volatile bool done;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone => done;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Post(string uri, string postData)
        {
            var body = Encoding.UTF8.GetBytes(WebUtility.UrlEncode(postData ?? ""));
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" });
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data) { contentType = "application/x-www-form-urlencoded" });
        }

        /// <summary>
        /// A request can be sent again here, and each send starts another background transfer on
        /// the same object; Unity throws an InvalidOperationException when SendWebRequest is called
        /// a second time.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            result = Result.InProgress;
            Task.Run(Send);
            return new UnityWebRequestAsyncOperation(this);
        }

        private async Task Send()
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    var bytes = File.ReadAllBytes(uri.LocalPath);
                    responseCode = 200;
                    downloadHandler?.Receive(bytes);
                    result = Result.Success;
                    return;
                }
                using (var cts = new CancellationTokenSource())
                using (var message = new HttpRequestMessage(new HttpMethod(method), uri))
                {
                    if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
                    if (uploadHandler != null)
                    {
                        message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                        if (uploadHandler.contentType != null) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                    }
                    using (var response = await client.SendAsync(message, cts.Token))
                    {
                        responseCode = (long)response.StatusCode;
                        downloadHandler?.Receive(await response.Content.ReadAsByteArrayAsync(cts.Token));
                        if (responseCode >= 400)
                        {
                            error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                            result = Result.ProtocolError;
                        }
                        else result = Result.Success;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                error = "Request timeout";
                result = Result.ConnectionError;
            }
            catch (Exception e)
            {
                error = e is HttpRequestException || e is IOException ? "Cannot connect to destination host" : e.Message;
                result = Result.ConnectionError;
            }
            finally
            {
                done = true;
            }
        }

        /// <summary>
        /// Dispose does nothing here; in Unity it frees the request's native resources and, by
        /// default, disposes its handlers as well.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private static readonly List<UnityWebRequestAsyncOperation> pending = new List<UnityWebRequestAsyncOperation>();
        private static Ticker ticker;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            pending.Add(this);
            if (ticker == null)
            {
                var go = new GameObject("UnityWebRequest ticker");
                Object.DontDestroyOnLoad(go);
                ticker = go.AddComponent<Ticker>();
            }
        }

        public UnityWebRequest webRequest { get; }

        // Read on the main thread (coroutines, the ticker), so `completed` handlers run there too.
        public override bool isDone
        {
            get
            {
                if (!base.isDone && webRequest.isDone) base.isDone = true;
                return base.isDone;
            }
        }

        private sealed class Ticker : MonoBehaviour
        {
            private void Update() => pending.RemoveAll(op => op.isDone);
        }
    }

    public abstract class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);

        internal void Receive(byte[] bytes) => data = bytes;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly StringBuilder body = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (body.Length > 0) body.Append('&');
            body.Append(System.Net.WebUtility.UrlEncode(fieldName)).Append('=').Append(System.Net.WebUtility.UrlEncode(value ?? ""));
        }

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public byte[] data => Encoding.UTF8.GetBytes(body.ToString());
    }
}
