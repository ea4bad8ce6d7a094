// Stand-in for BestHTTP's HTTPResponse: status and body of a finished request.
using System.Text;
using UnityEngine;

namespace BestHTTP
{
    public class HTTPResponse
    {
        public int StatusCode { get; private set; }
        public byte[] Data { get; private set; }
        /// <summary>
        /// Always false, since this stub keeps no cache; BestHTTP gives true for a response served
        /// from its cache.
        /// </summary>
        public bool IsFromCache { get { return false; } }

        public bool IsSuccess
        {
            get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
        }

        private string dataAsText;
        public string DataAsText
        {
            get
            {
                if (Data == null) return string.Empty;
                if (dataAsText == null) dataAsText = Encoding.UTF8.GetString(Data);
                return dataAsText;
            }
        }

        private Texture2D texture;
        public Texture2D DataAsTexture2D
        {
            get
            {
                if (Data == null) return null;
                if (texture == null)
                {
                    Texture2D tex = new Texture2D(0, 0);
                    if (tex.LoadImage(Data)) texture = tex;
                }
                return texture;
            }
        }

        public HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data ?? new byte[0];
        }
    }
}
