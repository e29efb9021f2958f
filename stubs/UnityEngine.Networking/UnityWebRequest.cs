// Stand-in for UnityEngine.Networking.UnityWebRequest and DownloadHandler (Unity engine): real HTTP through HttpClient, finishing on a worker thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;

        public byte[] data { get { return bytes; } }
        /// <summary>
        /// The bytes are always decoded as UTF-8, while Unity's handler uses the charset named in
        /// the response's Content-Type when there is one.
        /// </summary>
        public string text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest request;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }
        internal override bool IsDone() { return request.isDone; }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        byte[] body;
        volatile bool finished;
        bool sent;

        internal UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            downloadHandler = new DownloadHandler();
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isDone { get { return finished; } }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest r = new UnityWebRequest(uri, "POST");
            r.body = formData.data;
            foreach (KeyValuePair<string, string> h in formData.headers) r.headers[h.Key] = h.Value;
            return r;
        }

        internal static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET"); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its state cannot be altered");
            sent = true;
            Task.Run(Run);
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task Run()
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) Fail("Unable to parse the URL: " + url);
                else if (uri.IsFile) Received(File.ReadAllBytes(uri.LocalPath));
                else if (uri.Scheme != "http" && uri.Scheme != "https") Fail("Unsupported protocol: " + uri.Scheme);
                else
                {
                    using (HttpRequestMessage m = new HttpRequestMessage(new HttpMethod(method), uri))
                    {
                        if (body != null) m.Content = new ByteArrayContent(body);
                        foreach (KeyValuePair<string, string> h in headers)
                            if (!m.Headers.TryAddWithoutValidation(h.Key, h.Value) && m.Content != null) m.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        using (HttpResponseMessage res = await client.SendAsync(m, cancel.Token).ConfigureAwait(false))
                        {
                            byte[] data = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            Received(data);
                            // Unity also gives the status code as responseCode, but here only this
                            // error text carries it.
                            if ((int)res.StatusCode >= 400) error = "HTTP/1.1 " + (int)res.StatusCode + " " + res.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is OperationCanceledException || e is UnauthorizedAccessException)
            {
                Fail(cancel.IsCancellationRequested ? "Request aborted" : "Cannot connect to destination host: " + e.Message);
            }
            finished = true;
        }

        void Received(byte[] data)
        {
            if (downloadHandler != null) downloadHandler.bytes = data;
        }

        void Fail(string message)
        {
            isNetworkError = true;
            error = message;
        }

        public void Dispose()
        {
            // This stub only cancels an unfinished send, while Unity frees the request and its
            // handler, after which they can no longer be used.
            if (!finished) cancel.Cancel();
        }
    }
}
