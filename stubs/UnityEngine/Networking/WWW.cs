// Stand-in for Unity's legacy WWW (UnityEngine): a WWW runs a UnityWebRequest (real HTTP) and is a yield
// instruction that waits until it is done; texture is a placeholder sized from the image bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest m_Request;

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            m_Request = new UnityWebRequest(url, postData == null ? "GET" : "POST", new DownloadHandlerBuffer(),
                postData == null ? null : new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" });
            if (headers != null) foreach (var h in headers) m_Request.SetRequestHeader(h.Key, h.Value);
            m_Request.SendWebRequest();
        }

        public string url { get; }
        public bool isDone => m_Request.isDone;
        public override bool keepWaiting => !isDone;
        public float progress => isDone ? 1f : 0f;
        public string error => isDone ? m_Request.error : null;
        public byte[] bytes => isDone ? m_Request.downloadHandler.data ?? new byte[0] : new byte[0];
        public string text => isDone ? m_Request.downloadHandler.text ?? "" : "";

        public Dictionary<string, string> responseHeaders
        {
            get
            {
                var h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (!isDone) return h;
                if (m_Request.GetResponseHeaders() != null) foreach (var p in m_Request.GetResponseHeaders()) h[p.Key.ToUpperInvariant()] = p.Value;
                if (m_Request.responseCode > 0) h["STATUS"] = "HTTP/1.1 " + m_Request.responseCode;
                return h;
            }
        }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                if (isDone) t.LoadImage(bytes);
                return t;
            }
        }

        AssetBundle m_Bundle;
        public AssetBundle assetBundle => m_Bundle ?? (isDone && error == null ? m_Bundle = AssetBundle.Make(AssetBundle.NameFromUrl(url), bytes) : null);

        // As Unity's: spaces become '+', everything else outside letters/digits and -_.! ~*'() is %-escaped.
        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            var sb = new StringBuilder();
            foreach (byte b in e.GetBytes(s))
            {
                char c = (char)b;
                if (b < 128 && (char.IsLetterOrDigit(c) || "-_.!~*'()".IndexOf(c) >= 0)) sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        public static string UnEscapeURL(string s) => UnEscapeURL(s, Encoding.UTF8);
        public static string UnEscapeURL(string s, Encoding e) => s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));

        public void Dispose() => m_Request.Dispose();
    }
}
