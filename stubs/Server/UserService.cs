// Stands in for the maker's user server (host users.service.example): accounts, sign-in tokens,
// subscriptions pushed by the game (stored, never making anyone premium) and achievements, in
// memory. An expired token answers 498 with a fresh token; an unknown one answers 401.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
    public class UserRecord
    {
        public string Id, Email, PasswordHash, Salt, FbId;
        public string FirstName = "", LastName = "", NickName = "", Gender = "", ProfilePicturePath = "", ThumbnailPicturePath = "", IpAddress = "";
    }

    public static class UserService
    {
        static readonly object Gate = new object();
        static readonly Dictionary<string, UserRecord> Users = new Dictionary<string, UserRecord>();
        static readonly Dictionary<string, (string userId, DateTime expires)> Tokens = new Dictionary<string, (string, DateTime)>();
        static readonly Dictionary<string, string> Renewed = new Dictionary<string, string>();
        static readonly List<JsonObject> Subscriptions = new List<JsonObject>();
        static readonly HashSet<(string user, string achievement)> UserAchievements = new HashSet<(string, string)>();

        /// <summary>The game's achievements: ids "1".."30", names Achiv0..Achiv29 (AchievementManager.AchivTags).</summary>
        public static readonly List<(string id, string name)> Achievements =
            Enumerable.Range(0, 30).Select(i => ((i + 1).ToString(), "Achiv" + i)).ToList();

        /// <summary>How long a token lasts (TOKEN_LIFETIME_SECONDS, default one hour).</summary>
        static TimeSpan TokenLifetime
        {
            get
            {
                string s = Environment.GetEnvironmentVariable("TOKEN_LIFETIME_SECONDS");
                return TimeSpan.FromSeconds(int.TryParse(s, out int n) && n > 0 ? n : 3600);
            }
        }

        public static void Map(RouteGroupBuilder g)
        {
            g.MapPost("/auth", Auth);
            g.MapPost("/auth/facebook", AuthFacebook);
            g.MapPost("/user/create", Create);
            g.MapPost("/user/update", Update);
            g.MapPost("/user/destroy", Destroy);
            g.MapPost("/user/resetpassword", ResetPassword);
            g.MapGet("/user/hasactivesubscription", HasActiveSubscription);
            g.MapGet("/user/currentsubscriptions", CurrentSubscriptions);
            g.MapGet("/user/{id}", Find);
            g.MapPost("/subscription/create", CreateSubscription);
            g.MapGet("/achievement", GetAchievements);
            g.MapPost("/userachievement/create", CreateUserAchievement);
            g.MapPost("/userachievement/find", FindUserAchievements);
        }

        // ---- tokens ----

        /// <summary>
        /// Checks the Bearer token. No token: (null, null) unless required (then 401). Unknown token:
        /// 401. Expired: the answer is 498 {"token": the new token that replaces it}.
        /// </summary>
        public static (UserRecord user, IResult error) Authenticate(HttpRequest request, bool required)
        {
            string header = request.Headers.Authorization.ToString();
            string token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : "";
            lock (Gate)
            {
                if (token.Length == 0)
                    return (null, required ? Http.Code(401, "401") : null);
                if (!Tokens.TryGetValue(token, out var entry) || !Users.TryGetValue(entry.userId, out UserRecord user))
                    return (null, Http.Code(401, "401"));
                if (entry.expires <= DateTime.UtcNow)
                {
                    // Every call still sending it (several may be under way) gets the same new token.
                    if (!Renewed.TryGetValue(token, out string renewed)) Renewed[token] = renewed = IssueToken(user.Id);
                    return (null, Http.Json(new JsonObject { ["token"] = renewed }, 498));
                }
                return (user, null);
            }
        }

        static string IssueToken(string userId)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
            Tokens[token] = (userId, DateTime.UtcNow + TokenLifetime);
            return token;
        }

        // ---- users ----

        public static bool Exists(string id)
        {
            lock (Gate) return id != null && Users.ContainsKey(id);
        }

        static string Hash(string password, string salt) =>
            Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), Convert.FromHexString(salt), 10000, HashAlgorithmName.SHA256, 32));

        static void SetPassword(UserRecord u, string password)
        {
            u.Salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            u.PasswordHash = Hash(password, u.Salt);
        }

        static UserRecord ByEmail(string email) =>
            string.IsNullOrEmpty(email) ? null : Users.Values.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

        static string NewId()
        {
            string id;
            do id = Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant(); while (Users.ContainsKey(id));
            return id;
        }

        /// <summary>The user as the game reads it; never premium, no old-premium role.</summary>
        static JsonObject ToJson(UserRecord u) => new JsonObject
        {
            ["id"] = u.Id,
            ["email"] = u.Email ?? "",
            ["firstName"] = u.FirstName,
            ["lastName"] = u.LastName,
            ["nickName"] = u.NickName,
            ["gender"] = u.Gender,
            ["profilePicturePath"] = u.ProfilePicturePath,
            ["thumbnailPicturePath"] = u.ThumbnailPicturePath,
            ["ipAddress"] = u.IpAddress,
            ["role"] = "Player",
            ["hasActiveSubscription"] = false,
            ["oldPremiumUser"] = new JsonArray(),
        };

        /// <summary>Copies the optional profile fields present in the request.</summary>
        static void CopyProfile(UserRecord u, JsonNode body)
        {
            u.FirstName = Http.Str(body, "firstName") ?? u.FirstName;
            u.LastName = Http.Str(body, "lastName") ?? u.LastName;
            u.NickName = Http.Str(body, "nickName") ?? u.NickName;
            u.Gender = Http.Str(body, "gender") ?? u.Gender;
            u.ProfilePicturePath = Http.Str(body, "profilePicturePath") ?? u.ProfilePicturePath;
            u.ThumbnailPicturePath = Http.Str(body, "thumbnailPicturePath") ?? u.ThumbnailPicturePath;
            u.IpAddress = Http.Str(body, "ipAddress") ?? u.IpAddress;
        }

        static async Task<IResult> Auth(HttpRequest request)
        {
            JsonNode body = await Http.Body(request);
            string email = Http.Str(body, "email"), password = Http.Str(body, "password");
            if (string.IsNullOrEmpty(email) || password == null) return Http.Code(400, "400");
            lock (Gate)
            {
                UserRecord u = ByEmail(email);
                if (u == null) return Http.Code(401, "401");
                // An account made through Facebook has no password yet: it must set one first.
                if (u.PasswordHash == null) return Http.Code(409, "409");
                if (Hash(password, u.Salt) != u.PasswordHash) return Http.Code(401, "401");
                return Http.Json(new JsonObject { ["user"] = ToJson(u), ["token"] = IssueToken(u.Id), ["code"] = "101", ["hasActiveSubscription"] = false });
            }
        }

        static async Task<IResult> AuthFacebook(HttpRequest request)
        {
            JsonNode body = await Http.Body(request);
            string fbId = Http.Str(body, "fb_id"), email = Http.Str(body, "email");
            if (string.IsNullOrEmpty(fbId) || string.IsNullOrEmpty(Http.Str(body, "fb_access_token"))) return Http.Code(400, "400");
            lock (Gate)
            {
                string code = "101";
                UserRecord u = Users.Values.FirstOrDefault(x => x.FbId == fbId) ?? ByEmail(email);
                if (u == null)
                {
                    // First sign-in with Facebook registers the account (code 102).
                    u = new UserRecord { Id = NewId(), Email = email ?? "" };
                    CopyProfile(u, body);
                    Users[u.Id] = u;
                    code = "102";
                }
                u.FbId = fbId;
                if (string.IsNullOrEmpty(u.NickName)) u.NickName = Http.Str(body, "nickName") ?? "";
                return Http.Json(new JsonObject { ["user"] = ToJson(u), ["token"] = IssueToken(u.Id), ["code"] = code, ["hasActiveSubscription"] = false });
            }
        }

        static async Task<IResult> Create(HttpRequest request)
        {
            JsonNode body = await Http.Body(request);
            string email = Http.Str(body, "email"), password = Http.Str(body, "password");
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@') || string.IsNullOrEmpty(password)) return Http.Code(400, "400");
            lock (Gate)
            {
                if (ByEmail(email) != null) return Http.Code(409, "409");
                var u = new UserRecord { Id = NewId(), Email = email.Trim() };
                CopyProfile(u, body);
                SetPassword(u, password);
                Users[u.Id] = u;
                return Http.Json(new JsonObject { ["user"] = ToJson(u), ["code"] = "100" }, 201);
            }
        }

        static async Task<IResult> Update(HttpRequest request)
        {
            var (me, error) = Authenticate(request, true);
            if (error != null) return error;
            JsonNode body = await Http.Body(request);
            JsonNode user = body?["user"];
            string id = Http.Str(user, "id");
            if (user == null) return Http.Code(400, "400");
            if (id != null && id != me.Id) return Http.Code(403, "403");
            lock (Gate)
            {
                string email = Http.Str(user, "email");
                if (!string.IsNullOrEmpty(email) && !string.Equals(email, me.Email, StringComparison.OrdinalIgnoreCase))
                {
                    if (ByEmail(email) != null) return Http.Code(409, "409");
                    me.Email = email;
                }
                CopyProfile(me, user);
                string password = Http.Str(user, "password");
                if (!string.IsNullOrEmpty(password)) SetPassword(me, password);
                return Http.Json(new JsonObject { ["user"] = ToJson(me) });
            }
        }

        static async Task<IResult> Destroy(HttpRequest request)
        {
            var (me, error) = Authenticate(request, true);
            if (error != null) return error;
            JsonNode body = await Http.Body(request);
            string id = Http.Str(body?["user"], "id");
            if (id != null && id != me.Id) return Http.Code(403, "403");
            lock (Gate)
            {
                Users.Remove(me.Id);
                foreach (var t in Tokens.Where(t => t.Value.userId == me.Id).Select(t => t.Key).ToList()) Tokens.Remove(t);
                UserAchievements.RemoveWhere(a => a.user == me.Id);
            }
            return Http.Json(new JsonObject { ["user"] = me.Id });
        }

        static IResult Find(string id, HttpRequest request)
        {
            var (_, error) = Authenticate(request, false);
            if (error != null) return error;
            lock (Gate)
                return Users.TryGetValue(id, out UserRecord u) ? Http.Json(ToJson(u)) : Http.Code(404, "404");
        }

        /// <summary>
        /// A known address gets a new password (printed in the server's log, standing in for the
        /// e-mail); an unknown one answers code 300, a malformed one 202.
        /// </summary>
        static async Task<IResult> ResetPassword(HttpRequest request)
        {
            JsonNode body = await Http.Body(request);
            string email = Http.Str(body, "email");
            if (string.IsNullOrWhiteSpace(email) || !email.Contains('@')) return Http.Code(400, "202");
            lock (Gate)
            {
                UserRecord u = ByEmail(email);
                if (u == null) return Http.Code(404, "300");
                string password = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();
                SetPassword(u, password);
                Console.WriteLine("Server stand-in: new password for " + u.Email + ": " + password);
                return Http.Json(new JsonObject { ["msg"] = "A new password was sent to " + u.Email });
            }
        }

        // ---- subscriptions: stored, never active ----

        static async Task<IResult> CreateSubscription(HttpRequest request)
        {
            var (me, error) = Authenticate(request, true);
            if (error != null) return error;
            JsonNode body = await Http.Body(request);
            if (body is not JsonObject) return Http.Code(400, "400");
            var stored = new JsonObject
            {
                ["user"] = me.Id,
                ["effectiveDate"] = Http.Str(body, "effectiveDate") ?? "",
                ["expirationDate"] = Http.Str(body, "expirationDate") ?? "",
                ["duration"] = Http.Str(body, "duration") ?? "",
                ["type"] = Http.Str(body, "type") ?? "",
                ["recurrent"] = Http.Bool(body, "recurrent") ?? false,
                // No purchase is ever verified here, so no subscription is active.
                ["active"] = false,
                ["token"] = Http.Str(body, "token") ?? "",
            };
            lock (Gate) Subscriptions.Add(stored);
            return Http.Json(stored.DeepClone(), 201);
        }

        static IResult HasActiveSubscription(string userId, HttpRequest request)
        {
            var (_, error) = Authenticate(request, false);
            if (error != null) return error;
            if (!Exists(userId)) return Http.Code(404, "404");
            return Http.Json(new JsonObject { ["hasActiveSubscription"] = false });
        }

        static IResult CurrentSubscriptions(string userId, HttpRequest request)
        {
            var (_, error) = Authenticate(request, false);
            if (error != null) return error;
            if (!Exists(userId)) return Http.Code(404, "404");
            lock (Gate)
                return Http.Json(new JsonArray(Subscriptions.Where(s => (string)s["user"] == userId).Select(s => (JsonNode)s.DeepClone()).ToArray()));
        }

        // ---- achievements ----

        /// <summary>The game's list, the same for everyone: the token is not looked at.</summary>
        static IResult GetAchievements(string game)
        {
            var list = new JsonArray();
            if (game == "2")
                foreach (var a in Achievements) list.Add(new JsonObject { ["id"] = a.id, ["name"] = a.name });
            return Http.Json(list);
        }

        static async Task<IResult> CreateUserAchievement(HttpRequest request)
        {
            var (me, error) = Authenticate(request, true);
            if (error != null) return error;
            JsonNode body = await Http.Body(request);
            string user = Http.Str(body, "user"), achievement = Http.Str(body, "achievement");
            if (user != me.Id) return Http.Code(403, "403");
            if (!Achievements.Any(a => a.id == achievement)) return Http.Code(404, "404");
            lock (Gate) UserAchievements.Add((user, achievement));
            return Http.Json(new JsonObject { ["user"] = user, ["achievement"] = achievement }, 201);
        }

        static async Task<IResult> FindUserAchievements(HttpRequest request)
        {
            var (_, error) = Authenticate(request, false);
            if (error != null) return error;
            JsonNode body = await Http.Body(request);
            string user = Http.Str(body, "user");
            var wanted = (body?["achievements"] as JsonArray)?.Select(n => n?.ToString()).Where(s => s != null).ToHashSet() ?? new HashSet<string>();
            var found = new JsonArray();
            lock (Gate)
                foreach (var a in UserAchievements.Where(a => a.user == user && (wanted.Count == 0 || wanted.Contains(a.achievement))).OrderBy(a => int.Parse(a.achievement)))
                    found.Add(new JsonObject { ["user"] = new JsonObject { ["id"] = a.user }, ["achievement"] = new JsonObject { ["id"] = a.achievement } });
            return Http.Json(found);
        }
    }
}
