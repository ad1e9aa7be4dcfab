// Stands in for the match side of the maker's realtime game server: it deals a new match's
// starting state in the form the game's Game.UpdateState reads (nations dealt at random, one troop
// each, the card deck, secret objectives in an objective game, the turn order), keeps the match's
// action messages for a rejoin, and keeps a ledger of owners and troops from the numbers those
// messages carry, to tell when a match is over, and follows the turn order the way the game's
// Game.EndTurn does, to know whose turn it is. It does not play the rules: the clients do.
using System.Text.Json.Nodes;

namespace ServerStandIn
{
    public class Seat
    {
        public string PlayerId, Name, UserId;   // UserId is null for a CPU seat
        public bool Cpu;
        public int Color;
        public bool Lost, Quit;
        public int LostReason, LostOrder = -1;
        public DateTime? DisconnectedAt;
    }

    public class Match
    {
        public const int TurnSeconds = 60;

        public string Id, AdminId;
        public int GameType;
        public List<Seat> Seats = new List<Seat>();     // in turn order
        public JsonObject Start;
        public List<string> Actions = new List<string>();   // the GameMessage texts, in order
        public Dictionary<int, string> Owner = new Dictionary<int, string>();
        public Dictionary<int, int> Troops = new Dictionary<int, int>();
        public bool Finished;
        public DateTime StartedAt = DateTime.UtcNow, TurnStartedAt = DateTime.UtcNow;
        public DateTime? ReenableBotAt;
        public Seat LastLoser;
        public string LastAttacker, LastDefender, Controller;   // Controller: the user running the CPU seat on turn
        public int NextActionId;   // the ActionId the clients expect next
        int lostCount, turn, roundStart, roundType, turnType, rotationType;
        bool attackTurn;

        /// <summary>The seat whose turn it is.</summary>
        public Seat Active => Seats[turn];

        public Seat SeatOf(string playerId) => Seats.FirstOrDefault(s => s.PlayerId == playerId);
        public IEnumerable<Seat> Humans => Seats.Where(s => !s.Cpu);
        public IEnumerable<Seat> Alive => Seats.Where(s => !s.Lost);

        static readonly float[] CpuAggressiveness = { 1f, 0.85f, 1.10f, 0.90f, 1.2f, 0.8f };

        /// <summary>
        /// A new match from the lobby room's seats: (slot, userId or null for CPU, name). Colours are
        /// the slot indexes; the seats are shuffled into the turn order.
        /// </summary>
        public static Match Deal(string id, string adminId, int gameType, int turnType, int rotationType, bool isAttackTurn,
            bool includeDestruction, List<(int slot, string userId, string name)> seats)
        {
            var rng = Random.Shared;
            var map = MapData.Load();
            var m = new Match { Id = id, AdminId = adminId, GameType = gameType, turnType = turnType, rotationType = rotationType, attackTurn = isAttackTurn };

            foreach (var s in seats.OrderBy(_ => rng.Next()))
                m.Seats.Add(new Seat
                {
                    Cpu = s.userId == null,
                    UserId = s.userId,
                    PlayerId = s.userId ?? "cpu_" + s.slot,
                    Name = s.name,
                    Color = s.slot,
                });

            // Nations: dealt at random from the last seat backwards, one troop each.
            var owned = m.Seats.ToDictionary(s => s, s => new List<int>());
            var pool = new List<int>(map.NationIds);
            int seatIndex = m.Seats.Count - 1;
            while (pool.Count > 0)
            {
                int k = rng.Next(pool.Count);
                int nation = pool[k];
                pool.RemoveAt(k);
                owned[m.Seats[seatIndex]].Add(nation);
                m.Owner[nation] = m.Seats[seatIndex].PlayerId;
                m.Troops[nation] = 1;
                seatIndex = seatIndex == 0 ? m.Seats.Count - 1 : seatIndex - 1;
            }

            // Cards: one per nation, shuffled.
            var deck = map.NationIds.OrderBy(_ => rng.Next()).ToList();

            // Secret objectives: 1..9 (and the destroy ones 10 + colour when included), never the
            // destruction of an absent colour or of one's own, no two alike.
            var objective = m.Seats.ToDictionary(s => s, s => 0);
            if (gameType == 1)
            {
                var taken = Enumerable.Range(0, 6).Where(c => !m.Seats.Any(s => s.Color == c)).Select(c => 10 + c).ToHashSet();
                foreach (Seat s in m.Seats)
                {
                    var choices = Enumerable.Range(1, includeDestruction ? 15 : 9).Where(o => !taken.Contains(o) && o != 10 + s.Color).ToList();
                    if (choices.Count == 0) break;
                    int pick = choices[rng.Next(choices.Count)];
                    taken.Add(pick);
                    objective[s] = pick;
                }
            }

            var players = new JsonArray();
            for (int i = 0; i < m.Seats.Count; i++)
            {
                Seat s = m.Seats[i];
                players.Add(new JsonObject
                {
                    ["colorId"] = s.Color,
                    ["playerId"] = s.PlayerId,
                    ["type"] = s.Cpu ? 1 : 0,
                    ["name"] = s.Name,
                    // The first seat starts its first reinforcement turn.
                    ["phase"] = i == 0 ? 1 : 0,
                    ["objectiveId"] = objective[s],
                    ["nationsOwnedIds"] = new JsonArray(owned[s].OrderBy(n => n).Select(n => (JsonNode)n).ToArray()),
                    ["cardIds"] = new JsonArray(),
                    ["reinforcements"] = i == 0 ? map.InitialReinforcements : 0,
                    ["numberOfConqueredNations"] = 0,
                    ["numberOfConqueredNationsInGame"] = 0,
                    ["numberOfNationsLostInGame"] = 0,
                    ["numberOfTroopsKilledInGame"] = 0,
                    ["numberOfTroopsLostInGame"] = 0,
                    ["lost"] = false,
                    ["lostReason"] = 0,
                    ["agressiveness"] = s.Cpu ? CpuAggressiveness[s.Color % CpuAggressiveness.Length] : 1f,
                });
            }

            m.Start = new JsonObject
            {
                ["map"] = new JsonObject { ["nations"] = new JsonArray(map.NationIds.Select(n => (JsonNode)new JsonObject { ["troops"] = 1, ["troopsReceivedThisRound"] = 0 }).ToArray()) },
                ["cards"] = new JsonArray(deck.Select(n => (JsonNode)new JsonObject { ["nationId"] = n, ["cardType"] = map.CardType[n], ["heldByPlayer"] = false, ["alreadyUsed"] = false }).ToArray()),
                ["players"] = players,
                ["playersTurnIndex"] = 0,
                ["roundType"] = 0,
                ["roundNumber"] = 0,
                ["roundStartPlayerIndex"] = 0,
                ["nationsPerReinforcementRatio"] = 2,
                ["gameType"] = gameType,
                ["turnType"] = turnType,
                ["rotationType"] = rotationType,
                ["isAttackTurn"] = isAttackTurn ? "True" : "False",
                ["initialTroopCountPerNation"] = 1,
                ["finished"] = false,
                ["currentCardIndex"] = 0,
                ["lastActionId"] = 0,
            };
            return m;
        }

        static int Num(JsonNode n) => n != null && double.TryParse(n.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? (int)d : 0;

        /// <summary>
        /// Books the troops and owners an action message states (placements, attack losses and the
        /// conquest they cause, moves, a card's bonus on its nation). Returns the action type.
        /// </summary>
        public string Apply(JsonNode data)
        {
            string type = Http.Str(data, "ActionType") ?? "";
            string from = Http.Str(data, "FromUserId");
            switch (type)
            {
                case "PLACE_TROOP_ACTION":
                    var ids = data["NationIds"] as JsonArray;
                    var troops = data["Troops"] as JsonArray;
                    for (int i = 0; ids != null && troops != null && i < ids.Count && i < troops.Count; i++)
                        Add(Num(ids[i]), Num(troops[i]));
                    break;
                case "ATTACK_ACTION":
                    int a = Num(data["AttackingNationId"]), d = Num(data["DefendingNationId"]);
                    Add(a, -Num(data["AttackingLosses"]));
                    Add(d, -Num(data["DefendingLosses"]));
                    LastAttacker = from;
                    LastDefender = Owner.GetValueOrDefault(d);
                    if (Troops.GetValueOrDefault(d) <= 0)
                    {
                        string previous = Owner.GetValueOrDefault(d);
                        Owner[d] = from;
                        Add(a, -1);
                        Troops[d] = 1;
                        Seat defeated = SeatOf(previous);
                        if (defeated != null && !defeated.Lost && !Owner.ContainsValue(previous))
                            Lose(defeated, 2);
                    }
                    break;
                case "MOVE_TROOPS_ACTION":
                    int t = Num(data["Troops"]);
                    Add(Num(data["FromNationId"]), -t);
                    Add(Num(data["ToNationId"]), t);
                    break;
                case "SINGLE_NATION_REINFORCEMENT_ACTION":
                    int n = Num(data["CardNationId"]);
                    if (Owner.GetValueOrDefault(n) == from) Add(n, 3);
                    break;
            }
            return type;
        }

        void Add(int nation, int troops)
        {
            if (Troops.ContainsKey(nation)) Troops[nation] += troops;
        }

        /// <summary>Marks a seat lost (1 disconnect, 2 killed, 3 another's objective), in order of losing.</summary>
        public void Lose(Seat s, int reason)
        {
            if (s.Lost) return;
            s.Lost = true;
            s.LostReason = reason;
            s.LostOrder = lostCount++;
            LastLoser = s;
        }

        /// <summary>
        /// Ends the turn as Game.EndTurn does and returns the seat that plays next: the next seat
        /// that has not lost; back at the round's first seat the round type moves on (two rounds of
        /// placing, a first attack round, then normal rounds); at the end of a normal round of
        /// classic rotation that completes it (its attack turn, or any with full turns), with more
        /// than two left, the first seat is passed over; every normal round flips the attack turn.
        /// </summary>
        public Seat EndTurn()
        {
            if (!Alive.Any()) return Active;
            do
            {
                turn = (turn + 1) % Seats.Count;
                if (turn != roundStart) continue;
                if (roundType < 3) roundType++;
                else
                {
                    if (rotationType == 1 && (attackTurn && turnType == 0 || turnType == 1) && Alive.Count() > 2)
                        do turn = (turn + 1) % Seats.Count; while (Seats[turn].Lost);
                    attackTurn = !attackTurn;
                }
                roundStart = turn;
            } while (Seats[turn].Lost);
            return Active;
        }

        /// <summary>
        /// The GameOver message: the winner gets 5 plus one per opponent; every other seat 1 plus
        /// the number of seats that lost before it; a seat that quit gets 0.
        /// </summary>
        public JsonObject GameOver(Seat winner, Seat loser, int reason, out Dictionary<Seat, int> points)
        {
            Finished = true;
            foreach (Seat s in Seats.Where(s => s != winner && !s.Lost)) Lose(s, reason);
            points = Seats.ToDictionary(s => s, s => s == winner ? 5 + (Seats.Count - 1) : s.Quit ? 0 : 1 + Math.Max(0, s.LostOrder));
            var array = new JsonArray();
            foreach (var p in points) array.Add(new JsonObject { ["playerId"] = p.Key.PlayerId, ["pointsGained"] = p.Value });
            return new JsonObject
            {
                ["Command"] = "GameOver",
                ["MatchId"] = Id,
                ["GameOverPoints"] = new JsonObject { ["PlayerPointsArray"] = array },
                ["Winner"] = winner.PlayerId,
                ["Loser"] = loser.PlayerId,
                ["LostReason"] = reason,
            };
        }
    }

    /// <summary>
    /// The map's nation ids and card types, read from the Map scene's data file (MAP_FILE, else
    /// host/map.json found upward from the working or program folder); without it, nations 0..49.
    /// </summary>
    public class MapData
    {
        public List<int> NationIds = new List<int>();
        public Dictionary<int, int> CardType = new Dictionary<int, int>();
        public int InitialReinforcements = 5;

        static readonly string[] CardNames = { "SHIP", "CANNON", "BALOON", "JOKER" };

        public static MapData Load()
        {
            var data = new MapData();
            string file = Find();
            if (file != null)
            {
                try { data.Read(JsonNode.Parse(File.ReadAllText(file))); }
                catch (Exception e) { Console.WriteLine("Server stand-in: cannot read " + file + ": " + e.Message); data = new MapData(); }
            }
            if (data.NationIds.Count == 0)
                for (int i = 0; i < 50; i++) { data.NationIds.Add(i); data.CardType[i] = i % 3; }
            data.NationIds.Sort();
            return data;
        }

        static string Find()
        {
            string env = Environment.GetEnvironmentVariable("MAP_FILE");
            if (!string.IsNullOrEmpty(env)) return File.Exists(env) ? env : null;
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "host", "map.json");
                    if (File.Exists(candidate)) return candidate;
                }
            return null;
        }

        /// <summary>Every object with an integer id inside any "nations" array, wherever it sits.</summary>
        void Read(JsonNode node)
        {
            if (node is JsonObject o)
            {
                foreach (var (key, value) in o)
                {
                    if (key.Equals("initialReinforcementCount", StringComparison.OrdinalIgnoreCase) && int.TryParse(value?.ToString(), out int r))
                        InitialReinforcements = r;
                    else if (key.Equals("nations", StringComparison.OrdinalIgnoreCase) && value is JsonArray list)
                        foreach (JsonNode item in list) AddNation(item);
                    Read(value);
                }
            }
            else if (node is JsonArray a)
                foreach (JsonNode item in a) Read(item);
        }

        void AddNation(JsonNode item)
        {
            string idText = Http.Str(item, "nationId") ?? Http.Str(item, "id");
            if (!int.TryParse(idText, out int id) || CardType.ContainsKey(id)) return;
            string card = Http.Str(item, "cardType") ?? Http.Str(item, "card");
            int type = int.TryParse(card, out int c) ? c : Array.FindIndex(CardNames, n => n.Equals(card ?? "", StringComparison.OrdinalIgnoreCase));
            NationIds.Add(id);
            CardType[id] = type >= 0 ? type : id % 3;
        }
    }
}
