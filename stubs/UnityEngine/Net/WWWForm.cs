// Stand-in for the Unity engine (no Unity here): WWWForm — fields as an url-encoded body, or multipart once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public partial class WWWForm
    {
        readonly List<(string name, byte[] value, string fileName, string type)> parts = new List<(string, byte[], string, string)>();
        readonly string boundary = Guid.NewGuid().ToString("N");
        bool multipart;

        public void AddField(string fieldName, string value) => parts.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            parts.Add((fieldName, contents ?? Array.Empty<byte>(), fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = multipart ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                var o = new MemoryStream();
                void Put(string s) { var b = Encoding.UTF8.GetBytes(s); o.Write(b, 0, b.Length); }
                for (int i = 0; i < parts.Count; i++)
                {
                    var p = parts[i];
                    if (!multipart)
                    {
                        Put((i > 0 ? "&" : "") + WebUtility.UrlEncode(p.name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(p.value)));
                        continue;
                    }
                    Put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + p.name + "\"");
                    Put(p.fileName != null ? "; filename=\"" + p.fileName + "\"\r\nContent-Type: " + p.type : "\r\nContent-Type: text/plain; charset=\"utf-8\"");
                    Put("\r\n\r\n");
                    o.Write(p.value, 0, p.value.Length);
                    Put("\r\n");
                }
                if (multipart) Put("--" + boundary + "--\r\n");
                return o.ToArray();
            }
        }
    }
}
