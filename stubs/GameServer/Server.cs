// Game-server stand-in: a small HTTP server on 127.0.0.1 that answers what the game posts to
// /infinity/json/<endpoint>.php (form fields in, {"errorCode", "serverTime", "items"} out), from the state it
// keeps (saved to GAME_SERVER_STATE, default gameserver-state.json) and what the operator file sets up.
// Start it inside a host with Server.Start(port) (0 = a free port; returns the port) and Server.Stop(),
// or alone with `dotnet run --project stubs/GameServer -- --port N`. The operator file is operator.json next to
// the program (GAME_SERVER_OPERATOR or Start's operatorFile name another); Server.TimeShift moves its clock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static partial class Server
    {
        /// <summary>Added to the clock (tests move seasons and events on with it).</summary>
        public static TimeSpan TimeShift = TimeSpan.Zero;
        public static int Port { get; private set; }

        static readonly object gate = new object();
        static readonly Random random = new Random();
        static readonly JsonSerializerSettings fileSettings = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            DateParseHandling = DateParseHandling.None,
            Formatting = Formatting.Indented,
        };
        static readonly HashSet<string> readOnly = new HashSet<string>
        {
            "get_time", "get_mail_v2", "get_rankInfos_v4", "get_rank_v3", "get_ranklist_v3", "get_rewardlist_v2",
            "get_world_boss_infos", "get_world_boss_ranks", "get_world_boss_ranks_simple", "get_localization_spt",
        };

        static HttpListener listener;
        static State state;
        static Operator op;
        static string statePath;
        static DateTime now;

        /// <summary>Starts serving on 127.0.0.1; port 0 picks a free one. Returns the bound port.</summary>
        public static int Start(int port = 0, string stateFile = null, string operatorFile = null)
        {
            lock (gate)
            {
                if (listener != null)
                    return Port;
                statePath = Setting(stateFile, "GAME_SERVER_STATE", "gameserver-state.json");
                string opPath = Setting(operatorFile, "GAME_SERVER_OPERATOR", Path.Combine(AppContext.BaseDirectory, "operator.json"));
                op = JsonConvert.DeserializeObject<Operator>(File.ReadAllText(opPath), fileSettings);
                AddDataTexts();
                state = File.Exists(statePath) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(statePath), fileSettings) : new State();
                foreach (Boss b in op.worldBosses.Where(b => !state.bosses.Any(x => x.opId == b.id)))
                {
                    Boss copy = JsonConvert.DeserializeObject<Boss>(JsonConvert.SerializeObject(b, fileSettings), fileSettings);
                    copy.opId = b.id;
                    copy.finder = -1; // no finder: 0 would match a player who has no rank in it yet
                    state.bosses.Add(copy);
                }
                for (int tries = 0; ; tries++)
                {
                    int p = port != 0 ? port : FreePort();
                    var l = new HttpListener();
                    l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                    try
                    {
                        l.Start();
                        listener = l;
                        Port = p;
                        break;
                    }
                    catch (HttpListenerException) when (port == 0 && tries < 10)
                    {
                        l.Close();
                    }
                }
                new Thread(Loop) { IsBackground = true, Name = "GameServer" }.Start(listener);
                return Port;
            }
        }

        public static void Stop()
        {
            lock (gate)
            {
                if (listener == null)
                    return;
                listener.Close();
                listener = null;
                SaveState();
            }
        }

        static string Setting(string given, string env, string fallback)
        {
            if (!string.IsNullOrEmpty(given))
                return given;
            string value = Environment.GetEnvironmentVariable(env);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>
        /// The game also asks Localization for the names, descriptions and tips of its data tables
        /// (Assets/Resources/Json); they are written in English, so the table gives them as they are.
        /// </summary>
        static void AddDataTexts()
        {
            string dir = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); string.IsNullOrEmpty(dir) && d != null; d = d.Parent)
                    if (Directory.Exists(Path.Combine(d.FullName, "Assets", "Resources")))
                        dir = Path.Combine(d.FullName, "Assets", "Resources");
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(Path.Combine(dir, "Json")))
                return;
            var table = op.localizations["en"];
            foreach (string file in Directory.GetFiles(Path.Combine(dir, "Json"), "*.json"))
            {
                try
                {
                    foreach (JObject row in ParseJson(File.ReadAllText(file)).OfType<JObject>())
                        foreach (string field in new[] { "name", "description", "tip" })
                            if (row[field] is JValue v && v.Value is string text && text != string.Empty && !table.ContainsKey(text))
                                table[text] = text;
                }
                catch (JsonException)
                {
                }
            }
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static void Loop(object o)
        {
            var l = (HttpListener)o;
            while (l.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    break;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        static void Serve(HttpListenerContext context)
        {
            try
            {
                Match m = Regex.Match(context.Request.Url.AbsolutePath, @"^/infinity/json/(\w+)\.php$");
                if (!m.Success)
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }
                var form = new Dictionary<string, string>();
                foreach (string key in context.Request.QueryString.AllKeys.Where(k => k != null))
                    form[key] = context.Request.QueryString[key];
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                    form[key] = eq < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
                JObject reply;
                lock (gate)
                    reply = Handle(m.Groups[1].Value, new Request(form));
                byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer: " + e.Message);
                try { context.Response.Abort(); } catch (Exception) { }
            }
        }

        /// <summary>One request: errorCode 1 for a missing field, an unknown account or any fault.</summary>
        static JObject Handle(string endpoint, Request r)
        {
            now = DateTime.UtcNow + TimeShift;
            var items = new JObject();
            int code;
            try
            {
                bool changed = Settle();
                code = Dispatch(endpoint, r, items);
                if (changed || !readOnly.Contains(endpoint))
                    SaveState();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer " + endpoint + ": " + e.Message);
                code = 1;
                items = new JObject();
            }
            return new JObject
            {
                ["errorCode"] = code,
                ["serverTime"] = new DateTimeOffset(now).ToUnixTimeSeconds(),
                ["items"] = items,
            };
        }

        static int Dispatch(string endpoint, Request r, JObject items)
        {
            switch (endpoint)
            {
                case "login": return Login(r, items);
                case "get_time": return 0;
                case "save_player_v2": return SavePlayer(r, items);
                case "reset_game": return ResetGame(r);
                case "set_player_name": return SetPlayerName(r);
                case "set_recommender": return SetRecommender(r, items);
                case "set_answers": return SetAnswers(r);
                case "get_mail_v2": return GetMail(r, items);
                case "get_rankInfos_v4": return GetRankInfos(r, items);
                case "set_rank_v6": return SetRank(r, items);
                case "get_rank_v3": return GetRank(r, items);
                case "get_ranklist_v3": return GetRankList(r, items);
                case "get_rewardlist_v2": return GetRewardList(r, items);
                case "find_pvp_rank_v6": return FindPvpRank(r, items);
                case "get_world_boss_infos": return GetWorldBossInfos(r, items);
                case "set_world_boss_info": return SetWorldBossInfo(r);
                case "set_world_boss_rank": return SetWorldBossRank(r);
                case "get_world_boss_ranks": return GetWorldBossRanks(r, items, false);
                case "get_world_boss_ranks_simple": return GetWorldBossRanks(r, items, true);
                case "get_localization_spt": return GetLocalizationSpt(r, items);
                case "set_localization_spt": return SetLocalizationSpt(r);
                case "set_localization_vote": return SetLocalizationVote(r);
                case "buy_diamond": return BuyDiamond(r);
                default: throw new InvalidOperationException("unknown endpoint");
            }
        }

        static void SaveState()
        {
            string full = Path.GetFullPath(statePath);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full + ".tmp", JsonConvert.SerializeObject(state, fileSettings));
            File.Move(full + ".tmp", full, true);
        }

        /// <summary>The request's form fields; a missing one throws, which answers errorCode 1.</summary>
        class Request
        {
            readonly Dictionary<string, string> form;
            public Request(Dictionary<string, string> form) { this.form = form; }

            public string F(string key)
            {
                if (!form.TryGetValue(key, out string value))
                    throw new ArgumentException("missing field " + key);
                return value;
            }
            public string O(string key, string fallback = "") => form.TryGetValue(key, out string value) ? value : fallback;
            public long L(string key) => long.Parse(F(key), CultureInfo.InvariantCulture);
            public int I(string key) => (int)decimal.Parse(F(key), NumberStyles.Float, CultureInfo.InvariantCulture);
            public decimal D(string key) => decimal.Parse(F(key), NumberStyles.Float, CultureInfo.InvariantCulture);

            public Account Account()
            {
                string deviceId = F("deviceId");
                return state.accounts.Find(a => a.deviceId == deviceId)
                    ?? throw new ArgumentException("unknown account " + deviceId);
            }
        }

        // ---- shared helpers ----

        static string Time(DateTime d) => d.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        static JObject Hinted(string type) => new JObject { ["__type"] = type };

        static string Lang(Account acc) => acc.localCode.StartsWith("ko") ? "ko" : "en";

        static string Text(Dictionary<string, string> texts, string lang)
        {
            if (texts.TryGetValue(lang, out string text) || texts.TryGetValue("en", out text))
                return text;
            return texts.Values.FirstOrDefault() ?? string.Empty;
        }

        /// <summary>A Korean source text in the given language (the operator's table; Korean is the key itself).</summary>
        static string Translate(string key, string lang)
        {
            if (lang != "ko" && op.localizations.TryGetValue(lang, out var table) && table.TryGetValue(key, out string text))
                return text;
            return key;
        }

        static JToken ParseJson(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        static Account FindAccount(long playerId) => state.accounts.Find(a => a.playerId == playerId);

        /// <summary>A mail from the server to one player, its title the template's in each language (an argument given as
        /// a Func gets the language); it lasts 30 days.</summary>
        static void AddMail(long playerId, Mail template, string rewardType, double rewardValue, params object[] args)
        {
            state.mails.Add(new Mail
            {
                id = state.nextMailId++,
                playerId = playerId,
                title = template.title.ToDictionary(p => p.Key, p => string.Format(p.Value, args.Select(a => a is Func<string, string> f ? f(p.Key) : a).ToArray())),
                description = new Dictionary<string, string>(),
                rewardType = rewardType,
                rewardValue = rewardValue,
                subValue = 1,
                createdTime = now,
                endTime = now.AddDays(30),
            });
        }
    }
}
