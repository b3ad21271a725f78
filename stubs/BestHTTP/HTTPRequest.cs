// Stand-in for BestHTTP (BestHTTP namespace): HTTPRequest / HTTPResponse doing real HTTP through System.Net.Http
// (through the request's HTTPProxy when it has one).
// The address goes through StubsNet.HostMap first. Like BestHTTP's update loop, the finished callback is called on the
// main thread, at the start of the next Engine frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public delegate void OnUploadProgressDelegate(HTTPRequest originalRequest, long uploaded, long uploadLength);

    public class HTTPRequest
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        readonly OnRequestFinishedDelegate callback;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();

        public Uri Uri { get; }
        public HTTPMethods MethodType { get; }
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
        public HTTPProxy Proxy { get; set; }
        public byte[] RawData { get; set; }
        public OnUploadProgressDelegate OnUploadProgress;
        public Exception Exception { get; private set; }
        public HTTPResponse Response { get; private set; }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            this.callback = callback;
        }

        public void AddHeader(string name, string value) => headers.Add(new KeyValuePair<string, string>(name, value));

        public void SetHeader(string name, string value)
        {
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            AddHeader(name, value);
        }

        public HTTPRequest Send()
        {
            UnityEngine.Engine.BeginPending();
            Task.Run(Run);
            return this;
        }

        public void Abort() => cancel.Cancel();

        async Task Run()
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), StubsNet.HostMap.Resolve(Uri));
                if (RawData != null) message.Content = new ByteArrayContent(RawData);
                foreach (var header in headers)
                {
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        if (message.Content != null) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
                    }
                    else
                    {
                        message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancel.Token);
                if (Timeout > TimeSpan.Zero && Timeout < TimeSpan.FromDays(1)) timeout.CancelAfter(Timeout);
                using var proxied = Proxy == null ? null : new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, Proxy = new System.Net.WebProxy(Proxy.Address) }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
                using var reply = await (proxied ?? client).SendAsync(message, timeout.Token);
                if (RawData != null) OnUploadProgress?.Invoke(this, RawData.Length, RawData.Length);
                var data = await reply.Content.ReadAsByteArrayAsync(timeout.Token);
                var replyHeaders = reply.Headers.Concat(reply.Content.Headers)
                    .ToDictionary(h => h.Key, h => h.Value.ToList(), StringComparer.OrdinalIgnoreCase);
                Response = new HTTPResponse((int)reply.StatusCode, data, replyHeaders);
            }
            catch (Exception e)
            {
                Exception = e;
                Response = null;
            }
            UnityEngine.Engine.EndPending(() => callback?.Invoke(this, Response));
        }
    }

    public class HTTPProxy
    {
        public Uri Address { get; }

        public HTTPProxy(Uri address) => Address = address;
    }

    public class HTTPResponse
    {
        readonly Dictionary<string, List<string>> headers;

        public int StatusCode { get; }
        public byte[] Data { get; }
        public string DataAsText => Data == null ? null : System.Text.Encoding.UTF8.GetString(Data);

        public HTTPResponse(int statusCode, byte[] data, Dictionary<string, List<string>> headers)
        {
            StatusCode = statusCode;
            Data = data;
            this.headers = headers;
        }

        public string GetFirstHeaderValue(string name) =>
            headers.TryGetValue(name, out var values) && values.Count > 0 ? values[0] : null;
    }
}
