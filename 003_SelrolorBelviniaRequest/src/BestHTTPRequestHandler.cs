#region Using

using BestHTTP;
using Selrolor.Belvinia.Common;
using System;
using System.Collections;

#endregion

namespace Selrolor.Belvinia.Request
{
    /// <summary>
    /// Wraps BestHTTP's HTTPRequest class.
    /// </summary>
    public class BestHTTPRequestHandler : IHttpRequestHandler
    {
        protected HTTPRequest request = null;

        private HTTPResponse response;

        private bool isAborted;

        #region Interface

        public string URL { get; set; }

        public Uri Proxy { get; set; }

        public HttpMethod Method { get; set; }

        public string RequestContentType { get; set; }

        public string RequestTextBody { get; set; }

        public byte[] RequestBinaryBody { get; set; }

        public HttpHeaderCollection RequestHeaders { get; set; }

        public uint TimeoutSeconds { get; set; }

        public string ResponseTextBody { get { return response != null ? response.DataAsText : null; } }

        public byte[] ResponseBinaryBody { get { return response != null ? response.Data : null; } }

        public uint ResponseStatusCode
        {
            get
            {
                if (isAborted)
                {
                    return 499;
                }
                else if (response == null)
                {
                    return 0;
                }
                else
                {
                    return (uint)response.StatusCode;
                }
            }
        }

        public string ResponseConnectionErrorMessage
        {
            get { return request != null && request.Exception != null ? request.Exception.Message : null; }
        }

        public float Progress { get; protected set; }

        public bool IsFinished { get; protected set; }

        public BestHTTPRequestHandler()
        {
            RequestHeaders = new HttpHeaderCollection();
        }

        public string GetResponseHeader(string header)
        {
            return response != null ? response.GetFirstHeaderValue(header) : null;
        }

        public virtual IEnumerator Send()
        {
            request = new HTTPRequest(new Uri(URL), ToBestHttpMethod(Method), OnCompleted);
            if (TimeoutSeconds > 0)
            {
                request.Timeout = TimeSpan.FromSeconds(TimeoutSeconds);
            }

            if (Proxy != null)
            {
                request.Proxy = new HTTPProxy(Proxy);
            }

            if (RequestBinaryBody != null)
            {
                request.RawData = RequestBinaryBody;
            }
            else if (RequestTextBody != null)
            {
                request.RawData = System.Text.Encoding.UTF8.GetBytes(RequestTextBody);
            }

            if (request.RawData != null && RequestContentType != null)
            {
                request.AddHeader("Content-Type", RequestContentType);
            }

            foreach (var header in RequestHeaders) request.AddHeader(header.Key, header.Value);

            request.Send();

            while (!IsFinished) yield return null;
        }

        protected void OnCompleted(HTTPRequest originalRequest, HTTPResponse response)
        {
            this.response = response;
            Progress = 1f;
            IsFinished = true;
        }

        public void Abort()
        {
            isAborted = true;
            if (request != null) request.Abort();
        }

        #endregion

        private static HTTPMethods ToBestHttpMethod(HttpMethod method)
        {
            if (method == HttpMethods.POST) return HTTPMethods.Post;
            if (method == HttpMethods.PUT) return HTTPMethods.Put;
            if (method == HttpMethods.DELETE) return HTTPMethods.Delete;
            return HTTPMethods.Get;
        }
    }

    public class BestHttpRequestHandlerFactory : IHttpRequestHandlerFactory
    {
        #region Interface

        public IHttpRequestHandler CreateHttpRequestHandler()
        {
            return new BestHTTPRequestHandler();
        }

        public IAssetBundleHttpRequestHandler CreateAssetBundleHttpRequestHandler()
        {
            // BestHTTP does not decode asset bundles: Unity's handler does it.
            return new UnityAssetBundleWebRequestHandler();
        }

        #endregion
    }
}
