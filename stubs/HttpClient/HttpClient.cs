// Stand-in for CI.HttpClient (Clayton Industries' Unity HttpClient, customised): really sends each request through
// System.Net.Http on a background task and runs every callback on the frame loop's thread (UnityEngine.Engine.Post).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CI.HttpClient
{
    public enum HttpCompletionOption { AllResponseContent, StreamResponseContent }

    /// <summary>
    /// This stub's upload status carries no values, and Send posts it once, only after the response
    /// headers have come back and not while the body is written; CI.HttpClient's upload callback
    /// reports the upload's progress as it goes.
    /// </summary>
    public class UploadStatusMessage
    {
    }

    /// <summary>What the server answered: its headers and the address that answered (after redirects).</summary>
    public class HttpResponseInfo
    {
        public WebHeaderCollection Headers { get; set; }
        public Uri ResponseUri { get; set; }
    }

    public class HttpResponseMessage<T>
    {
        public T Data { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string ReasonPhrase { get; set; }
        public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode <= 299;
        public int PercentageComplete { get; set; }
        public long TotalContentRead { get; set; }
        public long ContentReadThisRound { get; set; }
        public HttpWebRequest OriginalRequest { get; set; }
        public HttpResponseInfo OriginalResponse { get; set; }
        public Exception Exception { get; set; }
        /// <summary>The body of an error response.</summary>
        public string ExceptionBody { get; set; }
        /// <summary>"no_internet" when no server answered, else the error body's "exceptionCode", "code" or "error".</summary>
        public string ExceptionCode { get; set; }
    }

    public interface IHttpContent
    {
        string GetContentType();
        byte[] ReadAsByteArray();
    }

    public class ByteArrayContent : IHttpContent
    {
        private readonly byte[] _bytes;
        private readonly string _type;

        public ByteArrayContent(byte[] bytes, string mediaType)
        {
            _bytes = bytes ?? new byte[0];
            _type = mediaType;
        }

        public string GetContentType() => _type;
        public byte[] ReadAsByteArray() => _bytes;
    }

    public class FileContent : ByteArrayContent
    {
        public string Name { get; }
        public string FullFilePath { get; }
        public string MediaType { get; }

        public FileContent(string name, string fullFilePath, byte[] bytes, string mediaType) : base(bytes, mediaType)
        {
            Name = name;
            FullFilePath = fullFilePath;
            MediaType = mediaType;
        }
    }

    public class FormUrlEncodedContent : IHttpContent
    {
        private readonly System.Net.Http.FormUrlEncodedContent _content;

        public FormUrlEncodedContent(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            _content = new System.Net.Http.FormUrlEncodedContent(nameValueCollection);
        }

        public string GetContentType() => "application/x-www-form-urlencoded";
        public byte[] ReadAsByteArray() => _content.ReadAsByteArrayAsync().Result;
    }

    /// <summary>A multipart/form-data body; a FileContent part is sent as field "file" with its name as file name.</summary>
    public class MultipartContent : IHttpContent
    {
        private readonly MultipartFormDataContent _content;

        public MultipartContent(string boundary)
        {
            _content = new MultipartFormDataContent(boundary);
        }

        public void Add(IHttpContent content)
        {
            var part = new System.Net.Http.ByteArrayContent(content.ReadAsByteArray());
            if (content.GetContentType() != null)
                part.Headers.TryAddWithoutValidation("Content-Type", content.GetContentType());
            if (content is FileContent file)
                _content.Add(part, "file", file.Name);
            else
                _content.Add(part);
        }

        public string GetContentType() => _content.Headers.ContentType.ToString();
        public byte[] ReadAsByteArray() => _content.ReadAsByteArrayAsync().Result;
    }

    public class HttpClient
    {
        private static readonly System.Net.Http.HttpClient Net = new System.Net.Http.HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private CancellationTokenSource _abort = new CancellationTokenSource();

        /// <summary>Milliseconds to wait for the response headers.</summary>
        public int Timeout { get; set; } = 100000;
        /// <summary>Milliseconds allowed for reading the body.</summary>
        public int ReadWriteTimeout { get; set; } = 300000;
        public WebHeaderCollection Headers { get; } = new WebHeaderCollection();
        public Dictionary<string, string> CustomHeaders { get; } = new Dictionary<string, string>();

        /// <summary>Cancels every running request; each answers with a RequestCanceled WebException.</summary>
        public void Abort()
        {
            var old = _abort;
            _abort = new CancellationTokenSource();
            old.Cancel();
        }

        public void GetString(Uri uri, Action<HttpResponseMessage<string>> responseCallback, Dictionary<string, string> customHeaders = null) => Send(HttpMethod.Get, uri, null, HttpCompletionOption.AllResponseContent, responseCallback, null, customHeaders);
        public void GetByteArray(Uri uri, HttpCompletionOption completionOption, Action<HttpResponseMessage<byte[]>> responseCallback, Dictionary<string, string> customHeaders = null) => Send(HttpMethod.Get, uri, null, completionOption, responseCallback, null, customHeaders);
        public void Head(Uri uri, Action<HttpResponseMessage<string>> responseCallback) => Send(HttpMethod.Head, uri, null, HttpCompletionOption.AllResponseContent, responseCallback, null, null);
        public void Delete(Uri uri, Action<HttpResponseMessage<string>> responseCallback) => Send(HttpMethod.Delete, uri, null, HttpCompletionOption.AllResponseContent, responseCallback, null, null);
        public void Delete(Uri uri, HttpCompletionOption completionOption, Action<HttpResponseMessage<byte[]>> responseCallback) => Send(HttpMethod.Delete, uri, null, completionOption, responseCallback, null, null);
        public void Search(Uri uri, IHttpContent content, Action<HttpResponseMessage<string>> responseCallback) => Send(new HttpMethod("SEARCH"), uri, content, HttpCompletionOption.AllResponseContent, responseCallback, null, null);
        public void Patch(Uri uri, IHttpContent content, Action<HttpResponseMessage<string>> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null) => Send(HttpMethod.Patch, uri, content, HttpCompletionOption.AllResponseContent, responseCallback, uploadStatusCallback, null);
        public void Patch(Uri uri, IHttpContent content, HttpCompletionOption completionOption, Action<HttpResponseMessage<byte[]>> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null) => Send(HttpMethod.Patch, uri, content, completionOption, responseCallback, uploadStatusCallback, null);
        public void Post(Uri uri, IHttpContent content, Action<HttpResponseMessage<string>> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null, Dictionary<string, string> customHeaders = null) => Send(HttpMethod.Post, uri, content, HttpCompletionOption.AllResponseContent, responseCallback, uploadStatusCallback, customHeaders);
        public void Post(Uri uri, IHttpContent content, HttpCompletionOption completionOption, Action<HttpResponseMessage<byte[]>> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null) => Send(HttpMethod.Post, uri, content, completionOption, responseCallback, uploadStatusCallback, null);
        public void Put(Uri uri, IHttpContent content, Action<HttpResponseMessage<string>> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null) => Send(HttpMethod.Put, uri, content, HttpCompletionOption.AllResponseContent, responseCallback, uploadStatusCallback, null);
        public void Put(Uri uri, IHttpContent content, HttpCompletionOption completionOption, Action<HttpResponseMessage<byte[]>> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null) => Send(HttpMethod.Put, uri, content, completionOption, responseCallback, uploadStatusCallback, null);

        private void Send<T>(HttpMethod method, Uri uri, IHttpContent content, HttpCompletionOption option, Action<HttpResponseMessage<T>> callback, Action<UploadStatusMessage> upload, Dictionary<string, string> customHeaders)
        {
            // Everything the request needs is taken now, on the caller's thread.
            var request = new HttpRequestMessage(method, uri);
            foreach (string key in Headers)
                request.Headers.TryAddWithoutValidation(key, Headers[key]);
            foreach (var pair in CustomHeaders)
                request.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
            if (customHeaders != null)
                foreach (var pair in customHeaders)
                    request.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
            byte[] body = content?.ReadAsByteArray();
            if (content != null)
            {
                request.Content = new System.Net.Http.ByteArrayContent(body);
                if (content.GetContentType() != null)
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", content.GetContentType());
            }
            CancellationToken aborted = _abort.Token;
            int timeout = Timeout, readWriteTimeout = ReadWriteTimeout;
#pragma warning disable SYSLIB0014
            // This HttpWebRequest only gets the address and the method, none of the headers or the
            // body, and this stub never sends it: the request goes out through System.Net.Http
            // instead. In CI.HttpClient, OriginalRequest is the request that was actually sent.
            HttpWebRequest original = WebRequest.CreateHttp(uri);
#pragma warning restore SYSLIB0014
            original.Method = method.Method;
            Task.Run(async () =>
            {
                var message = new HttpResponseMessage<T> { OriginalRequest = original };
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(aborted);
                try
                {
                    cts.CancelAfter(timeout);
                    using var response = await Net.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cts.Token);
                    // From here the whole body read shares one time limit. HttpWebRequest's
                    // ReadWriteTimeout works differently: it uses the same 300000 ms default but
                    // limits each single read or write. A slow but steady download can therefore
                    // time out here where a per-read limit would not.
                    cts.CancelAfter(readWriteTimeout);
                    if (body != null && upload != null)
                        Engine.Post(() => upload(new UploadStatusMessage()));
                    message.StatusCode = response.StatusCode;
                    message.ReasonPhrase = response.ReasonPhrase;
                    var headers = new WebHeaderCollection();
                    // Each value on its own (a Set-Cookie header per cookie), as the server sent them.
                    foreach (var header in response.Headers.Concat(response.Content.Headers))
                        foreach (string value in header.Value)
                            headers.Add(header.Key, value);
                    message.OriginalResponse = new HttpResponseInfo { Headers = headers, ResponseUri = response.RequestMessage?.RequestUri ?? uri };
                    using Stream stream = await response.Content.ReadAsStreamAsync(cts.Token);
                    if (!response.IsSuccessStatusCode)
                    {
                        var error = await new StreamReader(stream).ReadToEndAsync(cts.Token);
                        message.ExceptionBody = error;
                        message.ExceptionCode = CodeOf(error);
                        message.Exception = new WebException("The remote server returned an error: (" + (int)response.StatusCode + ") " + response.ReasonPhrase + ".", null, WebExceptionStatus.ProtocolError, null);
                    }
                    else if (option == HttpCompletionOption.StreamResponseContent && typeof(T) == typeof(byte[]))
                    {
                        // Each chunk goes out on its own message; the last one read reports 100 percent.
                        long length = response.Content.Headers.ContentLength ?? -1, total = 0;
                        var buffer = new byte[65536];
                        byte[] pending = null;
                        while (true)
                        {
                            int read = await stream.ReadAsync(buffer, 0, buffer.Length, cts.Token);
                            if (pending != null)
                            {
                                total += pending.Length;
                                int percent = read == 0 ? 100 : length > 0 ? (int)Math.Min(99, total * 100 / length) : 0;
                                Deliver(callback, Chunk(message, (T)(object)pending, total, percent));
                            }
                            if (read == 0)
                                break;
                            pending = buffer.AsSpan(0, read).ToArray();
                        }
                        if (pending == null)
                            Deliver(callback, Chunk(message, (T)(object)new byte[0], 0, 100));
                        return;
                    }
                    else
                    {
                        var memory = new MemoryStream();
                        await stream.CopyToAsync(memory, cts.Token);
                        byte[] bytes = memory.ToArray();
                        message.Data = typeof(T) == typeof(string) ? (T)(object)System.Text.Encoding.UTF8.GetString(bytes) : (T)(object)bytes;
                        message.TotalContentRead = message.ContentReadThisRound = bytes.Length;
                    }
                }
                catch (Exception e)
                {
                    bool cancelled = aborted.IsCancellationRequested, timedOut = !cancelled && e is OperationCanceledException;
                    // No answer (or a broken one): 0 for no connection, RequestTimeout for a timeout.
                    message.StatusCode = timedOut ? HttpStatusCode.RequestTimeout : 0;
                    message.ReasonPhrase = timedOut ? "The operation has timed out." : e.Message;
                    message.Exception = new WebException(message.ReasonPhrase, e, cancelled ? WebExceptionStatus.RequestCanceled : timedOut ? WebExceptionStatus.Timeout : WebExceptionStatus.ConnectFailure, null);
                    message.ExceptionCode = cancelled ? null : "no_internet";
                }
                message.PercentageComplete = 100;
                Deliver(callback, message);
            });
        }

        private static HttpResponseMessage<T> Chunk<T>(HttpResponseMessage<T> first, T data, long total, int percent)
        {
            return new HttpResponseMessage<T> { Data = data, StatusCode = first.StatusCode, ReasonPhrase = first.ReasonPhrase, OriginalRequest = first.OriginalRequest, OriginalResponse = first.OriginalResponse, TotalContentRead = total, ContentReadThisRound = ((Array)(object)data).Length, PercentageComplete = percent };
        }

        private static void Deliver<T>(Action<HttpResponseMessage<T>> callback, HttpResponseMessage<T> message)
        {
            Engine.Post(() => callback(message));
        }

        private static string CodeOf(string errorBody)
        {
            try
            {
                var json = JObject.Parse(errorBody);
                return (string)(json["exceptionCode"] ?? json["code"] ?? json["error"]);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
