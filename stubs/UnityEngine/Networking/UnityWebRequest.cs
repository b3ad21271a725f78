// Stand-in for Unity's UnityWebRequest and its handlers (UnityEngine.Networking): real HTTP through System.Net.Http
// (one shared HttpClient), the address through StubsNet.HostMap. The request runs in the background; its results are handed to the main thread at the
// start of the next Engine frame, where isDone turns true. A failed connection gives responseCode 0 and
// isNetworkError.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT",
            kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        CancellationTokenSource m_Cancel;
        UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;

        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isError => isNetworkError;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public float downloadProgress { get; private set; } = -1f;
        public float uploadProgress { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        public static UnityWebRequest Post(string uri, string postData)
        {
            byte[] data = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData));
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(),
                new UploadHandlerRaw(data) { contentType = "application/x-www-form-urlencoded" });
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));

        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));

        public void SetRequestHeader(string name, string value)
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request header cannot be changed");
            m_RequestHeaders[name] = value;
        }

        string GetRequestHeader(string name) => m_RequestHeaders.TryGetValue(name, out string v) ? v : null;

        public string GetResponseHeader(string name) =>
            m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out string v) ? v : null;

        public Dictionary<string, string> GetResponseHeaders() => m_ResponseHeaders;

        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            HttpRequestMessage message;
            try { message = BuildMessage(); }
            catch (Exception e)
            {
                Engine.BeginPending();
                Engine.EndPending(() => Finish(0, null, null, e.Message));
                return m_Operation;
            }
            Engine.BeginPending();
            Task.Run(() => Run(message, m_Cancel.Token));
            return m_Operation;
        }

        HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(new HttpMethod(method), StubsNet.HostMap.Resolve(new Uri(url)));
            byte[] body = uploadHandler?.data;
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                string ct = GetRequestHeader("Content-Type") ?? uploadHandler.contentType;
                if (!string.IsNullOrEmpty(ct)) message.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
            }
            foreach (var h in m_RequestHeaders)
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) || h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            if (!useHttpContinue) message.Headers.ExpectContinue = false;
            return message;
        }

        async Task Run(HttpRequestMessage message, CancellationToken token)
        {
            long code = 0; byte[] data = null; Dictionary<string, string> headers = null; string err = null;
            try
            {
                using (HttpResponseMessage response = await s_Client.SendAsync(message, token).ConfigureAwait(false))
                {
                    code = (long)response.StatusCode;
                    headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                    data = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    if (code >= 400) err = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                }
            }
            catch (OperationCanceledException) { err = m_Aborted ? "Request aborted" : "Request timeout"; code = 0; }
            catch (Exception e) { err = "Cannot connect to destination host (" + (e.InnerException?.Message ?? e.Message) + ")"; code = 0; }
            finally { message.Dispose(); }
            Engine.EndPending(() => Finish(code, data, headers, err));
        }

        volatile bool m_Aborted;

        void Finish(long code, byte[] data, Dictionary<string, string> headers, string err)
        {
            if (isDone) return;
            responseCode = code;
            m_ResponseHeaders = headers;
            isNetworkError = code == 0;
            error = err;
            if (data != null) downloadHandler?.ReceiveData(data, this);
            uploadProgress = 1f;
            downloadProgress = 1f;
            isDone = true;
            m_Operation.Complete();
        }

        public void Abort()
        {
            if (isDone || m_Cancel == null) return;
            m_Aborted = true;
            m_Cancel.Cancel();
        }

        public void Dispose()
        {
            Abort();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        protected byte[] m_Data;
        public bool isDone { get; private set; }
        public byte[] data => GetData();
        public string text => GetText();
        protected virtual byte[] GetData() => m_Data;
        protected virtual string GetText() => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
        internal virtual void ReceiveData(byte[] data, UnityWebRequest request) { m_Data = data; isDone = true; }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string m_Url;
        AssetBundle m_Bundle;
        bool m_Made;

        public DownloadHandlerAssetBundle(string url, uint crc) { m_Url = url; }

        // Made once, when first asked for, as Unity does; null when a bundle of that name is already loaded.
        public AssetBundle assetBundle
        {
            get
            {
                if (!m_Made && m_Data != null) { m_Made = true; m_Bundle = AssetBundle.Make(AssetBundle.NameFromUrl(m_Url), m_Data); }
                return m_Bundle;
            }
        }
    }

    public abstract class UploadHandler : IDisposable
    {
        protected byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; contentType = "application/octet-stream"; }
    }
}
