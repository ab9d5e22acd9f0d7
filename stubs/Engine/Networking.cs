// Stand-in for Unity's web requests: UnityEngine.Networking.UnityWebRequest (with UploadHandlerRaw,
// DownloadHandlerBuffer and UnityWebRequestAsyncOperation) and the legacy UnityEngine.WWW, handing on to
// System.Net.Http.HttpClient. The response is read off the frame loop; the operation completes on the frame
// loop's thread. Every URL first passes through UrlMap (setting UNITY_URL_MAP), which points fixed service
// addresses at this machine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Rewrites URL prefixes before a request is sent. Map holds "prefix=replacement" pairs separated by ';'
    /// (e.g. "https://api.gamecenter.example=http://127.0.0.1:5080"); the first pair whose prefix matches wins.
    /// Read from the environment variable UNITY_URL_MAP by default; a test may set it.
    /// </summary>
    public static class UrlMap
    {
        public static string Map { get; set; } = Environment.GetEnvironmentVariable("UNITY_URL_MAP");

        internal static string Apply(string url)
        {
            foreach (var pair in (Map ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && url.StartsWith(pair.Substring(0, eq), StringComparison.Ordinal))
                    return pair.Substring(eq + 1) + url.Substring(eq);
            }
            return url;
        }

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>Sends the request; returns status code (0 when no response came), body and error text.</summary>
        internal static async Task<(long code, byte[] body, string error)> Send(HttpRequestMessage request, int timeoutSeconds, CancellationToken cancel)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancel);
            if (timeoutSeconds > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            try
            {
                using var response = await client.SendAsync(request, cts.Token).ConfigureAwait(false);
                var body = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                var code = (long)response.StatusCode;
                return (code, body, response.IsSuccessStatusCode ? null : $"HTTP/1.1 {code} {response.ReasonPhrase}");
            }
            catch (OperationCanceledException) { return (0, null, cancel.IsCancellationRequested ? "Request aborted" : "Request timeout"); }
            catch (Exception e) { return (0, null, e.GetBaseException().Message); }
        }
    }

    public class UploadHandler
    {
        internal byte[] data;
        public string contentType { get; set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        internal byte[] data;
        public string text => data == null || data.Length == 0 ? "" : System.Text.Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly CancellationTokenSource abort = new CancellationTokenSource();
        readonly string url, method;
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation();
            var request = new HttpRequestMessage(new HttpMethod(method), UrlMap.Apply(url));
            if (uploadHandler != null)
            {
                request.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (var h in headers)
                if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            UrlMap.Send(request, timeout, abort.Token).ContinueWith(t =>
            {
                responseCode = t.Result.code;
                if (downloadHandler != null) downloadHandler.data = t.Result.body;
                EngineLoop.Post(op.Complete);
            });
            return op;
        }

        public void Dispose() => abort.Cancel();
    }
}

namespace UnityEngine
{
    /// <summary>Unity's legacy WWW: starts the request when built; a coroutine may yield it until isDone.</summary>
    public class WWW : CustomYieldInstruction
    {
        byte[] body;
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public string text => body == null || body.Length == 0 ? "" : System.Text.Encoding.UTF8.GetString(body);
        public override bool keepWaiting => !isDone;

        public WWW(string url, byte[] postData)
        {
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, Networking.UrlMap.Apply(url))
            { Content = new System.Net.Http.ByteArrayContent(postData) };
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
            Networking.UrlMap.Send(request, 0, System.Threading.CancellationToken.None).ContinueWith(t =>
            {
                body = t.Result.body;
                error = t.Result.error;
                EngineLoop.Post(() => isDone = true);
            });
        }
    }
}
