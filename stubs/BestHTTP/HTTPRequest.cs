// Stand-in for BestHTTP's HTTPRequest: sends with System.Net.Http on a background task, reports on the engine loop's thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch,
        Merge,
        Options
    }

    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);
    public delegate void OnUploadProgressDelegate(HTTPRequest originalRequest, long uploaded, long uploadLength);

    /// <summary>
    /// One HTTP request. Send() starts it; the callback, Response and the final State are set on the
    /// loop's thread. It is an IEnumerator (MoveNext is true until it ends), so coroutines can wait on it.
    /// On failure the callback gets a null response and State is Error or (Connection)TimedOut.
    /// </summary>
    public class HTTPRequest : IEnumerator, IDisposable
    {
        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; set; }
        public byte[] RawData { get; set; }
        public bool IsKeepAlive { get; set; }
        public TimeSpan Timeout { get; set; }
        public HTTPRequestStates State { get; private set; }
        public HTTPResponse Response { get; private set; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public OnDownloadProgressDelegate OnProgress;
        public OnUploadProgressDelegate OnUploadProgress;

        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType) : this(uri, methodType, null) { }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback) { }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
            IsKeepAlive = HTTPManager.KeepAliveDefaultValue;
            Timeout = HTTPManager.RequestTimeout;
            State = HTTPRequestStates.Initial;
        }

        public void AddHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public void SetHeader(string name, string value)
        {
            headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Queued;
            HttpRequestMessage message = BuildMessage();
            TimeSpan timeout = Timeout;
            EngineLoop.BeginRequest();
            HTTPManager.RequestStarted();
            Task.Run(() => Run(message, timeout));
            return this;
        }

        public void Dispose()
        {
            Response = null;
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(ToHttpMethod(MethodType), Uri);
            if (RawData != null)
            {
                message.Content = new ByteArrayContent(RawData);
            }
            foreach (KeyValuePair<string, string> h in headers)
            {
                if (string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                {
                    if (message.Content == null) message.Content = new ByteArrayContent(new byte[0]);
                    message.Content.Headers.Remove(h.Key);
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                else
                {
                    message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            if (!IsKeepAlive) message.Headers.ConnectionClose = true;
            return message;
        }

        private async Task Run(HttpRequestMessage message, TimeSpan timeout)
        {
            HTTPRequestStates state;
            HTTPResponse response = null;
            Exception error = null;
            using (CancellationTokenSource timeoutSource = new CancellationTokenSource())
            {
                if (timeout > TimeSpan.Zero) timeoutSource.CancelAfter(timeout);
                try
                {
                    using (HttpResponseMessage resp = await HTTPManager.Client.SendAsync(message, timeoutSource.Token).ConfigureAwait(false))
                    {
                        byte[] data = await resp.Content.ReadAsByteArrayAsync(timeoutSource.Token).ConfigureAwait(false);
                        response = new HTTPResponse((int)resp.StatusCode, data);
                        state = HTTPRequestStates.Finished;
                    }
                }
                catch (OperationCanceledException e)
                {
                    error = e;
                    state = HTTPRequestStates.TimedOut;
                }
                catch (HttpRequestException e) when (e.InnerException is TimeoutException)
                {
                    error = e;
                    state = HTTPRequestStates.ConnectionTimedOut;
                }
                catch (Exception e)
                {
                    error = e;
                    state = HTTPRequestStates.Error;
                }
                finally
                {
                    message.Dispose();
                }
            }

            EngineLoop.Post(() => Finish(state, response, error));
            HTTPManager.RequestEnded();
            EngineLoop.EndRequest();
        }

        private void Finish(HTTPRequestStates state, HTTPResponse response, Exception error)
        {
            Response = response;
            if (state != HTTPRequestStates.Finished)
            {
                Debug.LogWarning("HTTPRequest " + MethodType + " " + Uri + " ended " + state + (error != null ? ": " + error.Message : ""));
            }
            if (response != null)
            {
                // Progress handlers run only once here, after the whole body has arrived, each
                // with the done count equal to the total; BestHTTP reports download and upload
                // progress repeatedly while data is moving.
                if (OnUploadProgress != null && RawData != null) OnUploadProgress(this, RawData.Length, RawData.Length);
                if (OnProgress != null) OnProgress(this, response.Data.Length, response.Data.Length);
            }
            State = state;
            if (Callback != null) Callback(this, response);
        }

        private static HttpMethod ToHttpMethod(HTTPMethods m)
        {
            switch (m)
            {
                case HTTPMethods.Head: return HttpMethod.Head;
                case HTTPMethods.Post: return HttpMethod.Post;
                case HTTPMethods.Put: return HttpMethod.Put;
                case HTTPMethods.Delete: return HttpMethod.Delete;
                case HTTPMethods.Patch: return HttpMethod.Patch;
                case HTTPMethods.Merge: return new HttpMethod("MERGE");
                case HTTPMethods.Options: return HttpMethod.Options;
                default: return HttpMethod.Get;
            }
        }

        // IEnumerator: a coroutine waits while the request has not ended.
        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return State < HTTPRequestStates.Finished;
        }

        public void Reset() { }
    }
}
