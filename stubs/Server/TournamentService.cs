// Stands in for the maker's tournament server (host tournaments.example): points per user kept in
// memory with the time they were earned; the monthly tournaments (one per calendar month, UTC) and
// the all-time "Historic" one add up the points earned within their dates, and rankings are
// computed from those sums.
using System.Globalization;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
    public static class TournamentService
    {
        const string GameId = "2";
        const string HistoricId = "historic";
        static readonly DateTime HistoricStart = new DateTime(2015, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static readonly DateTime HistoricEnd = new DateTime(2100, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        static readonly object Gate = new object();
        static readonly List<(string user, int points, DateTime at)> Points = new List<(string, int, DateTime)>();

        class Tournament
        {
            public string Id, Type, Description;
            public DateTime From, To;
        }

        public static void Map(RouteGroupBuilder g)
        {
            g.MapPost("/userpoint/create", SavePoints);
            g.MapGet("/user/ranking", PlayerRanking);
            g.MapGet("/tournament/getcurrent", Current);
            g.MapGet("/tournament/getprevious", Previous);
            g.MapGet("/tournament/ranking", Ranking);
            g.MapGet("/tournament/{id}", GetOne);
        }

        /// <summary>Adds points earned now (also used by the realtime part at a match's end).</summary>
        public static void AddPoints(string userId, int points)
        {
            lock (Gate) Points.Add((userId, points, DateTime.UtcNow));
        }

        static Tournament Monthly(int year, int month)
        {
            var from = new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Utc);
            return new Tournament { Id = "monthly" + from.ToString("yyyyMM", CultureInfo.InvariantCulture), Type = "Monthly", Description = "Monthly " + from.ToString("yyyy-MM", CultureInfo.InvariantCulture), From = from, To = from.AddMonths(1) };
        }

        static Tournament CurrentMonthly() => Monthly(DateTime.UtcNow.Year, DateTime.UtcNow.Month);

        static Tournament Historic() => new Tournament { Id = HistoricId, Type = "Historic", Description = "Historic", From = HistoricStart, To = HistoricEnd };

        static Tournament ById(string id)
        {
            if (id == HistoricId) return Historic();
            if (id != null && id.Length == 13 && id.StartsWith("monthly")
                && DateTime.TryParseExact(id.Substring(7), "yyyyMM", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime d)
                && d.Year >= 2015 && (d.Year < DateTime.UtcNow.Year || (d.Year == DateTime.UtcNow.Year && d.Month <= DateTime.UtcNow.Month)))
                return Monthly(d.Year, d.Month);
            return null;
        }

        static string Date(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

        static JsonObject ToJson(Tournament t) => new JsonObject
        {
            ["id"] = t.Id,
            ["description"] = t.Description,
            ["game"] = GameId,
            ["type"] = t.Type,
            ["auto"] = true,
            ["fromDate"] = Date(t.From),
            ["toDate"] = Date(t.To),
            ["createdAt"] = Date(t.From),
            ["updatedAt"] = Date(t.From),
        };

        /// <summary>Every user with points in the tournament's dates, by points (then first to reach them).</summary>
        static List<(string user, int points, int position)> Standings(Tournament t)
        {
            lock (Gate)
            {
                var rows = Points.Where(p => p.at >= t.From && p.at < t.To)
                    .GroupBy(p => p.user)
                    .Select(g => (user: g.Key, points: g.Sum(p => p.points), last: g.Max(p => p.at)))
                    .OrderByDescending(r => r.points).ThenBy(r => r.last).ThenBy(r => r.user, StringComparer.Ordinal)
                    .ToList();
                return rows.Select((r, i) => (r.user, r.points, i + 1)).ToList();
            }
        }

        static JsonObject Row((string user, int points, int position) r) => new JsonObject
        {
            ["user"] = new JsonObject { ["id"] = r.user },
            ["position"] = r.position,
            ["accumulatedPoints"] = r.points,
        };

        static async Task<IResult> SavePoints(HttpRequest request)
        {
            var (me, error) = UserService.Authenticate(request, true);
            if (error != null) return error;
            JsonNode body = await Http.Body(request);
            string user = Http.Str(body, "user"), game = Http.Str(body, "game");
            int? points = Http.Int(body, "points");
            if (points == null || game != GameId) return Http.Code(400, "400");
            if (user != me.Id) return Http.Code(403, "403");
            AddPoints(user, points.Value);
            return Http.Json(new JsonObject { ["user"] = user, ["game"] = game, ["points"] = points.Value }, 201);
        }

        /// <summary>limit 0: the player's own row; limit N: up to N rows above and N below it. 404 when unranked.</summary>
        static IResult PlayerRanking(string tournamentId, string userId, int? limit, HttpRequest request)
        {
            var (_, error) = UserService.Authenticate(request, false);
            if (error != null) return error;
            Tournament t = ById(tournamentId);
            if (t == null) return Http.Code(404, "404");
            var rows = Standings(t);
            int index = rows.FindIndex(r => r.user == userId);
            if (index < 0) return Http.Code(404, "404");
            int n = Math.Max(0, limit ?? 0);
            int first = Math.Max(0, index - n), last = Math.Min(rows.Count - 1, index + n);
            return Http.Json(new JsonArray(rows.Skip(first).Take(last - first + 1).Select(r => (JsonNode)Row(r)).ToArray()));
        }

        static IResult Current(string gameId, HttpRequest request)
        {
            var (_, error) = UserService.Authenticate(request, false);
            if (error != null) return error;
            var list = new JsonArray();
            if (gameId == GameId)
            {
                list.Add(ToJson(CurrentMonthly()));
                list.Add(ToJson(Historic()));
            }
            return Http.Json(list);
        }

        /// <summary>The last `limit` finished monthly tournaments, newest first; Historic has none.</summary>
        static IResult Previous(string gameId, string type, int? limit, HttpRequest request)
        {
            var (_, error) = UserService.Authenticate(request, false);
            if (error != null) return error;
            var list = new JsonArray();
            if (gameId == GameId && (type ?? "Monthly") == "Monthly")
            {
                DateTime month = CurrentMonthly().From;
                for (int i = 0; i < Math.Max(0, limit ?? 1); i++)
                {
                    month = month.AddMonths(-1);
                    if (month < HistoricStart) break;
                    list.Add(ToJson(Monthly(month.Year, month.Month)));
                }
            }
            return Http.Json(list);
        }

        /// <summary>Page `page` (from 1) of `limit` rows.</summary>
        static IResult Ranking(string tournamentId, int? page, int? limit, HttpRequest request)
        {
            var (_, error) = UserService.Authenticate(request, false);
            if (error != null) return error;
            Tournament t = ById(tournamentId);
            if (t == null) return Http.Code(404, "404");
            int size = Math.Max(1, limit ?? 10), p = Math.Max(1, page ?? 1);
            return Http.Json(new JsonArray(Standings(t).Skip((p - 1) * size).Take(size).Select(r => (JsonNode)Row(r)).ToArray()));
        }

        static IResult GetOne(string id, HttpRequest request)
        {
            var (_, error) = UserService.Authenticate(request, false);
            if (error != null) return error;
            Tournament t = ById(id);
            return t == null ? Http.Code(404, "404") : Http.Json(ToJson(t));
        }
    }
}
