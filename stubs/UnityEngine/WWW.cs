// A stand-in of Unity's WWW for this project, not the real engine: it posts for real over HTTP.
using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient();
        private volatile bool done;
        private volatile string body = "";
        private volatile string failure;

        // Starts the POST in the background; poll isDone from the main thread.
        public WWW(string url, byte[] postData, Hashtable headers)
        {
            this.url = url;
            Task.Run(() => Post(postData, headers));
        }

        public string url { get; }

        public bool isDone => done;
        public string text => body;
        public string error => failure;

        // The reply is read whole by the time isDone is true, so there is nothing left to release.
        public void Dispose() { }

        private async Task Post(byte[] postData, Hashtable headers)
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
                request.Content = new ByteArrayContent(postData ?? new byte[0]);
                if (headers != null)
                {
                    foreach (DictionaryEntry header in headers)
                    {
                        string key = header.Key.ToString();
                        string value = header.Value?.ToString();
                        // Content headers such as Content-Type go on the content, the rest on the request.
                        if (!request.Headers.TryAddWithoutValidation(key, value))
                        {
                            request.Content.Headers.TryAddWithoutValidation(key, value);
                        }
                    }
                }
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        failure = (int)response.StatusCode + " " + (response.ReasonPhrase ?? response.StatusCode.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            finally
            {
                done = true;
            }
        }
    }
}
