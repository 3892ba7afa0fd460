// Stand-in for the Unity engine (no Unity here): UnityEngine.Networking — UnityWebRequest and its upload/download handlers, sent through System.Net.Http; local paths and file:// URLs are read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UploadHandler
    {
        /// <summary>
        /// SendWebRequest copies url, method, body, content type and headers, then runs the request
        /// on a worker task, so later edits do not affect it. A Content-Type header set by
        /// SetRequestHeader wins over the upload handler's, and a body with neither is sent as
        /// application/octet-stream. Status 400 or above gives ProtocolError and any exception
        /// gives ConnectionError. The download handler, if any, gets the bytes, which are empty
        /// after an exception.
        /// </summary>
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public partial class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public partial class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text
        {
            get
            {
                if (data == null) return null;
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
        internal void Receive(byte[] bytes) => data = bytes;
    }

    public partial class DownloadHandlerBuffer : DownloadHandler { }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly Task task;
        internal UnityWebRequestAsyncOperation(Task task) { this.task = task; }

        // The coroutine runner polls isDone each frame.
        public override bool isDone => task.IsCompleted;
    }

    public partial class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var form = formData ?? new WWWForm();
            var up = new UploadHandlerRaw(form.data);
            form.headers.TryGetValue("Content-Type", out var type);
            up.contentType = type;
            return new UnityWebRequest(uri, "POST") { uploadHandler = up, downloadHandler = new DownloadHandlerBuffer() };
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns the first operation here, whereas Unity throws
            // InvalidOperationException when a request is sent again.
            if (operation != null) return operation;
            result = Result.InProgress;
            string u = url, m = method;
            var body = uploadHandler?.data;
            var type = headers.TryGetValue("Content-Type", out var h) ? h : uploadHandler?.contentType;
            var hdr = new Dictionary<string, string>(headers);
            operation = new UnityWebRequestAsyncOperation(Task.Run(() => Run(u, m, body, type, hdr)));
            return operation;
        }

        async Task Run(string u, string m, byte[] body, string type, Dictionary<string, string> hdr)
        {
            byte[] received = Array.Empty<byte>();
            try
            {
                bool isFile = u != null && (u.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || !u.Contains("://"));
                if (isFile)
                {
                    string path = u.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(u).LocalPath : u;
                    received = await File.ReadAllBytesAsync(path, cancel.Token);
                    result = Result.Success;
                    return;
                }
                using var msg = new HttpRequestMessage(new HttpMethod(m ?? "GET"), u);
                if (body != null)
                {
                    msg.Content = new ByteArrayContent(body);
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", type ?? "application/octet-stream");
                }
                foreach (var kv in hdr)
                {
                    if (kv.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                    if (!msg.Headers.TryAddWithoutValidation(kv.Key, kv.Value))
                        msg.Content?.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                }
                using var resp = await client.SendAsync(msg, cancel.Token);
                received = await resp.Content.ReadAsByteArrayAsync(cancel.Token);
                int responseCode = (int)resp.StatusCode;
                if (responseCode >= 400)
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/{resp.Version} {responseCode} {resp.ReasonPhrase}";
                }
                else result = Result.Success;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is OperationCanceledException ? "Request aborted" : e.Message;
            }
            finally
            {
                downloadHandler?.Receive(received);
            }
        }

        public void Dispose() => cancel.Cancel();
    }
}
