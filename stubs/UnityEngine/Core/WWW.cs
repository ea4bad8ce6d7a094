// Stand-in for UnityEngine.WWW and WWWForm: a real HTTP GET through System.Net.Http on a background task (a WWWForm
// keeps nothing: nothing here sends one); the frame loop waits for the reply (EngineLoop.BeginRequest/EndRequest)
// and the result is set on the loop's thread. file:// URLs are read at once. LoadFromCacheOrDownload fetches
// nothing: it logs the URL and gives a WWW whose assetBundle is a stand-in AssetBundle, finished at once when
// cached, else its progress rises each frame over half a second of game time (as a download's bytes would arrive),
// then it is cached.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's WWW, this one has no bytes, texture or responseHeaders, and no constructor
    /// that takes post data or headers, so every request made here is a GET.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        volatile bool m_IsDone;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        AssetBundle m_Bundle;
        float m_Progress;
        Hash128 m_Hash;

        public string url { get; private set; }
        public bool isDone { get { return m_IsDone; } }
        /// <summary>
        /// For a plain GET, progress stays 0 until the reply arrives and then reads 1, whereas
        /// Unity's rises as the bytes come in.
        /// </summary>
        public float progress { get { return m_IsDone ? 1f : m_Progress; } }
        public string error { get { return m_Error; } }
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

        public WWW(string url) { Start(url); }

        WWW() { }

        void Start(string u)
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
                byte[] body = null; string err = null;
                try
                {
                    var req = new HttpRequestMessage(HttpMethod.Get, u);
                    using (var resp = await s_Client.SendAsync(req).ConfigureAwait(false))
                    {
                        body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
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
                    m_IsDone = true;
                });
                EngineLoop.EndRequest();
            });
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

        static WWW FromCache(string u)
        {
            Debug.Log("WWW.LoadFromCacheOrDownload " + u);
            var w = new WWW { url = u };
            w.m_IsDone = true;
            return w;
        }

        public static string EscapeURL(string s) { return s == null ? null : WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return s == null ? null : WebUtility.UrlDecode(s); }

        /// <summary>
        /// This does nothing, whereas Unity's Dispose aborts a download that is still in progress.
        /// </summary>
        public void Dispose() { }
    }

    public class WWWForm
    {
        public void AddField(string fieldName, string value) { }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { }
    }
}
