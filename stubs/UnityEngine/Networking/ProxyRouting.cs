// Stands in for the network route of Unity's web requests (no Unity type of this name): when the
// environment variable http_proxy is set (e.g. http://127.0.0.1:5080), every request goes to that
// address as plain http, https too, keeping the URL's path and query and sending the URL's own host
// (with its port, if any) in the Host header. Without it, requests go straight to the URL. WWW uses
// it, and so does the BestHTTP stand-in.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public static class ProxyRouting
    {
        /// <summary>How long connecting, and then the whole exchange, may take.</summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private static readonly Lazy<HttpClient> client = new Lazy<HttpClient>(() =>
            new HttpClient(new SocketsHttpHandler
            {
                UseProxy = false,          // the route is chosen here, not by the system proxy
                ConnectTimeout = Timeout,
                AllowAutoRedirect = true,
                UseCookies = false,
            })
            { Timeout = Timeout });

        /// <summary>One shared client that uses no system proxy; send through SendAsync.</summary>
        public static HttpClient Client
        {
            get { return client.Value; }
        }

        /// <summary>The http_proxy address, read at each call; null when it is unset or empty.</summary>
        public static Uri ProxyAddress
        {
            get
            {
                string value = Environment.GetEnvironmentVariable("http_proxy");
                if (string.IsNullOrWhiteSpace(value)) return null;
                value = value.Trim();
                if (!value.Contains("://")) value = "http://" + value;
                Uri proxy;
                return Uri.TryCreate(value, UriKind.Absolute, out proxy) ? proxy : null;
            }
        }

        /// <summary>
        /// Where a request for url really goes, and the Host header to send. With http_proxy set:
        /// the proxy's host and port, scheme http (ws for ws/wss), the url's path and query, and
        /// host = the url's host[:port]. Without it: the url itself and host = null (the default).
        /// </summary>
        public static (Uri target, string host) Rewrite(Uri url)
        {
            Uri proxy = ProxyAddress;
            if (proxy == null || url == null || !url.IsAbsoluteUri) return (url, null);
            string scheme = url.Scheme == "ws" || url.Scheme == "wss" ? "ws" : "http";
            var target = new Uri(scheme + "://" + proxy.Host + ":" + proxy.Port + url.PathAndQuery);
            string host = url.IsDefaultPort ? url.Host : url.Host + ":" + url.Port;
            return (target, host);
        }

        /// <summary>Rewrites the request's URI and Host header as Rewrite says, then sends it.</summary>
        public static Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var (target, host) = Rewrite(request.RequestUri);
            request.RequestUri = target;
            if (host != null) request.Headers.Host = host;
            return Client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken);
        }
    }
}
