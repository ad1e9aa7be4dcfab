// Stands in for the maker's servers: one ASP.NET Core app on 127.0.0.1 at one port (SERVER_PORT,
// default 5080, or --urls) that answers every host the game calls, chosen by the request's Host
// header (the game reaches it through its http_proxy setting). Everything is kept in memory.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using ServerStandIn;

Server.Build(args).Run();

namespace ServerStandIn
{
    public static class Server
    {
        /// <summary>The app, on SERVER_PORT unless --urls or ASPNETCORE_URLS name the address (the tests host it in their own process).</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (!args.Any(a => a.StartsWith("--urls")) && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ASPNETCORE_URLS")))
            {
                string port = Environment.GetEnvironmentVariable("SERVER_PORT");
                builder.WebHost.UseUrls("http://127.0.0.1:" + (string.IsNullOrWhiteSpace(port) ? "5080" : port.Trim()));
            }
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            var app = builder.Build();
            app.UseWebSockets();

            UserService.Map(app.MapGroup("/").RequireHost("users.service.example"));
            TournamentService.Map(app.MapGroup("/").RequireHost("tournaments.example"));
            OtherHosts.Map(app);
            Realtime.Map(app.MapGroup("/").RequireHost("127.0.0.1", "localhost"));
            app.MapFallback("{*path}", OtherHosts.Fallback);

            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Server stand-in listening on " + string.Join(", ", app.Urls)));
            return app;
        }
    }

    /// <summary>JSON helpers shared by the host areas.</summary>
    public static class Http
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string Text(JsonNode node) => node == null ? "null" : node.ToJsonString(Options);

        public static IResult Json(JsonNode node, int status = 200) =>
            Results.Text(Text(node), "application/json", System.Text.Encoding.UTF8, status);

        public static IResult Code(int status, string code) => Json(new JsonObject { ["code"] = code }, status);

        /// <summary>The body as JSON whatever its content type; null when it is not JSON.</summary>
        public static async Task<JsonNode> Body(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            string text = await reader.ReadToEndAsync();
            return Parse(text);
        }

        public static JsonNode Parse(string text)
        {
            try { return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text); }
            catch (JsonException) { return null; }
        }

        /// <summary>A field as text: strings as they are, numbers and bools in JSON form; else null.</summary>
        public static string Str(JsonNode obj, string key)
        {
            if (obj is not JsonObject o || !o.TryGetPropertyValue(key, out JsonNode v) || v == null) return null;
            if (v is JsonValue value && value.TryGetValue(out string s)) return s;
            return v is JsonValue ? v.ToJsonString() : null;
        }

        public static int? Int(JsonNode obj, string key)
        {
            string s = Str(obj, key);
            if (s == null) return null;
            return double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? (int)d : null;
        }

        public static bool? Bool(JsonNode obj, string key)
        {
            string s = Str(obj, key);
            return bool.TryParse(s, out bool b) ? b : null;
        }

        /// <summary>A 1x1 transparent PNG.</summary>
        public static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
    }
}
