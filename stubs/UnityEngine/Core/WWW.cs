// Stand-in for UnityEngine.WWW and WWWForm: a real HTTP GET (or POST with a form) through System.Net.Http on a
// background task; the frame loop waits for the reply (EngineLoop.BeginRequest/EndRequest) and the result is set on
// the loop's thread. file:// URLs are read at once. LoadFromCacheOrDownload fetches nothing: it logs the URL and
// gives a WWW whose assetBundle is a stand-in AssetBundle, finished at once when cached, else its progress rises
// each frame over half a second of game time (as a download's bytes would arrive), then it is cached.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        volatile bool m_IsDone;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        AssetBundle m_Bundle;
        float m_Progress;
        Hash128 m_Hash;
        Texture2D m_Texture;

        public string url { get; private set; }
        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_IsDone ? 1f : m_Progress; } }
        public float uploadProgress { get { return m_IsDone ? 1f : 0f; } }
        public string error { get { return m_Error; } }
        public byte[] bytes { get { return m_Bytes; } }
        public int bytesDownloaded { get { return m_Bytes.Length; } }
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
        public override bool keepWaiting { get { return !m_IsDone; } }

        public string text
        {
            get
            {
                if (!m_IsDone || m_Bytes.Length == 0) return "";
                string s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public WWW(string url) { Start(url, null, null); }
        public WWW(string url, WWWForm form) { Start(url, form != null ? form.data : null, form != null ? form.headers : null); }
        public WWW(string url, byte[] postData) { Start(url, postData, null); }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) { Start(url, postData, headers); }

        WWW() { }

        void Start(string u, byte[] postData, Dictionary<string, string> headers)
        {
            url = u;
            if (u != null && u.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                try { m_Bytes = File.ReadAllBytes(new Uri(u).LocalPath); }
                catch (Exception e) { m_Error = e.Message; }
                m_IsDone = true;
                return;
            }
            EngineLoop.BeginRequest();
            Task.Run(async () =>
            {
                byte[] body = null; string err = null; var hdrs = new Dictionary<string, string>();
                try
                {
                    var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, u);
                    if (postData != null)
                    {
                        req.Content = new ByteArrayContent(postData);
                        string ct = null;
                        if (headers != null) headers.TryGetValue("Content-Type", out ct);
                        req.Content.Headers.TryAddWithoutValidation("Content-Type", ct ?? "application/x-www-form-urlencoded");
                    }
                    if (headers != null)
                        foreach (var kv in headers)
                            if (kv.Key != "Content-Type") req.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                    using (var resp = await s_Client.SendAsync(req).ConfigureAwait(false))
                    {
                        body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        foreach (var h in resp.Headers) hdrs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        foreach (var h in resp.Content.Headers) hdrs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    err = e.InnerException != null ? e.InnerException.Message : e.Message;
                }
                EngineLoop.Post(() =>
                {
                    m_Bytes = body ?? new byte[0];
                    m_Error = err;
                    responseHeaders = hdrs;
                    m_IsDone = true;
                });
                EngineLoop.EndRequest();
            });
        }

        // A blank texture unless the bytes are an image.
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null)
                {
                    m_Texture = new Texture2D(2, 2);
                    LoadImageIntoTexture(m_Texture);
                }
                return m_Texture;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex)
        {
            if (tex != null && m_Bytes.Length > 0) tex.LoadImage(m_Bytes);
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && m_IsDone && m_Error == null) m_Bundle = new AssetBundle(BundleName(url));
                return m_Bundle;
            }
        }

        static string BundleName(string u)
        {
            if (string.IsNullOrEmpty(u)) return "";
            string s = u.Split('?')[0].TrimEnd('/');
            int i = s.LastIndexOf('/');
            return i >= 0 ? s.Substring(i + 1) : s;
        }

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash)
        {
            WWW w = FromCache(url);
            if (Caching.IsVersionCached(url, hash)) return w;
            w.m_IsDone = false;
            w.m_Hash = hash;
            EngineLoop.Tick += w.Arrive;
            return w;
        }

        void Arrive()
        {
            m_Progress += Time.unscaledDeltaTime / 0.5f;
            if (m_Progress < 1f) return;
            EngineLoop.Tick -= Arrive;
            Caching.MarkCached(url, m_Hash);
            m_IsDone = true;
        }

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) { return LoadFromCacheOrDownload(url, hash); }
        public static WWW LoadFromCacheOrDownload(string url, int version) { return FromCache(url); }
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return FromCache(url); }

        static WWW FromCache(string u)
        {
            Debug.Log("WWW.LoadFromCacheOrDownload " + u);
            var w = new WWW { url = u };
            w.m_IsDone = true;
            return w;
        }

        public static string EscapeURL(string s) { return s == null ? null : WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return s == null ? null : WebUtility.UrlDecode(s); }

        public void Dispose() { }
    }

    public class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mime)> m_Fields = new List<(string, byte[], string, string)>();
        readonly string m_Boundary = "----StandInBoundary" + Guid.NewGuid().ToString("N");
        bool m_Multipart;

        public void AddField(string fieldName, string value) { m_Fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, "file.dat", null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Multipart = true;
            m_Fields.Add((fieldName, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Content-Type", m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" }
                };
            }
        }

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                if (!m_Multipart)
                {
                    var sb = new StringBuilder();
                    foreach (var f in m_Fields)
                    {
                        if (sb.Length > 0) sb.Append('&');
                        sb.Append(WebUtility.UrlEncode(f.name)).Append('=').Append(WebUtility.UrlEncode(Encoding.UTF8.GetString(f.data)));
                    }
                    return Encoding.UTF8.GetBytes(sb.ToString());
                }
                foreach (var f in m_Fields)
                {
                    var head = new StringBuilder();
                    head.Append("--").Append(m_Boundary).Append("\r\n");
                    head.Append("Content-Disposition: form-data; name=\"").Append(f.name).Append('"');
                    if (f.fileName != null) head.Append("; filename=\"").Append(f.fileName).Append('"');
                    head.Append("\r\n");
                    if (f.mime != null) head.Append("Content-Type: ").Append(f.mime).Append("\r\n");
                    head.Append("\r\n");
                    var hb = Encoding.UTF8.GetBytes(head.ToString());
                    ms.Write(hb, 0, hb.Length);
                    ms.Write(f.data, 0, f.data.Length);
                    ms.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
                }
                var end = Encoding.ASCII.GetBytes("--" + m_Boundary + "--\r\n");
                ms.Write(end, 0, end.Length);
                return ms.ToArray();
            }
        }
    }
}
