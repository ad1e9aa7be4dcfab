// Stands in for the maker's smaller servers: the news and ad-flag API (api.example), the build
// settings API (games.services.example), carrier billing (billing.example, which never confirms a
// payment), the load balancer (balancer.example:9200, answering this server's own address), the
// portal (portal.example, a plain page), the reachability probe (google.com) and picture URLs (a
// blank PNG).
using System.Text.Json.Nodes;

namespace ServerStandIn
{
    public static class OtherHosts
    {
        /// <summary>The configured news item (NEWS_TEXT / NEWS_IMAGE override it; empty leaves a field out).</summary>
        static string NewsText => Environment.GetEnvironmentVariable("NEWS_TEXT") ?? "Nuevas mesas en línea: invitá a tus amigos a jugar.";
        static string NewsImage => Environment.GetEnvironmentVariable("NEWS_IMAGE") ?? "http://api.example/api/News/image/2.png";

        /// <summary>The ad placements switched on (all of them).</summary>
        static readonly string[] AdFlags = { "fnaInGame", "fnaTutorial", "fnaPerfil", "fnaOffline", "fnaOnline", "fnaMenu", "fnaRanking", "fnaLoading", "fnaScroll", "fnaPlay" };

        /// <summary>Client versions (CLIENT_VERSION_REQUIRED / CLIENT_VERSION_LATEST, default 1.9): below the required one must update, below the latest may.</summary>
        static string RequiredVersion => Setting("CLIENT_VERSION_REQUIRED", "1.9");
        static string LatestVersion => Setting("CLIENT_VERSION_LATEST", "1.9");

        static string Setting(string name, string fallback) =>
            string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(name)) ? fallback : Environment.GetEnvironmentVariable(name).Trim();

        public static void Map(WebApplication app)
        {
            var api = app.MapGroup("/").RequireHost("api.example");
            api.MapGet("/api/News/get", News);
            api.MapGet("/api/ads/get", AdsFlags);

            app.MapGroup("/").RequireHost("games.services.example").MapPost("/game/builddata", BuildData);

            var billing = app.MapGroup("/").RequireHost("billing.example");
            billing.MapGet("/Server/getServerTime", () => Http.Json(new JsonObject { ["data"] = new JsonObject { ["serverTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() } }));
            billing.MapPost("/user/requestAni", BillingRequestAni);
            billing.MapPost("/user/suscriptionRequest", BillingNoSuccess);
            billing.MapPost("/user/checkTransactionCode", BillingNoSuccess);
            billing.MapPost("/user/discardCode", BillingDiscard);

            app.MapGroup("/").RequireHost("balancer.example").MapGet("/serverIP", (HttpContext ctx) =>
                Results.Text("127.0.0.1:" + ctx.Connection.LocalPort, "text/plain"));

            app.MapGroup("/").RequireHost("google.com", "www.google.com").MapGet("/", () =>
                Results.Text("<!doctype html><html itemscope=\"\" itemtype=\"http://schema.org/WebPage\" lang=\"es\"><head><title>Google</title></head><body></body></html>", "text/html"));
        }

        static IResult News(string gameId)
        {
            var news = new JsonObject();
            if (gameId == "2")
            {
                if (!string.IsNullOrEmpty(NewsText)) news["textContent"] = NewsText;
                if (!string.IsNullOrEmpty(NewsImage)) news["imageContent"] = NewsImage;
            }
            return Http.Json(new JsonObject { ["ServerResponse"] = new JsonObject { ["news"] = news, ["talbetixUrl"] = "http://portal.example/game/" + gameId } });
        }

        static IResult AdsFlags(string gameId)
        {
            var flags = new JsonObject();
            foreach (string f in AdFlags) flags[f] = gameId == "2";
            return Http.Json(new JsonObject { ["ServerResponse"] = new JsonObject { ["ads"] = new JsonArray(flags) } });
        }

        static JsonArray Networks() => new JsonArray(new JsonObject { ["adNetwork"] = "AudienceNetwork" });

        /// <summary>A build with an application id on a known OS gets the ads settings and the dictionary; else "not found".</summary>
        static async Task<IResult> BuildData(HttpRequest request)
        {
            JsonNode body = await Http.Body(request);
            string appId = Http.Str(body, "applicationId"), os = Http.Str(body, "os"), build = Http.Str(body, "buildCode");
            if (string.IsNullOrEmpty(appId) || string.IsNullOrEmpty(build) || (os != "Android" && os != "iOS"))
                return Http.Json(new JsonObject { ["mediator"] = "not found", ["dictionary"] = "not found" });

            JsonObject Video(string id) => new JsonObject
            {
                ["placementId"] = id,
                ["show"] = true,
                ["frequencyCap"] = new JsonObject { ["sessionReset"] = false, ["mode"] = 0, ["seconds"] = 180, ["requests"] = 0 },
                ["adNetworkPriority"] = Networks(),
            };
            var mediator = new JsonObject
            {
                ["videoAdPlacements"] = new JsonArray(Video("AfterGameVideo"), Video("BeforeGameVideo")),
                ["videoRewardAdPlacements"] = new JsonArray(),
                ["bannerAdPlacements"] = new JsonArray(),
            };
            var dictionary = new JsonObject { ["FsURL"] = "http://portal.example/mobile/fsintegrator/signin", ["showAcessoAoClubeButton"] = true };
            return Http.Json(new JsonObject { ["mediator"] = mediator, ["dictionary"] = dictionary });
        }

        // Carrier billing: no carrier line is ever detected, so no payment is ever confirmed.
        static async Task<IResult> BillingRequestAni(HttpRequest request)
        {
            JsonNode body = await Http.Body(request);
            if (string.IsNullOrEmpty(Http.Str(body, "installationId"))) return Http.Json(new JsonObject { ["data"] = new JsonObject { ["ani"] = "" } }, 400);
            return Http.Json(new JsonObject { ["data"] = new JsonObject { ["ani"] = "" } });
        }

        static async Task<IResult> BillingNoSuccess(HttpRequest request)
        {
            await Http.Body(request);
            return Http.Json(new JsonObject { ["data"] = new JsonObject { ["success"] = 0 } });
        }

        /// <summary>Discarding a code always works (25): there is nothing pending to keep.</summary>
        static async Task<IResult> BillingDiscard(HttpRequest request)
        {
            await Http.Body(request);
            return Http.Json(new JsonObject { ["statusPlatformCode"] = 25 });
        }

        static bool IsPicture(string path)
        {
            string p = path.ToLowerInvariant();
            return p.EndsWith(".png") || p.EndsWith(".jpg") || p.EndsWith(".jpeg") || p.EndsWith(".gif") || p.EndsWith(".webp")
                || p.Contains("/picture") || p.Contains("/image");
        }

        /// <summary>Version check of the realtime server: plain text.</summary>
        public static string VersionVerdict(string clientVersion)
        {
            if (!Version.TryParse(clientVersion ?? "", out Version v)) return "NeedToUpdateRequired";
            if (v < Version.Parse(RequiredVersion)) return "NeedToUpdateRequired";
            if (v < Version.Parse(LatestVersion)) return "NeedToUpdateNotRequired";
            return "OK";
        }

        /// <summary>Whatever no route took: a picture URL gets a blank PNG, the portal a plain page.</summary>
        public static IResult Fallback(HttpContext ctx)
        {
            string host = ctx.Request.Host.Host.ToLowerInvariant();
            if (ctx.Request.Method == "GET" && (IsPicture(ctx.Request.Path.Value ?? "") || host == "graph.facebook.com"))
                return Results.Bytes(Http.BlankPng, "image/png");
            if (host == "portal.example")
                return Results.Text("<!doctype html><html><head><title>Portal</title></head><body><h1>Portal</h1><p>" + System.Net.WebUtility.HtmlEncode(ctx.Request.Path.Value) + "</p></body></html>", "text/html");
            return Results.NotFound();
        }
    }
}
