// Stand-in for Unity's web requests (UnityEngine.Networking): real HTTP GET, only to hosts that the setting
// UNITY_WEB_HOSTS maps to this machine ("host=http://127.0.0.1:port;...") and to loopback addresses; any other host
// fails as unreachable.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class CertificateHandler
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) { return false; }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request times out after 10 seconds here, unlike Unity, whose timeout defaults to
        /// 0, meaning no limit.
        /// </summary>
        private static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Dictionary<string, string> m_headers = new Dictionary<string, string>();
        private volatile bool m_done;

        public string url { get; set; }
        /// <summary>
        /// Kept but never consulted when sending here, unlike Unity, which asks it to validate
        /// HTTPS certificates.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public string error { get; private set; }
        public bool isDone => m_done;
        public bool isHttpError { get; private set; }
        public bool isNetworkError { get; private set; }

        public UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

        public void SetRequestHeader(string name, string value) { m_headers[name] = value; }

        /// <summary>Maps the URL's host through UNITY_WEB_HOSTS; null when the host is not mapped.</summary>
        private static string Resolve(string address)
        {
            Uri uri = new Uri(address);
            if (uri.IsLoopback) return address;
            string map = Environment.GetEnvironmentVariable("UNITY_WEB_HOSTS") ?? "";
            foreach (string entry in map.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = entry.Split('=', 2);
                if (pair.Length == 2 && pair[0].Trim() == uri.Host) return pair[1].Trim().TrimEnd('/') + uri.PathAndQuery;
            }
            return null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    string target = Resolve(url);
                    if (target == null) throw new HttpRequestException("Cannot resolve destination host");
                    using HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, target);
                    foreach (KeyValuePair<string, string> h in m_headers) message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using HttpResponseMessage response = await s_client.SendAsync(message);
                    long code = (long)response.StatusCode;
                    downloadHandler.text = await response.Content.ReadAsStringAsync();
                    if (code >= 400)
                    {
                        isHttpError = true;
                        error = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException)
                {
                    isNetworkError = true;
                    error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
                }
                finally
                {
                    m_done = true;
                    op.m_isDone = true;
                }
            });
            return op;
        }

        /// <summary>
        /// Does nothing in this stub; Unity's Dispose frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}
