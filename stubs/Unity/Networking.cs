// Stand-in for UnityEngine.Networking (UnityWebRequest, upload and download handlers, WWWForm) and
// UnityEngine.AsyncOperation. Requests are real HTTP through HttpClient and finish inside
// SendWebRequest, so a completed handler added afterwards runs at once, as Unity runs it for a
// finished operation; an exception in a handler is logged, as Unity logs it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace UnityEngine
{
    public class AsyncOperation
    {
        Action<AsyncOperation> handlers;

        public bool isDone { get; private set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) Invoke(value);
                else handlers += value;
            }
            remove => handlers -= value;
        }

        internal void Finish()
        {
            isDone = true;
            var pending = handlers;
            handlers = null;
            if (pending != null) Invoke(pending);
        }

        void Invoke(Action<AsyncOperation> handler)
        {
            try { handler(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class WWWForm
    {
        /// <summary>
        /// Fields are always encoded as multipart/form-data here, unlike Unity's WWWForm, which
        /// sends application/x-www-form-urlencoded unless binary data has been added.
        /// </summary>
        readonly MultipartFormDataContent content = new MultipartFormDataContent();

        public void AddField(string fieldName, string value) => content.Add(new StringContent(value ?? ""), fieldName);

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            var file = new ByteArrayContent(contents);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            content.Add(file, fieldName, fileName);
        }

        public byte[] data => content.ReadAsByteArrayAsync().Result;

        internal string contentType => content.Headers.ContentType.ToString();
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Unity's Result also has DataProcessingError; this stub never reports it.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        /// <summary>
        /// Each request gives up after 100 seconds and is then reported as ConnectionError, whereas
        /// Unity's timeout defaults to 0, meaning no limit.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        readonly string method;
        readonly string url;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler = new DownloadHandler();
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone => result != Result.InProgress;
        /// <summary>
        /// Progress is only 0 before completion and 1 after, unlike Unity, which reports the
        /// fraction sent while the upload runs.
        /// </summary>
        public float uploadProgress => isDone ? 1f : 0f;
        public ulong uploadedBytes => isDone && uploadHandler != null ? (ulong)uploadHandler.data.Length : 0;

        UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public static UnityWebRequest PostWwwForm(string uri, string form)
        {
            var request = new UnityWebRequest(uri, "POST") { uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(form)) };
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return request;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST") { uploadHandler = new UploadHandlerRaw(formData.data) };
            request.SetRequestHeader("Content-Type", formData.contentType);
            return request;
        }

        /// <summary>Releases the handlers; the request is not to be used afterwards.</summary>
        public void Dispose()
        {
            uploadHandler = null;
            downloadHandler = null;
        }

        public void SetRequestHeader(string name, string value)
        {
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            try
            {
                var message = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null) message.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var header in headers)
                {
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    else message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using var response = client.Send(message);
                downloadHandler.text = response.Content.ReadAsStringAsync().Result;
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
            {
                // A failed connection is logged as an error here, unlike Unity, which only sets
                // result and error and logs nothing.
                Debug.LogError($"{method} {url}: {e.Message}");
                result = Result.ConnectionError;
            }
            operation.Finish();
            return operation;
        }
    }
}
