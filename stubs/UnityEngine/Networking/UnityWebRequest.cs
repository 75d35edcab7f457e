// Stand-in for UnityEngine.Networking's UnityWebRequest: real file:// and http(s):// requests through HttpClient, finishing over frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static readonly List<UnityWebRequest> sent = new List<UnityWebRequest>();
        static readonly bool hooked = Hook();

        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly CancellationTokenSource abort = new CancellationTokenSource();
        internal byte[] uploadData;
        Task task;
        AsyncOperation operation;
        volatile bool finished;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public Result result { get; private set; }

        // True as soon as the transfer has finished, so code that polls it in a loop ends;
        // the operation that SendWebRequest returns completes at the start of the next frame.
        public bool isDone
        {
            get { return finished; }
        }

        public bool isNetworkError
        {
            get { return result == Result.ConnectionError; }
        }

        public bool isHttpError
        {
            get { return result == Result.ProtocolError; }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() };
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandler(), uploadData = formData.data };
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return request;
        }

        public void SetRequestHeader(string name, string value)
        {
            if (operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            headers[name] = value;
        }

        public AsyncOperation SendWebRequest()
        {
            if (operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            operation = new AsyncOperation();
            result = Result.InProgress;
            task = Task.Run(Transfer);
            lock (sent)
                sent.Add(this);
            return operation;
        }

        public void Dispose()
        {
            abort.Cancel();
        }

        internal void Wait()
        {
            if (task != null)
                task.Wait();
        }

        // A path without a scheme, or a file:// URL, names a local file.
        internal static string LocalPath(string url)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                string rest = Uri.UnescapeDataString(url.Substring(5)).Replace('\\', '/');
                rest = rest.TrimStart('/');
                return rest.Length > 1 && rest[1] == ':' ? rest : "/" + rest;
            }
            return url.Contains("://") || !Path.IsPathRooted(url) ? null : url;
        }

        async Task Transfer()
        {
            byte[] body = null;
            try
            {
                string path = LocalPath(url);
                if (path != null)
                {
                    body = await File.ReadAllBytesAsync(path, abort.Token);
                    responseCode = 200;
                    result = Result.Success;
                }
                else
                    body = await Send(url.Contains("://") ? url : "http://" + url);
            }
            catch (OperationCanceledException)
            {
                Fail(abort.IsCancellationRequested ? "Request aborted" : "Request timeout");
            }
            catch (HttpRequestException e)
            {
                Fail(e.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host" : "Cannot connect to destination host");
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is UriFormatException || e is ArgumentException)
            {
                Fail("Cannot connect to destination host");
            }
            if (body != null)
            {
                // The count is set only once the whole body has arrived, whereas Unity's
                // downloadedBytes grows while data is still coming in.
                downloadedBytes = (ulong)body.Length;
                if (downloadHandler != null)
                    downloadHandler.Receive(body);
            }
            finished = true;
        }

        async Task<byte[]> Send(string address)
        {
            using (var message = new HttpRequestMessage(new HttpMethod(method), address))
            using (var limit = CancellationTokenSource.CreateLinkedTokenSource(abort.Token))
            {
                if (timeout > 0)
                    limit.CancelAfter(TimeSpan.FromSeconds(timeout));
                if (uploadData != null)
                    message.Content = new ByteArrayContent(uploadData);
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                    {
                        message.Content.Headers.Remove(header.Key);
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using (HttpResponseMessage response = await client.SendAsync(message, limit.Token))
                {
                    responseCode = (long)response.StatusCode;
                    byte[] body = await response.Content.ReadAsByteArrayAsync(limit.Token);
                    if (responseCode >= 400)
                    {
                        result = Result.ProtocolError;
                        error = "HTTP/" + response.Version.ToString(2) + " " + responseCode + " " + response.ReasonPhrase;
                    }
                    else
                        result = Result.Success;
                    return body;
                }
            }
        }

        void Fail(string message)
        {
            result = Result.ConnectionError;
            error = message;
        }

        static bool Hook()
        {
            Host.FrameStarted += CompleteFinished;
            return true;
        }

        static void CompleteFinished()
        {
            List<UnityWebRequest> done;
            lock (sent)
            {
                done = sent.FindAll(r => r.finished);
                sent.RemoveAll(r => r.finished);
            }
            foreach (UnityWebRequest request in done)
                request.operation.Finish();
        }
    }
}
