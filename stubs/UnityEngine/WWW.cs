// Stands in for Unity's WWW: one web request, started at once on a background task with HttpClient
// (routed through UnityEngine.Networking.ProxyRouting). A coroutine that yields it waits until it is
// done. With postData it is a POST, else a GET. error is null on success, else e.g. "404 Not Found";
// responseHeaders holds the response's headers and "STATUS", the status line.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private volatile bool done;
        private byte[] responseBytes = new byte[0];
        private string responseError;
        private Dictionary<string, string> headers =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                Finish(null, new byte[0], "<url> malformed");
                return;
            }
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        if (request.Content == null) continue;
                        request.Content.Headers.Remove(header.Key);
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    else
                    {
                        request.Headers.Remove(header.Key);
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
            }
            Task.Run(() => Run(request));
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return done; }
        }

        public override bool keepWaiting
        {
            get { return !done; }
        }

        /// <summary>0 until the response is in, then 1.</summary>
        public float progress
        {
            get { return done ? 1f : 0f; }
        }

        public string error
        {
            get { return done ? responseError : null; }
        }

        public byte[] bytes
        {
            get { return done ? responseBytes : new byte[0]; }
        }

        /// <summary>The body as UTF-8 text (a byte-order mark is dropped).</summary>
        public string text
        {
            get
            {
                if (!done) return "";
                byte[] b = responseBytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return done ? headers : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }
        }

        /// <summary>A new image placeholder sized from the body, when it is PNG or JPEG data.</summary>
        public Texture2D texture
        {
            get
            {
                var texture = new Texture2D(2, 2);
                if (done) texture.LoadImage(responseBytes);
                return texture;
            }
        }

        /// <summary>Cancels the request if it is still running.</summary>
        public void Dispose()
        {
            if (!done)
            {
                try { cancel.Cancel(); } catch (ObjectDisposedException) { }
            }
        }

        private async Task Run(HttpRequestMessage request)
        {
            try
            {
                using (request)
                using (HttpResponseMessage response = await ProxyRouting.SendAsync(request, cancel.Token).ConfigureAwait(false))
                {
                    byte[] body = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                    var received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    int code = (int)response.StatusCode;
                    string reason = string.IsNullOrEmpty(response.ReasonPhrase)
                        ? SpacedName(response.StatusCode)
                        : response.ReasonPhrase;
                    received["STATUS"] = "HTTP/" + response.Version.Major + "." + response.Version.Minor + " " + code + " " + reason;
                    foreach (var header in response.Headers)
                        received[header.Key] = string.Join(", ", header.Value);
                    foreach (var header in response.Content.Headers)
                        received[header.Key] = string.Join(", ", header.Value);
                    Finish(received, body, code >= 400 ? code + " " + reason : null);
                }
            }
            catch (Exception e)
            {
                Finish(null, new byte[0], Describe(e));
            }
        }

        private void Finish(Dictionary<string, string> received, byte[] body, string failure)
        {
            if (received != null) headers = received;
            responseBytes = body ?? new byte[0];
            responseError = failure;
            done = true;
        }

        private string Describe(Exception e)
        {
            if (cancel.IsCancellationRequested) return "Request aborted";
            if (e is TaskCanceledException || e is TimeoutException) return "Request timeout";
            for (Exception inner = e; inner != null; inner = inner.InnerException)
            {
                var socket = inner as SocketException;
                if (socket == null) continue;
                if (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.TryAgain
                    || socket.SocketErrorCode == SocketError.NoData)
                    return "Cannot resolve destination host";
                return "Cannot connect to destination host";
            }
            return e.Message;
        }

        /// <summary>NotFound gives "Not Found".</summary>
        private static string SpacedName(HttpStatusCode status)
        {
            string name = status.ToString();
            var spaced = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1])) spaced.Append(' ');
                spaced.Append(name[i]);
            }
            return spaced.ToString();
        }
    }
}
