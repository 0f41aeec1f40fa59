// Stand-in for the Unity engine's WWW and WWWForm (UnityEngine.dll): real HTTP, finished before the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Each WWW sends its request in the constructor through one shared HttpClient and blocks until
    /// the body is read, so the result is ready when the constructor returns. A failed request sets
    /// error instead of throwing. WWWForm builds the body and the Content-Type header that WWW(url,
    /// form) passes on.
    /// </summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
        }) { Timeout = TimeSpan.FromSeconds(30) };

        readonly string m_Url;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        readonly Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            // The request is made now, on the caller's thread; network time counts as no game time.
            try
            {
                HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
                if (postData != null) req.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (KeyValuePair<string, string> h in headers)
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (HttpResponseMessage res = s_Client.SendAsync(req).GetAwaiter().GetResult())
                {
                    m_Bytes = res.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    m_ResponseHeaders["STATUS"] = "HTTP/" + res.Version + " " + (int)res.StatusCode + " " + res.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in res.Headers) m_ResponseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in res.Content.Headers) m_ResponseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    if (!res.IsSuccessStatusCode) m_Error = (int)res.StatusCode + " " + res.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                Exception inner = e;
                while (inner.InnerException != null) inner = inner.InnerException;
                m_Error = inner.Message;
            }
        }

        public string url { get { return m_Url; } }
        /// <summary>
        /// isDone and progress are fixed at true and 1 here, unlike Unity, where they change while
        /// the download runs.
        /// </summary>
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public string error { get { return m_Error; } }
        public byte[] bytes { get { return m_Bytes; } }
        public string text
        {
            get
            {
                int bom = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, bom, m_Bytes.Length - bom);
            }
        }
        public Dictionary<string, string> responseHeaders { get { return m_ResponseHeaders; } }
        /// <summary>
        /// Dispose does nothing here, unlike Unity, where it frees the request.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
        // The stand-in keeps no asset-bundle cache: the bundle is always fetched.
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
        readonly List<KeyValuePair<string, byte[]>> m_Files = new List<KeyValuePair<string, byte[]>>();
        readonly List<string> m_FileNames = new List<string>(), m_MimeTypes = new List<string>();
        readonly string m_Boundary = Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, "application/octet-stream"); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Files.Add(new KeyValuePair<string, byte[]>(fieldName, contents));
            m_FileNames.Add(fileName ?? fieldName + ".dat");
            m_MimeTypes.Add(mimeType);
        }

        public Dictionary<string, string> headers
        {
            get
            {
                Dictionary<string, string> h = new Dictionary<string, string>();
                h["Content-Type"] = m_Files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + m_Boundary + "\"";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                if (m_Files.Count == 0)
                {
                    List<string> parts = new List<string>();
                    foreach (KeyValuePair<string, string> f in m_Fields) parts.Add(Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value));
                    return Encoding.UTF8.GetBytes(string.Join("&", parts));
                }
                MemoryStream ms = new MemoryStream();
                Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
                foreach (KeyValuePair<string, string> f in m_Fields)
                    write("--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n" + f.Value + "\r\n");
                for (int i = 0; i < m_Files.Count; i++)
                {
                    write("--" + m_Boundary + "\r\nContent-Disposition: form-data; name=\"" + m_Files[i].Key + "\"; filename=\"" + m_FileNames[i] + "\"\r\nContent-Type: " + m_MimeTypes[i] + "\r\n\r\n");
                    ms.Write(m_Files[i].Value, 0, m_Files[i].Value.Length);
                    write("\r\n");
                }
                write("--" + m_Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
