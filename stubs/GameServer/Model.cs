// Game-server stand-in: what the server keeps (State, saved as JSON to the state file) and what an operator
// sets up (Operator, read from operator.json: rank seasons and rewards, world-boss events, mails, texts).
using System;
using System.Collections.Generic;

namespace GameServer
{
    public class State
    {
        public long nextPlayerId = 150000; // the game treats playerId < 150000 as a test user
        public long nextMailId = 1000000;
        public long nextBossId = 1000000;
        public long nextBossRankId = 1;
        public List<Account> accounts = new List<Account>();
        public List<RankRecord> ranks = new List<RankRecord>();
        public List<string> settledSeasons = new List<string>();
        public List<Mail> mails = new List<Mail>();
        public List<Boss> bosses = new List<Boss>();
        public List<BossRank> bossRanks = new List<BossRank>();
        public List<Suggestion> suggestions = new List<Suggestion>();
        public List<Purchase> purchases = new List<Purchase>();
    }

    public class Account
    {
        public long playerId;
        public string deviceId = "", socialId = "", server = "", name = "", localCode = "en";
        public string versionName = "", versionCode = "";
        public string lastLoginTime = "", saveData = "";
        public DateTime createdTime, saveTime;
        public int totalLogin, isPaid, savedLogs;
        public long recommender;
        public int recommendedCount;
        public List<string> answers = new List<string>();
        public List<DateTime> pvpEntries = new List<DateTime>();
        public Dictionary<string, List<int>> previousRanks = new Dictionary<string, List<int>>();
    }

    public class RankRecord
    {
        public string type;
        public int num;
        public long playerId;
        public string server = "", userName = "", heroes = "[]", equips = "[]";
        public int point, floor, battle, win, lose, winStreak;
        public double offensivePoint, defencePoint;
        public DateTime saveTime;
    }

    public class Mail
    {
        public long id, playerId;
        public Dictionary<string, string> title = new Dictionary<string, string>();
        public Dictionary<string, string> description = new Dictionary<string, string>();
        public string rewardType = "Notice";
        public double rewardValue, subValue;
        public int isNotice;
        public DateTime createdTime, endTime;
    }

    public class Boss
    {
        public long id, opId;
        public int finder, ownerId, winnerId, level, equipGrade, equipLevel;
        public string finderName = "", server = "", code = "", jewelType = "Diamond";
        public decimal total, killRate, pointRate = 1, jewelRate;
        public bool isCompleted;
        public DateTime startTime, endTime, completedTime;
    }

    public class BossRank
    {
        public long id, infoId, playerId;
        public string userName = "";
        public int battle;
        public decimal killRate, point;
        public DateTime saveTime;
    }

    public class Suggestion
    {
        public string ic, langCode, suggestion;
        public long playerId;
        public int voteLike, voteHate;
        public List<long> voters = new List<long>();
    }

    public class Purchase
    {
        public string orderId, sku, price, priceCode;
        public long playerId;
        public DateTime time;
    }

    public class Operator
    {
        public List<Season> seasons = new List<Season>();
        public List<Boss> worldBosses = new List<Boss>();
        public FoundBoss foundWorldBoss = new FoundBoss();
        public List<Mail> mails = new List<Mail>();
        public Mail recommenderMail = new Mail();
        public int recommenderMailMax = 30;
        public Mail seasonRewardMail = new Mail();
        public Dictionary<string, Dictionary<string, string>> localizations = new Dictionary<string, Dictionary<string, string>>();
    }

    public class Season
    {
        public string type;
        public DateTime firstStart;
        public double days = 7;
        public int heroMax, limitStage, diaCount, stoneCount;
        public List<Reward> rewards = new List<Reward>();
    }

    public class Reward
    {
        public double rank, rankTo;
        public bool isRate;
        public string rewardType1 = "", rewardType2 = "", rewardType3 = "";
        public double rewardValue1, rewardValue2, rewardValue3;
    }

    public class FoundBoss
    {
        public List<string> codes = new List<string>();
        public double hours = 24;
        public decimal total = 100, pointRate = 1, jewelRate = 0.1m;
        public string jewelType = "Diamond";
        public int equipLevel = 1;
    }
}
