#region Using

using Selrolor.Belvinia.Common;
using System;
using System.Collections;

#endregion

namespace Selrolor.Belvinia
{
    /// <summary>
    /// One HTTP exchange: the request to send and, once Send has run, the response.
    /// </summary>
    public interface IHttpRequestHandler
    {
        string URL { get; set; }

        Uri Proxy { get; set; }

        HttpMethod Method { get; set; }

        string RequestContentType { get; set; }

        string RequestTextBody { get; set; }

        byte[] RequestBinaryBody { get; set; }

        HttpHeaderCollection RequestHeaders { get; set; }

        uint TimeoutSeconds { get; set; }

        string ResponseTextBody { get; }

        byte[] ResponseBinaryBody { get; }

        /// <summary>
        /// 0 when no response came (connection error), 499 when aborted.
        /// </summary>
        uint ResponseStatusCode { get; }

        string ResponseConnectionErrorMessage { get; }

        float Progress { get; }

        bool IsFinished { get; }

        string GetResponseHeader(string header);

        IEnumerator Send();

        void Abort();
    }

    public interface IAssetBundleHttpRequestHandler : IHttpRequestHandler
    {
        uint CRC { get; set; }

        UnityEngine.AssetBundle ResponseAssetBundle { get; }
    }

    public interface IHttpRequestHandlerFactory
    {
        IHttpRequestHandler CreateHttpRequestHandler();

        IAssetBundleHttpRequestHandler CreateAssetBundleHttpRequestHandler();
    }

    public sealed class HttpMethod
    {
        public string Value { get; private set; }

        internal HttpMethod(string value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value;
        }
    }

    public static class HttpMethods
    {
        public static readonly HttpMethod GET = new HttpMethod("GET");
        public static readonly HttpMethod POST = new HttpMethod("POST");
        public static readonly HttpMethod PUT = new HttpMethod("PUT");
        public static readonly HttpMethod DELETE = new HttpMethod("DELETE");
    }

    public static class HttpConstants
    {
        public const string VersionHeader = "X-Belvinia-Version";
        public const string IdempotencyHeader = "X-Idempotency-Id";
    }
}

namespace Selrolor.Belvinia.Common
{
    public class HttpHeaderCollection : System.Collections.Generic.Dictionary<string, string>
    {
        public override string ToString()
        {
            var text = new System.Text.StringBuilder();
            foreach (var header in this)
            {
                text.AppendFormat("\n{0}: {1}", header.Key, header.Value);
            }
            return text.ToString();
        }
    }
}
