// Stands in for the maker's realtime game server (the host the balancer names: this server's own
// address): the client version check and the WebSocket at /realtime/connectWS?userId=…, carrying
// the game's {"Command": …} messages. It keeps the lobby's rooms and slots, starts matches (see
// Match.cs), relays each GameMessage to the match's other clients, pings, ticks the turn timer,
// tells which client runs a CPU seat, reports quits and the game's end, and answers Resynch.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace ServerStandIn
{
    public static class Realtime
    {
        const string NoMansLand = "nomansland";
        const string RoomPrefix = "matchLobby_";
        const string MatchPrefix = "match_";
        static readonly TimeSpan PingEvery = TimeSpan.FromSeconds(5);
        static readonly TimeSpan QuitGrace = TimeSpan.FromSeconds(30);
        static readonly TimeSpan Silence = TimeSpan.FromSeconds(10);

        class Conn
        {
            public string UserId, Room = NoMansLand;
            public readonly Channel<string> Out = Channel.CreateUnbounded<string>();
            public DateTime LastSeen = DateTime.UtcNow, LastPingSent = DateTime.UtcNow;
            public DateTime? LastClientPing;
            public void Send(JsonObject message) => Out.Writer.TryWrite(Http.Text(message));
            public void SendText(string text) => Out.Writer.TryWrite(text);
        }

        class Slot
        {
            public int State;   // 0 open, 1 human, 2 CPU, 3 closed
            public string UserId, Username;
        }

        class Room
        {
            public string Id, AdminId, IsAttackTurn = "false";
            public int GameType, TurnType, RotationType;
            public bool IncludeDestruction;
            public Slot[] Slots;
        }

        static readonly object Gate = new object();
        static readonly Dictionary<string, Conn> Connected = new Dictionary<string, Conn>();
        static readonly Dictionary<string, Room> Rooms = new Dictionary<string, Room>();
        static readonly Dictionary<string, Match> Matches = new Dictionary<string, Match>();
        static int roomCounter, matchCounter;
        static Timer ticker;

        public static void Map(RouteGroupBuilder g)
        {
            g.MapGet("/realtime/verifyClientVersion", (string clientVersion) => Results.Text(OtherHosts.VersionVerdict(clientVersion), "text/plain"));
            g.Map("/realtime/connectWS", Accept);
            ticker = new Timer(_ => Tick(), null, 1000, 1000);
        }

        static JsonObject Msg(string command) => new JsonObject { ["Command"] = command };

        // ---- connection ----

        static async Task Accept(HttpContext ctx)
        {
            if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
            string userId = ctx.Request.Query["userId"];
            using WebSocket ws = await ctx.WebSockets.AcceptWebSocketAsync();
            var conn = new Conn { UserId = userId };
            Task writer = Write(ws, conn);

            if (string.IsNullOrEmpty(userId) || !UserService.Exists(userId))
            {
                conn.Send(Msg("ConnectFailed"));
                conn.Out.Writer.TryComplete();
                await writer;
                await CloseQuietly(ws);
                return;
            }

            lock (Gate)
            {
                if (Connected.TryGetValue(userId, out Conn old)) old.Out.Writer.TryComplete();
                Connected[userId] = conn;
                Match live = LiveMatchOf(userId);
                if (live != null)
                {
                    live.Seats.First(s => s.UserId == userId).DisconnectedAt = null;
                    conn.Room = live.Id;
                }
                var hello = Msg("Connected");
                hello["RoomId"] = conn.Room;
                conn.Send(hello);
            }

            try
            {
                var buffer = new byte[16384];
                var message = new MemoryStream();
                while (ws.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult r = await ws.ReceiveAsync(buffer, ctx.RequestAborted);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    string text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                    message.SetLength(0);
                    if (r.MessageType == WebSocketMessageType.Text) Handle(conn, text);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is IOException) { }
            finally
            {
                Closed(conn);
                conn.Out.Writer.TryComplete();
                try { await writer; } catch { }
                await CloseQuietly(ws);
            }
        }

        static async Task Write(WebSocket ws, Conn conn)
        {
            try
            {
                await foreach (string text in conn.Out.Reader.ReadAllAsync())
                    await ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception) { }
        }

        static async Task CloseQuietly(WebSocket ws)
        {
            try
            {
                if (ws.State == WebSocketState.Open || ws.State == WebSocketState.CloseReceived)
                    using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2)))
                        await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", timeout.Token);
            }
            catch (Exception) { }
        }

        static void Closed(Conn conn)
        {
            lock (Gate)
            {
                if (!Connected.TryGetValue(conn.UserId ?? "", out Conn current) || current != conn) return;
                Connected.Remove(conn.UserId);
                if (Rooms.ContainsKey(conn.Room)) LeaveRoom(conn);
                // A seat in a live match waits a while for its player to come back.
                Match m = LiveMatchOf(conn.UserId);
                if (m == null) return;
                m.Seats.First(s => s.UserId == conn.UserId).DisconnectedAt = DateTime.UtcNow;
                if (m.Active.Cpu && m.Controller == conn.UserId) HandBot(m);
            }
        }

        static Match LiveMatchOf(string userId) =>
            Matches.Values.FirstOrDefault(m => !m.Finished && m.Seats.Any(s => s.UserId == userId && !s.Quit));

        // ---- messages ----

        static void Handle(Conn conn, string text)
        {
            JsonNode msg = Http.Parse(text);
            string command = Http.Str(msg, "Command");
            if (command == null) return;
            lock (Gate)
            {
                conn.LastSeen = DateTime.UtcNow;
                switch (command)
                {
                    case "Ping":
                        conn.LastClientPing = DateTime.UtcNow;
                        conn.Send(Msg("Pong"));
                        break;
                    case "JoinRoom": JoinRoom(conn, Http.Str(msg, "RoomId"), msg["Data"]); break;
                    case "CreateMatchLobby": CreateRoom(conn, msg); break;
                    case "GetMatchLobbyList": SendLobbyList(conn); break;
                    case "ChangeSlotType": ChangeSlot(conn, Http.Int(msg, "SlotIdx") ?? -1, Http.Int(msg, "SlotType")); break;
                    case "ChangeAdminSlot": ChangeSlot(conn, Http.Int(msg, "SlotIdx") ?? -1, null); break;
                    case "StartMatch": StartMatch(conn); break;
                    case "GameMessage": GameMessage(conn, msg, text); break;
                    case "Resynch": Resynch(conn, Http.Str(msg, "MatchId")); break;
                    // Pong, HandleBotOk and ConfirmAutomatch (no automatch queue is ever formed) need no answer.
                }
            }
        }

        // ---- lobby ----

        static JsonObject RoomJson(Room r)
        {
            var slots = new JsonArray();
            foreach (Slot s in r.Slots)
            {
                var o = new JsonObject { ["SlotState"] = s.State };
                if (s.State == 1) { o["UserId"] = s.UserId; o["Username"] = s.Username; }
                slots.Add(o);
            }
            return new JsonObject
            {
                ["RoomId"] = r.Id,
                ["AdminId"] = r.AdminId,
                ["GameType"] = r.GameType,
                ["TurnType"] = r.TurnType,
                ["RotationType"] = r.RotationType,
                ["IsAttackTurn"] = r.IsAttackTurn,
                ["IncludeDestructionObjetives"] = r.IncludeDestruction,
                ["Slots"] = slots,
            };
        }

        static IEnumerable<Conn> Members(Room r) =>
            r.Slots.Where(s => s.State == 1 && s.UserId != null && Connected.ContainsKey(s.UserId))
                .Select(s => Connected[s.UserId]).Where(c => c.Room == r.Id).Distinct();

        static void SendRoomState(Room r, IEnumerable<Conn> to = null)
        {
            var m = Msg("UpdateMatchState");
            m["MatchState"] = RoomJson(r);
            foreach (Conn c in to ?? Members(r)) c.Send((JsonObject)m.DeepClone());
        }

        static void Joined(Conn conn, string roomId)
        {
            conn.Room = roomId;
            var m = Msg("JoinRoomSuccess");
            m["RoomId"] = roomId;
            conn.Send(m);
        }

        static void Failed(Conn conn, string roomId)
        {
            var m = Msg("JoinRoomFailed");
            m["RoomId"] = roomId;
            conn.Send(m);
        }

        /// <summary>Leaves the lobby room or live match the connection is in.</summary>
        static void LeaveCurrent(Conn conn)
        {
            if (Rooms.ContainsKey(conn.Room)) LeaveRoom(conn);
            Match m = LiveMatchOf(conn.UserId);
            if (m != null) Quit(m, m.Seats.First(s => s.UserId == conn.UserId));
            conn.Room = NoMansLand;
        }

        /// <summary>Frees the user's slot; when the admin leaves, the room closes and its members are told (no admin seated).</summary>
        static void LeaveRoom(Conn conn)
        {
            Room r = Rooms[conn.Room];
            conn.Room = NoMansLand;
            foreach (Slot s in r.Slots.Where(s => s.State == 1 && s.UserId == conn.UserId))
            {
                s.State = 0; s.UserId = null; s.Username = null;
            }
            if (r.AdminId == conn.UserId || !r.Slots.Any(s => s.State == 1))
            {
                var members = Members(r).ToList();
                Rooms.Remove(r.Id);
                SendRoomState(r, members);
                foreach (Conn c in members) c.Room = NoMansLand;
            }
            else
                SendRoomState(r);
        }

        static void JoinRoom(Conn conn, string roomId, JsonNode data)
        {
            roomId ??= "";
            if (roomId.StartsWith(RoomPrefix))
            {
                int slot = Http.Int(data, "Slot") ?? -1;
                if (!Rooms.TryGetValue(roomId, out Room r) || slot < 0 || slot >= r.Slots.Length || r.Slots[slot].State != 0)
                {
                    Failed(conn, roomId);
                    return;
                }
                if (conn.Room == roomId)
                    foreach (Slot s in r.Slots.Where(s => s.State == 1 && s.UserId == conn.UserId)) { s.State = 0; s.UserId = null; s.Username = null; }
                else
                    LeaveCurrent(conn);
                r.Slots[slot] = new Slot { State = 1, UserId = conn.UserId, Username = Http.Str(data, "Username") ?? conn.UserId };
                Joined(conn, roomId);
                SendRoomState(r);
                return;
            }
            if (roomId == NoMansLand || roomId == "lobby")
            {
                LeaveCurrent(conn);
                Joined(conn, roomId);
                return;
            }
            Failed(conn, roomId);
        }

        static void CreateRoom(Conn conn, JsonNode msg)
        {
            LeaveCurrent(conn);
            var slots = (msg["Slots"] as JsonArray)?.Select(n => new Slot { State = Math.Clamp(Http.Int(n, "SlotState") ?? 0, 0, 3) }).ToArray();
            if (slots == null || slots.Length == 0) slots = Enumerable.Range(0, 6).Select(_ => new Slot()).ToArray();
            foreach (Slot s in slots.Where(s => s.State == 1)) s.State = 0;
            JsonNode data = msg["Data"];
            int mine = Math.Clamp(Http.Int(data, "Slot") ?? 0, 0, slots.Length - 1);
            slots[mine] = new Slot { State = 1, UserId = conn.UserId, Username = Http.Str(data, "Username") ?? conn.UserId };
            var r = new Room
            {
                Id = RoomPrefix + (++roomCounter),
                AdminId = conn.UserId,
                GameType = Math.Clamp(Http.Int(msg, "GameType") ?? 0, 0, 1),
                TurnType = Math.Clamp(Http.Int(msg, "TurnType") ?? 0, 0, 1),
                RotationType = Math.Clamp(Http.Int(msg, "RotationType") ?? 0, 0, 1),
                IsAttackTurn = Http.Str(msg, "IsAttackTurn") ?? "false",
                IncludeDestruction = bool.TryParse(Http.Str(msg, "IncludeDestructionObjetives"), out bool b) && b,
                Slots = slots,
            };
            Rooms[r.Id] = r;
            Joined(conn, r.Id);
            SendRoomState(r);
        }

        static void SendLobbyList(Conn conn)
        {
            var m = Msg("MatchLobbyList");
            m["List"] = new JsonArray(Rooms.Values.OrderBy(r => int.Parse(r.Id.Substring(RoomPrefix.Length))).Select(r => (JsonNode)RoomJson(r)).ToArray());
            m["OpenMatchesCount"] = Matches.Values.Count(x => !x.Finished);
            conn.Send(m);
        }

        /// <summary>
        /// The admin sets a slot (ChangeSlotType: open 0, CPU 2 or closed 3) or cycles it
        /// (ChangeAdminSlot: open, CPU, closed, open). A human other than the admin is sent out.
        /// </summary>
        static void ChangeSlot(Conn conn, int index, int? type)
        {
            if (!Rooms.TryGetValue(conn.Room, out Room r) || r.AdminId != conn.UserId || index < 0 || index >= r.Slots.Length) return;
            Slot s = r.Slots[index];
            if (s.State == 1 && s.UserId == conn.UserId) return;
            int target = type ?? (s.State == 0 ? 2 : s.State == 2 ? 3 : s.State == 1 ? 3 : 0);
            if (target != 0 && target != 2 && target != 3) return;
            if (s.State == 1 && s.UserId != null && Connected.TryGetValue(s.UserId, out Conn kicked) && kicked.Room == r.Id)
            {
                var closed = RoomJson(r);
                closed["AdminId"] = "";
                var m = Msg("UpdateMatchState");
                m["MatchState"] = closed;
                kicked.Room = NoMansLand;
                kicked.Send(m);
            }
            r.Slots[index] = new Slot { State = target };
            SendRoomState(r);
        }

        // ---- match ----

        static IEnumerable<Conn> InMatch(Match m) =>
            m.Humans.Where(s => !s.Quit && Connected.ContainsKey(s.UserId)).Select(s => Connected[s.UserId]).Where(c => c.Room == m.Id);

        static void StartMatch(Conn conn)
        {
            if (!Rooms.TryGetValue(conn.Room, out Room r) || r.AdminId != conn.UserId) return;
            var seats = r.Slots.Select((s, i) => (s, i)).Where(x => x.s.State == 1 || x.s.State == 2)
                .Select(x => (x.i, x.s.State == 1 ? x.s.UserId : null, x.s.State == 1 ? x.s.Username : "CPU " + (x.i + 1))).ToList();
            if (seats.Count < 2) { SendRoomState(r); return; }

            var members = Members(r).ToList();
            Rooms.Remove(r.Id);
            Match m = Match.Deal(MatchPrefix + (++matchCounter), r.AdminId, r.GameType, r.TurnType, r.RotationType,
                bool.TryParse(r.IsAttackTurn, out bool attack) && attack, r.IncludeDestruction, seats);
            Matches[m.Id] = m;
            foreach (Conn c in members)
            {
                c.Room = m.Id;
                var start = Msg("StartMatch");
                start["MatchId"] = m.Id;
                start["Game"] = m.Start.DeepClone();
                c.Send(start);
            }
            TurnStarted(m);
        }

        /// <summary>A new turn: the timer restarts, and a CPU seat on turn is handed to a client.</summary>
        static void TurnStarted(Match m)
        {
            m.TurnStartedAt = DateTime.UtcNow;
            var tick = Msg("TimerTick");
            tick["Seconds"] = Match.TurnSeconds;
            foreach (Conn c in InMatch(m)) c.Send((JsonObject)tick.DeepClone());
            if (m.Active.Cpu) HandBot(m);
        }

        /// <summary>
        /// HandleBot: the admin (or else another seated, connected human, not `avoid` if there is
        /// another) runs the CPU seat on turn; every client of the match is told, since each runs
        /// at most the one CPU seat named last. When none can, the seat waits for one.
        /// </summary>
        static void HandBot(Match m, Conn avoid = null)
        {
            var able = InMatch(m).OrderBy(c => c == avoid).ThenBy(c => c.UserId != m.AdminId).ToList();
            if (able.Count == 0) { m.Controller = null; return; }
            m.Controller = able[0].UserId;
            var msg = Msg("HandleBot");
            msg["ControllerId"] = m.Controller;
            msg["BotId"] = m.Active.PlayerId;
            foreach (Conn c in able) c.Send((JsonObject)msg.DeepClone());
        }

        /// <summary>Relays an action as the clients send it, and books it.</summary>
        static void Relay(Match m, JsonObject data, Conn from = null)
        {
            var msg = Msg("GameMessage");
            msg["MatchId"] = m.Id;
            msg["SenderId"] = from?.UserId ?? "";
            msg["ActionData"] = data;
            Relayed(m, Http.Text(msg), data, from);
        }

        static void GameMessage(Conn conn, JsonNode msg, string text)
        {
            string id = Http.Str(msg, "MatchId") ?? conn.Room;
            if (!Matches.TryGetValue(id, out Match m) || m.Finished || !m.Seats.Any(s => s.UserId == conn.UserId && !s.Quit)) return;
            if (msg["ActionData"] is JsonObject data) Relayed(m, text, data, conn);
        }

        static void Relayed(Match m, string text, JsonNode data, Conn from)
        {
            m.Actions.Add(text);
            foreach (Conn c in InMatch(m).Where(c => c != from)) c.SendText(text);
            m.NextActionId = (Http.Int(data, "ActionId") ?? m.NextActionId) + 1;
            // An end of turn counts for the seat on turn only, as the clients' EndTurnAction.
            bool ended = m.Apply(data) == "END_TURN_ACTION" && Http.Str(data, "FromUserId") == m.Active.PlayerId;
            CheckEnd(m);
            if (ended && !m.Finished)
            {
                m.EndTurn();
                TurnStarted(m);
            }
        }

        static void CheckEnd(Match m)
        {
            if (m.Finished) return;
            var alive = m.Alive.ToList();
            if (alive.Count <= 1)
                Finish(m, alive.FirstOrDefault() ?? m.SeatOf(m.LastAttacker) ?? m.Seats[0], m.LastLoser, m.LastLoser?.LostReason ?? 2);
            else if (!m.Humans.Any(s => !s.Quit))
                m.Finished = true;   // nobody left to play it
        }

        static void Finish(Match m, Seat winner, Seat loser, int reason)
        {
            loser ??= m.Seats.Where(s => s != winner).OrderByDescending(s => s.LostOrder).First();
            JsonObject over = m.GameOver(winner, loser, reason, out var points);
            foreach (Conn c in InMatch(m)) c.Send((JsonObject)over.DeepClone());
            foreach (var p in points.Where(p => !p.Key.Cpu && UserService.Exists(p.Key.UserId)))
                TournamentService.AddPoints(p.Key.UserId, p.Value);
            Console.WriteLine("Server stand-in: " + m.Id + " over, winner " + winner.PlayerId);
        }

        /// <summary>A seat leaves a live match: the others get PlayerQuit, and the match may be over.</summary>
        static void Quit(Match m, Seat seat)
        {
            if (seat.Quit) return;
            seat.Quit = true;
            seat.DisconnectedAt = null;
            m.Lose(seat, 1);
            var msg = Msg("PlayerQuit");
            msg["Player"] = seat.PlayerId;
            foreach (Conn c in InMatch(m).Where(c => c.UserId != seat.UserId)) c.Send((JsonObject)msg.DeepClone());
            CheckEnd(m);
            if (m.Finished) return;
            // A seat that quits on its turn ends it: the others' games go on to the next seat.
            if (m.Active == seat)
                Relay(m, new JsonObject { ["ActionId"] = m.NextActionId, ["FromUserId"] = seat.PlayerId, ["ActionType"] = "END_TURN_ACTION" });
            else if (m.Active.Cpu && m.Controller == seat.UserId) HandBot(m);
        }

        /// <summary>
        /// The starting state, then every action message so far in order: the client replays them.
        /// Its CPU seats are stopped meanwhile and handed back after the replay has had time to run.
        /// </summary>
        static void Resynch(Conn conn, string matchId)
        {
            if (matchId == null || !Matches.TryGetValue(matchId, out Match m) || m.Finished || !m.Seats.Any(s => s.UserId == conn.UserId && !s.Quit))
            {
                Failed(conn, matchId ?? "");
                return;
            }
            conn.Room = m.Id;
            m.Seats.First(s => s.UserId == conn.UserId).DisconnectedAt = null;
            var answer = Msg("Resynch");
            answer["MatchId"] = m.Id;
            answer["Game"] = m.Start.DeepClone();
            conn.Send(answer);
            // After the answer, which the client waits for alone: its CPU seats stop for the replay.
            var stop = Msg("HandleBot");
            stop["ControllerId"] = "";
            stop["BotId"] = "";
            conn.Send(stop);
            foreach (string action in m.Actions) conn.SendText(action);
            var tick = Msg("TimerTick");
            tick["Seconds"] = Math.Max(0, Match.TurnSeconds - (int)(DateTime.UtcNow - m.TurnStartedAt).TotalSeconds);
            conn.Send(tick);
            if (m.Active.Cpu && (m.Controller == null || m.Controller == conn.UserId))
            {
                if (InMatch(m).Any(c => c != conn)) HandBot(m, conn);
                else m.ReenableBotAt = DateTime.UtcNow + TimeSpan.FromSeconds(Math.Min(30, 2 + 0.2 * m.Actions.Count));
            }
        }

        // ---- every second ----

        static void Tick()
        {
            try
            {
                lock (Gate)
                {
                    DateTime now = DateTime.UtcNow;
                    foreach (Conn c in Connected.Values.Where(c => now - c.LastPingSent >= PingEvery))
                    {
                        c.LastPingSent = now;
                        c.Send(Msg("Ping"));
                    }
                    foreach (Match m in Matches.Values.Where(m => !m.Finished).ToList())
                    {
                        foreach (Seat s in m.Humans.Where(s => !s.Quit && s.DisconnectedAt != null && now - s.DisconnectedAt >= QuitGrace).ToList())
                            Quit(m, s);
                        if (m.Finished) continue;

                        // A CPU seat on turn whose runner replayed a rejoin, or had none, is handed again.
                        if (m.Active.Cpu && (m.ReenableBotAt != null ? now >= m.ReenableBotAt : m.Controller == null))
                        {
                            m.ReenableBotAt = null;
                            HandBot(m);
                        }
                        // Every seated client that was pinging has gone quiet while still connected:
                        // their game has ended (an objective met), won by the last attack's author.
                        var present = m.Humans.Where(s => !s.Lost && Connected.ContainsKey(s.UserId) && Connected[s.UserId].Room == m.Id).ToList();
                        var players = present.Select(s => Connected[s.UserId]).ToList();
                        if (m.Actions.Count > 0 && players.Count > 0 && players.All(c =>
                                c.LastClientPing != null && c.LastClientPing > m.StartedAt && now - c.LastClientPing > Silence && now - c.LastSeen < Silence))
                        {
                            // Never a seat that has quit or is away.
                            Seat winner = m.SeatOf(m.LastAttacker);
                            if (winner == null || winner.Lost || !winner.Cpu && !present.Contains(winner)) winner = present[0];
                            Seat loser = m.SeatOf(m.LastDefender);
                            Finish(m, winner, loser != winner ? loser : null, 3);
                        }
                    }
                    foreach (var old in Matches.Where(x => x.Value.Finished && now - x.Value.TurnStartedAt > TimeSpan.FromHours(1)).Select(x => x.Key).ToList())
                        Matches.Remove(old);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Server stand-in: realtime tick failed: " + e);
            }
        }
    }
}
