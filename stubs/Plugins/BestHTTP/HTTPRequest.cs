// Stand-in for BestHTTP's HTTPRequest, HTTPResponse and OnRequestFinishedDelegate (namespace
// BestHTTP), as the game's scripts call them: a GET sent for real with HttpClient on a background
// task, routed like the engine's WWW (UnityEngine.Networking.ProxyRouting, the http_proxy
// setting). The callback runs on the main thread, on a later frame: with the response (any status),
// or with a null response and Exception set when no answer came.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using PluginStubs;
using UnityEngine.Networking;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPRequest
    {
        readonly Uri uri;
        readonly OnRequestFinishedDelegate callback;

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback)
        {
            this.uri = uri;
            this.callback = callback;
        }

        /// <summary>Why no response came, when none did; else null.</summary>
        public Exception Exception { get; private set; }

        public void Send()
        {
            MainThread.EnsureRunner();
            Task.Run(Run);
        }

        async Task Run()
        {
            HTTPResponse response = null;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, uri))
                using (HttpResponseMessage answer = await ProxyRouting.SendAsync(request).ConfigureAwait(false))
                {
                    byte[] body = await answer.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    response = new HTTPResponse((int)answer.StatusCode, body);
                }
            }
            catch (Exception e)
            {
                Exception = e;
            }
            MainThread.Post(() =>
            {
                if (callback != null) callback(this, response);
            });
        }
    }

    public class HTTPResponse
    {
        readonly byte[] data;

        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            this.data = data ?? new byte[0];
        }

        public int StatusCode { get; private set; }

        /// <summary>The body as UTF-8 text.</summary>
        public string DataAsText { get { return Encoding.UTF8.GetString(data); } }
    }
}
