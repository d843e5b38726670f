// Stand-in for UnityEngine.WWW (Unity engine): a web request, made over System.Net.Http.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        private static readonly HttpClient s_Client = new HttpClient();
        private readonly Task m_Task;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Task = Fetch(url, postData, headers);
        }

        public bool isDone
        {
            get { return m_Task.IsCompleted; }
        }

        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        // Keyed by the upper-case header name, as Unity gives them.
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();

        private async Task Fetch(string pUrl, byte[] pPostData, Dictionary<string, string> pHeaders)
        {
            try
            {
                HttpRequestMessage lRequest = new HttpRequestMessage(pPostData == null ? HttpMethod.Get : HttpMethod.Post, pUrl);
                if (pPostData != null)
                {
                    lRequest.Content = new ByteArrayContent(pPostData);
                }
                if (pHeaders != null)
                {
                    foreach (KeyValuePair<string, string> lHeader in pHeaders)
                    {
                        lRequest.Headers.TryAddWithoutValidation(lHeader.Key, lHeader.Value);
                    }
                }
                using (HttpResponseMessage lResponse = await s_Client.SendAsync(lRequest))
                {
                    foreach (KeyValuePair<string, IEnumerable<string>> lHeader in lResponse.Headers)
                    {
                        responseHeaders[lHeader.Key.ToUpperInvariant()] = string.Join(",", lHeader.Value);
                    }
                    bytes = await lResponse.Content.ReadAsByteArrayAsync();
                    if (!lResponse.IsSuccessStatusCode)
                    {
                        error = (int)lResponse.StatusCode + " " + lResponse.ReasonPhrase;
                    }
                }
            }
            catch (Exception lException)
            {
                error = lException.Message;
            }
        }
    }
}
