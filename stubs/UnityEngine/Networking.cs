// Stand-in for UnityEngine.Networking: UnityWebRequest over System.Net.Http (http_proxy honoured) and file:// reads, with its download handlers.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = CreateClient();
        CancellationTokenSource cts;
        volatile bool done;
        string errorText, reason;
        long received, total = -1;

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds; 0 means no limit.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get { return done; } }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get { return done && !isNetworkError && responseCode >= 400; } }
        public string error { get { return isNetworkError ? errorText : isHttpError ? "HTTP/1.1 " + responseCode + " " + reason : null; } }
        public long responseCode { get; private set; }
        public float downloadProgress { get { return done ? 1f : total > 0 ? (float)Interlocked.Read(ref received) / total : 0f; } }
        public ulong downloadedBytes { get { return (ulong)Interlocked.Read(ref received); } }

        public UnityWebRequest() { method = "GET"; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() }; }

        /// <summary>
        /// Calling this a second time starts a second transfer in this stub, whereas Unity throws
        /// InvalidOperationException when a request that was already sent is sent again.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            EngineLoop.operations.Add(op);
            cts = new CancellationTokenSource();
            if (timeout > 0) cts.CancelAfter(timeout * 1000);
            Task.Run(() => Run(cts.Token));
            return op;
        }

        async Task Run(CancellationToken ct)
        {
            var handler = downloadHandler;
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    if (!File.Exists(uri.LocalPath)) throw new IOException("Cannot connect to destination host");
                    var bytes = File.ReadAllBytes(uri.LocalPath);
                    total = bytes.Length;
                    if (handler != null) handler.Receive(bytes, bytes.Length);
                    Interlocked.Add(ref received, bytes.Length);
                    responseCode = 200;
                }
                else
                    using (var request = new HttpRequestMessage(new HttpMethod(method), uri))
                    using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct))
                    using (ct.Register(response.Dispose))
                    {
                        responseCode = (long)response.StatusCode;
                        reason = response.ReasonPhrase;
                        total = response.Content.Headers.ContentLength ?? -1;
                        var stream = await response.Content.ReadAsStreamAsync();
                        var buffer = new byte[65536];
                        int n;
                        while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                        {
                            if (handler != null) handler.Receive(buffer, n);
                            Interlocked.Add(ref received, n);
                        }
                        ct.ThrowIfCancellationRequested();
                    }
                if (handler != null) handler.Complete();
            }
            catch (Exception e)
            {
                isNetworkError = true;
                responseCode = 0;
                errorText = ct.IsCancellationRequested ? (timeout > 0 ? "Request timeout" : "Request aborted") : (e.InnerException ?? e).Message;
                if (handler != null) handler.Abort();
            }
            finally { done = true; }
        }

        public void Abort() { if (cts != null && !done) cts.Cancel(); }
        public void Dispose()
        {
            Abort();
            if (downloadHandler != null) downloadHandler.Dispose();
        }

        // http_proxy (or HTTP_PROXY) for every request, except hosts listed in no_proxy.
        static HttpClient CreateClient()
        {
            var proxy = Environment.GetEnvironmentVariable("http_proxy") ?? Environment.GetEnvironmentVariable("HTTP_PROXY");
            var handler = new HttpClientHandler();
            if (!string.IsNullOrEmpty(proxy)) { handler.Proxy = new EnvProxy(new Uri(proxy)); handler.UseProxy = true; }
            else handler.UseProxy = false;
            return new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        }

        sealed class EnvProxy : IWebProxy
        {
            readonly Uri proxy;
            readonly string[] noProxy = (Environment.GetEnvironmentVariable("no_proxy") ?? Environment.GetEnvironmentVariable("NO_PROXY") ?? "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim().TrimStart('.').ToLowerInvariant()).ToArray();
            public EnvProxy(Uri proxy) { this.proxy = proxy; }
            public ICredentials Credentials { get; set; }
            public Uri GetProxy(Uri destination) { return IsBypassed(destination) ? destination : proxy; }
            public bool IsBypassed(Uri host)
            {
                var h = host.Host.ToLowerInvariant();
                return noProxy.Any(n => n == "*" || h == n || h.EndsWith("." + n));
            }
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override float progress { get { return webRequest.downloadProgress; } }
        // isDone turns true at the start of the frame after the request ends (the player loop publishes it), never in the frame that sent it.
        internal override bool Poll() { if (!webRequest.isDone) return false; Complete(); return true; }
    }

    // Receives the body on the request's background task; by default keeps it in memory.
    public class DownloadHandler : IDisposable
    {
        readonly MemoryStream buffer = new MemoryStream();
        public bool isDone { get; private set; }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }
        internal virtual void Receive(byte[] bytes, int length) { lock (buffer) buffer.Write(bytes, 0, length); }
        internal virtual void Complete() { isDone = true; }
        internal virtual void Abort() { }
        protected virtual byte[] GetData() { lock (buffer) return buffer.ToArray(); }
        protected virtual string GetText() { var d = GetData(); return d == null ? null : Encoding.UTF8.GetString(d); }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    // Writes the body straight to a file, closed when the download ends.
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        FileStream file;
        public bool removeFileOnAbort { get; set; }
        public DownloadHandlerFile(string path) { this.path = path; }
        FileStream Open()
        {
            if (file == null) { Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))); file = new FileStream(path, FileMode.Create, FileAccess.Write); }
            return file;
        }
        internal override void Receive(byte[] bytes, int length) { Open().Write(bytes, 0, length); }
        internal override void Complete() { Open().Dispose(); file = null; base.Complete(); }
        internal override void Abort()
        {
            if (file != null) { file.Dispose(); file = null; }
            if (removeFileOnAbort && File.Exists(path)) File.Delete(path);
        }
        /// <summary>
        /// Returns null in this stub, so data and text both give null, whereas Unity's
        /// DownloadHandlerFile throws NotSupportedException on raw data access.
        /// </summary>
        protected override byte[] GetData() { return null; }
        public override void Dispose() { if (file != null) { file.Dispose(); file = null; } }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable flag is ignored in this stub, whereas in Unity passing false makes the
        /// decoded texture non-readable from scripts.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        // Decoded on first use (on the main thread); null when the body is not an image.
        public Texture2D texture
        {
            get
            {
                if (tex == null && isDone)
                {
                    var t = new Texture2D(2, 2);
                    if (t.LoadImage(GetData())) tex = t;
                }
                return tex;
            }
        }
    }
}
