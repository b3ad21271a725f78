// Stand-in for BestHTTP's multipart form (BestHTTP.Forms): builds a real multipart/form-data body.
using System;
using System.IO;
using System.Text;

namespace BestHTTP.Forms
{
    public class HTTPMultiPartForm
    {
        readonly string boundary = "BestHTTP_" + Guid.NewGuid().ToString("N");
        readonly MemoryStream body = new MemoryStream();

        public void AddField(string fieldName, string value) =>
            AddPart(fieldName, null, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(value));

        public void AddBinaryData(string fieldName, byte[] content) =>
            AddPart(fieldName, fieldName, "application/octet-stream", content);

        public void PrepareRequest(HTTPRequest request) =>
            request.SetHeader("Content-Type", "multipart/form-data; boundary=\"" + boundary + "\"");

        public byte[] GetData()
        {
            var copy = new MemoryStream();
            body.WriteTo(copy);
            Write(copy, "--" + boundary + "--\r\n");
            return copy.ToArray();
        }

        void AddPart(string name, string fileName, string contentType, byte[] content)
        {
            Write(body, "--" + boundary + "\r\n");
            Write(body, "Content-Disposition: form-data; name=\"" + name + "\"" + (fileName != null ? "; filename=\"" + fileName + "\"" : "") + "\r\n");
            Write(body, "Content-Type: " + contentType + "\r\n\r\n");
            body.Write(content, 0, content.Length);
            Write(body, "\r\n");
        }

        static void Write(Stream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
