// Stand-in for the Unity engine (UnityEngine.Networking): UnityWebRequest — sent for real with System.Net.Http.
// Only this machine is reached: UNITY_WEBREQUEST_HOST_MAP ("host=127.0.0.1:8080;other.host=localhost:9000") points a
// fixed host at a local address; a request to any other non-loopback host fails with ConnectionError, unsent.
// The operation completes on the frame loop (EngineLoop.Step), so continuations run on the game's thread.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public bool isDone { get; internal set; }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }


        /// <summary>
        /// Redirects are not followed, unlike Unity, whose default redirectLimit follows up to 32.
        /// A 3xx response ends the request as it is, and since it is not a success code it gives
        /// ProtocolError.
        /// </summary>
        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false });
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }

        public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }

        /// <summary>
        /// Nothing stops a second call on the same request, which sends it again. Unity throws
        /// InvalidOperationException when a request that was already sent is sent again.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task<(Result, long, byte[], string)> task;
            Uri target = MapToLocal(url, out string refusal);
            if (target == null) task = Task.FromResult((Result.ConnectionError, 0L, (byte[])null, refusal));
            else task = Send(target);
            EngineLoop.AddPending(() =>
            {
                if (!task.IsCompleted) return false;
                var (r, code, body, err) = task.Result;
                result = r; responseCode = code; error = err; isDone = true;
                if (downloadHandler != null) { downloadHandler.data = body; downloadHandler.isDone = true; }
                op.Complete();
                return true;
            });
            return op;
        }

        async Task<(Result, long, byte[], string)> Send(Uri target)
        {
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method), target);
                var original = new Uri(url);
                msg.Headers.Host = original.IsDefaultPort ? original.Host : original.Authority;
                string contentType = null;
                foreach (var h in m_Headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                    else msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                if (uploadHandler?.data != null)
                {
                    msg.Content = new ByteArrayContent(uploadHandler.data);
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/octet-stream");
                }
                // A timeout of 0 gives up after 100 seconds here, unlike Unity, where 0 means no
                // timeout.
                using var cts = new System.Threading.CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromSeconds(100));
                using var resp = await s_Client.SendAsync(msg, cts.Token).ConfigureAwait(false);
                byte[] body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                long code = (long)resp.StatusCode;
                return resp.IsSuccessStatusCode
                    ? (Result.Success, code, body, null)
                    : (Result.ProtocolError, code, body, "HTTP/1.1 " + code + " " + resp.ReasonPhrase);
            }
            catch (Exception e)
            {
                return (Result.ConnectionError, 0L, null, e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host (" + e.Message + ")");
            }
        }

        /// <summary>The address actually contacted: the mapped local address, or the URL itself if it is loopback; else null.</summary>
        static Uri MapToLocal(string url, out string refusal)
        {
            refusal = null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) { refusal = "Cannot resolve destination host"; return null; }
            string map = Environment.GetEnvironmentVariable("UNITY_WEBREQUEST_HOST_MAP") ?? "";
            foreach (var entry in map.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0 || !entry.Substring(0, eq).Trim().Equals(uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
                string to = entry.Substring(eq + 1).Trim();
                if (!Uri.TryCreate("http://" + to, UriKind.Absolute, out var local) || !IsLoopback(local.Host)) break;
                return new UriBuilder(uri) { Scheme = "http", Host = local.Host, Port = local.Port }.Uri;
            }
            if (IsLoopback(uri.Host)) return uri;
            refusal = "Cannot connect to destination host (" + uri.Host + " is not mapped to this machine by UNITY_WEBREQUEST_HOST_MAP)";
            return null;
        }

        static bool IsLoopback(string host)
        {
            return host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || (IPAddress.TryParse(host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip));
        }

        public void Dispose() { uploadHandler?.Dispose(); downloadHandler?.Dispose(); }
    }
}
