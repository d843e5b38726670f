// Stand-in for UnityEngine.WWW (Unity engine): a download or post that really goes over System.Net.Http (a file path or
// file:// URL is read from disk). Its answer comes into the game at the start of a frame; a coroutine that yields it waits
// till then, as for Unity's CustomYieldInstruction. Images are not decoded: their texture is a blank one.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IEnumerator, IDisposable
    {
        private static readonly HttpClient s_Client = new HttpClient();

        private readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        private byte[] m_Bytes = new byte[0];
        private Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            _ = Fetch(url, postData, headers, m_Cancel.Token);
        }

        public bool isDone { get; private set; }

        public string error { get; private set; }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }

        public string text
        {
            // The text is always decoded as UTF-8 here, whereas Unity takes the charset from the
            // Content-Type header.
            get { return Encoding.UTF8.GetString(m_Bytes); }
        }

        // Header names in any case, as Unity gives them in capitals.
        public Dictionary<string, string> responseHeaders
        {
            get { return m_ResponseHeaders; }
        }

        public Texture2D textureNonReadable
        {
            get { return (Texture2D)Resources.Placeholder(typeof(Texture2D)); }
        }

        /// <summary>
        /// The texture is left as it is here, whereas Unity replaces its contents with the
        /// downloaded image.
        /// </summary>
        public void LoadImageIntoTexture(Texture2D texture)
        {
        }

        public void Dispose()
        {
            m_Cancel.Cancel();
        }

        object IEnumerator.Current
        {
            get { return null; }
        }

        bool IEnumerator.MoveNext()
        {
            return !isDone;
        }

        void IEnumerator.Reset()
        {
        }

        private async Task Fetch(string pUrl, byte[] pPostData, Dictionary<string, string> pHeaders, CancellationToken pCancel)
        {
            byte[] lBytes = new byte[0];
            Dictionary<string, string> lHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string lError = null;
            try
            {
                if (!Uri.TryCreate(pUrl, UriKind.Absolute, out Uri lUri) || lUri.IsFile)
                {
                    lBytes = await File.ReadAllBytesAsync(lUri != null ? lUri.LocalPath : pUrl, pCancel);
                }
                else
                {
                    HttpRequestMessage lRequest = new HttpRequestMessage(pPostData == null ? HttpMethod.Get : HttpMethod.Post, lUri);
                    if (pPostData != null)
                    {
                        lRequest.Content = new ByteArrayContent(pPostData);
                        lRequest.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    }
                    foreach (KeyValuePair<string, string> lHeader in pHeaders ?? new Dictionary<string, string>())
                    {
                        // A content header (such as Content-Type) goes on the posted data.
                        if (!lRequest.Headers.TryAddWithoutValidation(lHeader.Key, lHeader.Value) && lRequest.Content != null)
                        {
                            lRequest.Content.Headers.Remove(lHeader.Key);
                            lRequest.Content.Headers.TryAddWithoutValidation(lHeader.Key, lHeader.Value);
                        }
                    }
                    using (HttpResponseMessage lResponse = await s_Client.SendAsync(lRequest, pCancel))
                    {
                        lBytes = await lResponse.Content.ReadAsByteArrayAsync(pCancel);
                        foreach (KeyValuePair<string, IEnumerable<string>> lHeader in lResponse.Headers)
                        {
                            lHeaders[lHeader.Key] = string.Join(", ", lHeader.Value);
                        }
                        foreach (KeyValuePair<string, IEnumerable<string>> lHeader in lResponse.Content.Headers)
                        {
                            lHeaders[lHeader.Key] = string.Join(", ", lHeader.Value);
                        }
                        if (!lResponse.IsSuccessStatusCode)
                        {
                            lError = (int)lResponse.StatusCode + " " + lResponse.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception lException)
            {
                lError = lException.Message;
            }
            PlayerLoop.Post(() =>
            {
                m_Bytes = lBytes;
                m_ResponseHeaders = lHeaders;
                error = lError;
                isDone = true;
            });
        }
    }
}
