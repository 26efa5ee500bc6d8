// Stand-in for Unity's web requests (UnityEngine.Networking, WWWForm): real HTTP through HttpClient.
// A request to a host ending in ".example" goes to the base URL in WEB_STANDIN_URL as
// <base>/<host><path and query>; with that setting unset such requests fail as offline.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public override bool isDone => task.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { Success, ConnectionError, ProtocolError }

        /// <summary>
        /// Requests time out after 30 seconds in this stub, while Unity's default timeout of 0
        /// means none.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly HttpMethod method;
        HttpContent content;

        public string url { get; }
        /// <summary>
        /// Result starts as Success, so it reads Success while the request is still running, where
        /// Unity reports InProgress.
        /// </summary>
        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string url, HttpMethod method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, HttpMethod.Get);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, HttpMethod.Delete);
        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, HttpMethod.Post) { content = new FormUrlEncodedContent(formData.fields) };
        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, HttpMethod.Post) { content = new StringContent(postData, Encoding.UTF8, contentType) };

        public void Dispose() => content?.Dispose();

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Send() };

        async Task Send()
        {
            try
            {
                var target = new Uri(url);
                if (target.Host.EndsWith(".example"))
                {
                    string standIn = Environment.GetEnvironmentVariable("WEB_STANDIN_URL");
                    if (string.IsNullOrEmpty(standIn)) throw new HttpRequestException("Cannot resolve destination host");
                    target = new Uri(standIn.TrimEnd('/') + "/" + target.Host + target.PathAndQuery);
                }
                using var response = await client.SendAsync(new HttpRequestMessage(method, target) { Content = content });
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                if (result != Result.Success) error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }
    }
}
