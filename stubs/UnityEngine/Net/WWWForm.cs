// Stand-in for the Unity engine (no Unity here): WWWForm — fields as an url-encoded body.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public partial class WWWForm
    {
        /// <summary>
        /// Fields are stored as UTF-8 bytes and joined into url-encoded name=value pairs with &amp;
        /// each time data is read.
        /// </summary>
        readonly List<(string name, byte[] value)> parts = new List<(string, byte[])>();

        public void AddField(string fieldName, string value) => parts.Add((fieldName, Encoding.UTF8.GetBytes(value ?? "")));

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = "application/x-www-form-urlencoded"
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
                    Put((i > 0 ? "&" : "") + WebUtility.UrlEncode(p.name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(p.value)));
                }
                return o.ToArray();
            }
        }
    }
}
