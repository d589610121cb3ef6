// Game-server stand-in: rank seasons (PvP and Sky), their rank lists, opponents and rewards, and the world-boss
// events with their damage ranks. Orders are computed from what players uploaded.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static partial class Server
    {
        static readonly string[] rankTypes = { "Master", "Infinity", "Beginner", "TwoTwo", "Sky" }; // RankInfo.Type by number
        static readonly Dictionary<string, string> rankTypeNames = new Dictionary<string, string>
        {
            ["Master"] = "마스터대전", ["Infinity"] = "무한대전", ["Beginner"] = "루키대전", ["Sky"] = "천공의탑", ["TwoTwo"] = "2:2대전",
        };
        const int DailyBattleLimit = 132; // PvpBattlePanel's message: 132 entries per 24 hours

        // ---- seasons ----

        static string RankType(string value) => int.TryParse(value, out int n) ? rankTypes[n] : rankTypes.First(t => t == value);

        static Season SeasonOf(string type) => op.seasons.Find(s => s.type == type);

        /// <summary>Seasons follow each other from firstStart, each lasting days; the first is number 1.</summary>
        static int CurrentNum(Season s) => Math.Max(1, (int)Math.Floor((now - s.firstStart).TotalDays / s.days) + 1);

        static DateTime StartOf(Season s, int num) => s.firstStart.AddDays(s.days * (num - 1));

        static List<RankRecord> Ordered(string type, int num) => state.ranks
            .Where(x => x.type == type && x.num == num)
            .OrderByDescending(x => x.point).ThenByDescending(x => x.floor).ThenBy(x => x.saveTime).ToList();

        static RankRecord MyRank(Account acc, string type, int num) => state.ranks.Find(x => x.playerId == acc.playerId && x.type == type && x.num == num);

        /// <summary>
        /// Ended seasons, once each: the players who battled get their final rank among their previous ranks, and
        /// the operator's reward for it by mail.
        /// </summary>
        static bool Settle()
        {
            bool changed = false;
            foreach (var key in state.ranks.Select(x => (x.type, x.num)).Distinct().ToList())
            {
                Season s = SeasonOf(key.type);
                string id = key.type + ":" + key.num;
                if (s == null || StartOf(s, key.num + 1) > now || state.settledSeasons.Contains(id))
                    continue;
                state.settledSeasons.Add(id);
                changed = true;
                var order = Ordered(key.type, key.num).Where(x => x.battle > 0).ToList();
                for (int i = 0; i < order.Count; i++)
                {
                    Account acc = FindAccount(order[i].playerId);
                    if (acc == null)
                        continue;
                    if (!acc.previousRanks.TryGetValue(key.type, out var previous))
                        acc.previousRanks[key.type] = previous = new List<int>();
                    previous.Insert(0, i + 1);
                    int place = i + 1;
                    Reward w = s.rewards.Find(x => x.isRate ? (double)place / order.Count <= x.rankTo : place >= x.rank && place <= x.rankTo);
                    if (w == null)
                        continue;
                    Func<string, string> typeName = lang => Translate(rankTypeNames[key.type], lang);
                    foreach (var (type, value) in new[] { (w.rewardType1, w.rewardValue1), (w.rewardType2, w.rewardValue2), (w.rewardType3, w.rewardValue3) })
                        if (!string.IsNullOrEmpty(type))
                            AddMail(acc.playerId, op.seasonRewardMail, type, value, typeName, key.num, place);
                }
            }
            return changed;
        }

        static JObject RankJson(RankRecord x, List<RankRecord> order)
        {
            Account acc = FindAccount(x.playerId);
            List<int> previous = null;
            acc?.previousRanks.TryGetValue(x.type, out previous);
            int place = order.IndexOf(x) + 1;
            JObject rank = Hinted("Datas.Rank");
            rank["type"] = x.type;
            rank["num"] = x.num;
            rank["accountId"] = x.playerId;
            rank["playerId"] = x.playerId;
            rank["server"] = x.server;
            rank["userName"] = x.userName;
            rank["isIgnore"] = 0;
            rank["rank"] = place;
            rank["rankRate"] = (double)place / order.Count;
            rank["floor"] = x.floor;
            rank["point"] = x.point;
            rank["battle"] = x.battle;
            rank["win"] = x.win;
            rank["lose"] = x.lose;
            rank["winStreak"] = x.winStreak;
            rank["heroes"] = x.heroes;
            rank["equips"] = x.equips;
            rank["previousRanks"] = JsonConvert.SerializeObject(previous ?? new List<int>());
            rank["saveTime"] = Time(x.saveTime);
            rank["offensivePoint"] = x.offensivePoint;
            rank["defencePoint"] = x.defencePoint;
            return rank;
        }

        /// <summary>The running season of each type the operator set up, and this player's ranks in them.</summary>
        static int GetRankInfos(Request r, JObject items)
        {
            Account acc = r.Account();
            var infos = new JArray();
            var ranks = new JArray();
            foreach (Season s in op.seasons)
            {
                int num = CurrentNum(s);
                JObject info = Hinted("Datas.RankInfo");
                info["type"] = s.type;
                info["num"] = num;
                info["heroMax"] = s.heroMax;
                info["limitStage"] = s.limitStage;
                info["startTime"] = Time(StartOf(s, num));
                info["endTime"] = Time(StartOf(s, num + 1));
                infos.Add(info);
                RankRecord mine = MyRank(acc, s.type, num);
                if (mine != null)
                    ranks.Add(RankJson(mine, Ordered(s.type, num)));
            }
            items["rankInfos"] = infos;
            items["ranks"] = ranks;
            return 0;
        }

        /// <summary>
        /// process "create" keeps the team; "win"/"lose" count a battle and add the result point (Sky: a win climbs a
        /// floor). A battle of a season that is over answers 101.
        /// </summary>
        static int SetRank(Request r, JObject items)
        {
            Account acc = r.Account();
            var upload = (JObject)ParseJson(r.F("rank"));
            string process = r.F("process");
            int point = (int)Math.Round(r.D("point"));
            string type = RankType((string)upload["type"]);
            Season s = SeasonOf(type);
            if (s == null)
                return 104;
            int num = CurrentNum(s);
            if (StartOf(s, num) > now)
                return 103;
            if (process != "create" && (int)upload["num"] != num)
                return 101;
            RankRecord x = MyRank(acc, type, num);
            if (x == null)
                state.ranks.Add(x = new RankRecord { type = type, num = num, playerId = acc.playerId, floor = type == "Sky" ? 1 : 0 });
            x.server = (string)upload["server"] ?? acc.server;
            x.userName = string.IsNullOrEmpty((string)upload["userName"]) ? acc.name : (string)upload["userName"];
            x.heroes = string.IsNullOrEmpty((string)upload["heroes"]) ? "[]" : (string)upload["heroes"];
            x.equips = string.IsNullOrEmpty((string)upload["equips"]) ? "[]" : (string)upload["equips"];
            x.offensivePoint = (double?)upload["offensivePoint"] ?? 0;
            x.defencePoint = (double?)upload["defencePoint"] ?? 0;
            x.saveTime = now;
            if (process == "win" || process == "lose")
            {
                bool win = process == "win";
                x.battle++;
                x.win += win ? 1 : 0;
                x.lose += win ? 0 : 1;
                x.winStreak = win ? x.winStreak + 1 : 0;
                x.point = Math.Max(0, x.point + point);
                if (win && type == "Sky")
                    x.floor++;
            }
            else if (process != "create")
                throw new ArgumentException("unknown process " + process);
            items["rank"] = RankJson(x, Ordered(type, num));
            return 0;
        }

        /// <summary>That player's rank with the team; none there answers success without "rank".</summary>
        static int GetRank(Request r, JObject items)
        {
            r.Account();
            string type = RankType(r.F("type"));
            int num = r.I("num");
            long playerId = r.L("playerId");
            RankRecord x = state.ranks.Find(y => y.playerId == playerId && y.type == type && y.num == num);
            if (x != null)
                items["rank"] = RankJson(x, Ordered(type, num));
            return 0;
        }

        static int GetRankList(Request r, JObject items)
        {
            r.Account();
            var ranks = new JArray();
            foreach (RankRecord x in Ordered(RankType(r.F("type")), r.I("num")).Take(100))
            {
                ranks.Add(new JObject
                {
                    ["playerId"] = x.playerId, ["userName"] = x.userName, ["point"] = x.point, ["floor"] = x.floor,
                    ["win"] = x.win, ["lose"] = x.lose, ["winStreak"] = x.winStreak, ["battle"] = x.battle,
                    ["saveTime"] = Time(x.saveTime),
                });
            }
            items["ranks"] = ranks;
            return 0;
        }

        static int GetRewardList(Request r, JObject items)
        {
            r.Account();
            Season s = SeasonOf(RankType(r.F("type"))) ?? throw new ArgumentException("no season");
            int num = r.I("num");
            var rewards = new JArray();
            foreach (Reward w in s.rewards)
            {
                JObject reward = Hinted("Datas.RankReward");
                reward["num"] = num;
                reward["isRate"] = w.isRate;
                reward["rank"] = w.rank;
                reward["rankTo"] = w.rankTo;
                reward["rewardType1"] = w.rewardType1;
                reward["rewardValue1"] = w.rewardValue1;
                reward["rewardType2"] = w.rewardType2;
                reward["rewardValue2"] = w.rewardValue2;
                reward["rewardType3"] = w.rewardType3;
                reward["rewardValue3"] = w.rewardValue3;
                rewards.Add(reward);
            }
            items["rankRewards"] = rewards;
            return 0;
        }

        /// <summary>
        /// The player's place and the battle's reward counts; for PvP an opponent: another player's uploaded team,
        /// picked among the three nearest in points. None answers 105 (not enterable); 102 season over; 103 the
        /// season not started; 104 no such season; 110 the daily entry limit.
        /// </summary>
        static int FindPvpRank(Request r, JObject items)
        {
            Account acc = r.Account();
            string type = RankType(r.F("type"));
            Season s = SeasonOf(type);
            if (s == null)
                return 104;
            int num = CurrentNum(s);
            if (StartOf(s, num) > now)
                return 103;
            if (r.I("num") != num)
                return 102;
            acc.pvpEntries.RemoveAll(t => t <= now.AddHours(-24));
            if (acc.pvpEntries.Count >= DailyBattleLimit)
                return 110;
            var order = Ordered(type, num);
            RankRecord mine = MyRank(acc, type, num);
            int myPoint = mine?.point ?? r.I("point");
            if (type != "Sky")
            {
                var near = order.Where(x => x.playerId != acc.playerId && ParseJson(x.heroes) is JArray a && a.Count > 0)
                    .OrderBy(x => Math.Abs(x.point - myPoint)).Take(3).ToList();
                if (near.Count == 0)
                    return 105;
                items["enemyRank"] = RankJson(near[random.Next(near.Count)], order);
            }
            acc.pvpEntries.Add(now);
            items["rankOrder"] = mine != null ? order.IndexOf(mine) + 1 : order.Count(x => x.point > myPoint) + 1;
            items["diaCount"] = s.diaCount;
            items["stoneCount"] = s.stoneCount;
            return 0;
        }

        // ---- world bosses ----

        static bool IsEnd(Boss b) => b.isCompleted || b.endTime <= now;

        static JObject BossJson(Boss b)
        {
            JObject info = Hinted("Datas.WorldBossInfo");
            info["id"] = b.id;
            info["finder"] = b.finder;
            info["finderName"] = b.finderName;
            info["ownerId"] = b.ownerId;
            info["server"] = b.server;
            info["code"] = b.code;
            info["level"] = b.level;
            info["equipGrade"] = b.equipGrade;
            info["equipLevel"] = b.equipLevel;
            info["total"] = b.total;
            info["killRate"] = b.killRate;
            info["pointRate"] = b.pointRate;
            info["jewelType"] = b.jewelType;
            info["jewelRate"] = b.jewelRate;
            info["userCount"] = state.bossRanks.Count(x => x.infoId == b.id);
            info["isCompleted"] = b.isCompleted;
            info["winnerId"] = b.winnerId;
            info["startTime"] = Time(b.startTime);
            info["endTime"] = Time(b.endTime);
            info["completedTime"] = Time(b.isCompleted ? b.completedTime : b.startTime);
            return info;
        }

        static JObject BossRankJson(BossRank x)
        {
            JObject rank = Hinted("Datas.WorldBossRank");
            rank["id"] = x.id;
            rank["infoId"] = x.infoId;
            rank["accountId"] = x.playerId;
            rank["playerId"] = x.playerId;
            rank["userName"] = x.userName;
            rank["battle"] = x.battle;
            rank["killRate"] = x.killRate;
            rank["point"] = x.point;
            rank["saveTime"] = Time(x.saveTime);
            return rank;
        }

        static BossRank MyBossRank(Account acc, Boss b)
        {
            BossRank x = state.bossRanks.Find(y => y.infoId == b.id && y.playerId == acc.playerId);
            if (x == null)
                state.bossRanks.Add(x = new BossRank { id = state.nextBossRankId++, infoId = b.id, playerId = acc.playerId, userName = acc.name });
            return x;
        }

        /// <summary>Points as WorldBossDetailPanel shows them: finder 1000, each entry 10, each kill 10, times pointRate.</summary>
        static void Score(BossRank x, Boss b)
        {
            x.point = b.pointRate * ((x.playerId == b.finder ? 1000 : 0) + 10 * x.battle + 10 * x.killRate);
            x.saveTime = now;
        }

        /// <summary>Events that have started and closed less than 24 hours ago, and this player's ranks in them.</summary>
        static int GetWorldBossInfos(Request r, JObject items)
        {
            Account acc = r.Account();
            var shown = state.bosses.Where(b => b.startTime <= now && now < (b.isCompleted ? b.completedTime : b.endTime).AddHours(24)).ToList();
            items["worldBossInfos"] = new JArray(shown.Select(BossJson));
            items["worldBossRanks"] = new JArray(state.bossRanks
                .Where(x => x.playerId == acc.playerId && shown.Any(b => b.id == x.infoId)).Select(BossRankJson));
            return 0;
        }

        /// <summary>A player found a gate: a new event from the operator's template, the finder ranked in it.</summary>
        static int SetWorldBossInfo(Request r)
        {
            Account acc = r.Account();
            FoundBoss f = op.foundWorldBoss;
            var b = new Boss
            {
                id = state.nextBossId++, finder = (int)acc.playerId, finderName = acc.name, ownerId = (int)acc.playerId,
                server = acc.server, code = f.codes[random.Next(f.codes.Count)], level = r.I("level"), equipGrade = r.I("grade"),
                equipLevel = f.equipLevel, total = f.total, pointRate = f.pointRate, jewelType = f.jewelType, jewelRate = f.jewelRate,
                startTime = now, endTime = now.AddHours(f.hours),
            };
            state.bosses.Add(b);
            Score(MyBossRank(acc, b), b);
            return 0;
        }

        /// <summary>
        /// type "start" counts an entry (closed: 102; unknown: 104); "end" adds the kills (closed by time: 102).
        /// The kills reaching the total complete the event and roll its winner, weighted by kills.
        /// </summary>
        static int SetWorldBossRank(Request r)
        {
            Account acc = r.Account();
            string type = r.F("type");
            long infoId = r.L("infoId");
            Boss b = state.bosses.Find(x => x.id == infoId);
            if (b == null || b.startTime > now)
                return 104;
            if (type == "start")
            {
                if (IsEnd(b))
                    return 102;
                BossRank x = MyBossRank(acc, b);
                x.battle++;
                Score(x, b);
            }
            else if (type == "end")
            {
                decimal kills = Math.Max(0, r.D("killRate"));
                if (b.endTime <= now)
                    return 102;
                BossRank x = MyBossRank(acc, b);
                x.killRate += kills;
                Score(x, b);
                b.killRate = Math.Min(b.total, b.killRate + kills);
                if (!b.isCompleted && b.killRate >= b.total)
                {
                    b.isCompleted = true;
                    b.completedTime = now;
                    var killers = state.bossRanks.Where(y => y.infoId == b.id && y.killRate > 0).ToList();
                    decimal roll = (decimal)random.NextDouble() * killers.Sum(y => y.killRate);
                    BossRank winner = killers.Last();
                    foreach (BossRank y in killers)
                    {
                        if (roll < y.killRate)
                        {
                            winner = y;
                            break;
                        }
                        roll -= y.killRate;
                    }
                    b.winnerId = (int)winner.playerId;
                }
            }
            else
                throw new ArgumentException("unknown type " + type);
            return 0;
        }

        /// <summary>All ranks by points; the simple list (the winner roll) is the players with kills, the winner always in it.</summary>
        static int GetWorldBossRanks(Request r, JObject items, bool simple)
        {
            r.Account();
            long infoId = r.L("infoId");
            var ranks = state.bossRanks.Where(x => x.infoId == infoId);
            if (simple)
            {
                Boss b = state.bosses.Find(x => x.id == infoId);
                var killers = ranks.Where(x => x.killRate > 0).OrderByDescending(x => x.killRate).ToList();
                ranks = killers.Take(50).Concat(killers.Skip(50).Where(x => b != null && x.playerId == b.winnerId));
            }
            else
                ranks = ranks.OrderByDescending(x => x.point).ThenByDescending(x => x.killRate);
            items["worldBossRanks"] = new JArray(ranks.Select(BossRankJson));
            return 0;
        }
    }
}
