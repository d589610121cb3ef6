// Game-server stand-in: account endpoints (login, saves, reset, names, recommenders, survey answers, mails,
// translation suggestions and votes, the diamond purchase check).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static partial class Server
    {
        /// <summary>Finds the account by socialId, else by deviceId (a new guest when none).</summary>
        static int Login(Request r, JObject items)
        {
            string deviceId = r.F("deviceId");
            string socialId = r.O("socialId");
            Account acc = socialId != string.Empty
                ? state.accounts.Find(a => a.socialId == socialId)
                : state.accounts.Find(a => a.deviceId == deviceId);
            if (acc == null)
            {
                acc = new Account { playerId = state.nextPlayerId++, deviceId = deviceId, socialId = socialId, createdTime = now };
                state.accounts.Add(acc);
            }
            acc.server = r.O("server", acc.server);
            acc.localCode = r.O("localCode", acc.localCode);
            acc.versionName = r.O("versionName", acc.versionName);
            acc.versionCode = r.O("versionCode", acc.versionCode);

            // Debug builds' "copy player": this account takes that player's last save.
            if (long.TryParse(r.O("playerId"), out long copyId) && copyId != acc.playerId)
            {
                acc.saveData = (FindAccount(copyId) ?? throw new ArgumentException("unknown player " + copyId)).saveData;
            }

            // Each login gets a new stamp and answers the one before it, under which this device's local copy
            // was saved if no other login came between.
            string oldLastLoginTime = acc.lastLoginTime;
            acc.lastLoginTime = now.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
            if (acc.lastLoginTime == oldLastLoginTime)
                acc.lastLoginTime += "+";
            acc.totalLogin++;

            JObject account = Hinted("Datas.Account");
            account["id"] = acc.playerId;
            account["name"] = acc.name;
            account["server"] = acc.server;
            account["socialId"] = acc.socialId;
            account["deviceId"] = acc.deviceId;
            account["localCode"] = acc.localCode;
            account["lastLoginTime"] = acc.lastLoginTime;
            account["totalLogin"] = acc.totalLogin;
            account["debug"] = 0;
            account["isPaid"] = acc.isPaid;
            account["mode"] = string.Empty;
            account["versionName"] = acc.versionName;
            account["versionCode"] = acc.versionCode;
            items["account"] = account;
            items["playerId"] = acc.playerId;
            items["saveData"] = acc.saveData;
            items["oldLastLoginTime"] = oldLastLoginTime;

            string lang = Lang(acc);
            var localizations = new JArray();
            foreach (string key in op.localizations["en"].Keys)
                localizations.Add(new JObject { ["code"] = key, ["text"] = Translate(key, lang) });
            items["localizations"] = localizations;
            return 0;
        }

        /// <summary>Keeps the save and takes its logs: answers the last log id taken.</summary>
        static int SavePlayer(Request r, JObject items)
        {
            Account acc = r.Account();
            string saveData = r.F("saveData");
            var logs = ((JObject)ParseJson(saveData))["logs"] as JArray ?? new JArray();
            acc.saveData = saveData;
            acc.saveTime = now;
            acc.savedLogs += logs.Count;
            items["updatedLog"] = logs.Count > 0;
            items["lastCreatedId"] = logs.Count > 0 ? logs.Max(l => Convert.ToInt64((string)l["id"])) : 0;
            return 0;
        }

        /// <summary>The player starts again: no save, no name, no ranks.</summary>
        static int ResetGame(Request r)
        {
            Account acc = r.Account();
            acc.saveData = string.Empty;
            acc.name = string.Empty;
            acc.recommender = 0;
            acc.previousRanks.Clear();
            state.ranks.RemoveAll(x => x.playerId == acc.playerId);
            return 0;
        }

        /// <summary>A name another player has answers 2 (Duplicated).</summary>
        static int SetPlayerName(Request r)
        {
            Account acc = r.Account();
            string name = r.F("userName");
            if (state.accounts.Any(a => a != acc && a.name == name))
                return 2;
            acc.name = name;
            foreach (RankRecord rank in state.ranks.Where(x => x.playerId == acc.playerId))
                rank.userName = name;
            foreach (BossRank rank in state.bossRanks.Where(x => x.playerId == acc.playerId))
                rank.userName = name;
            foreach (Boss boss in state.bosses.Where(x => x.finder == acc.playerId))
                boss.finderName = name;
            return 0;
        }

        /// <summary>An unknown name answers 3 (NotExistNickname); the recommended player gets a mail (up to the operator's count).</summary>
        static int SetRecommender(Request r, JObject items)
        {
            Account acc = r.Account();
            string name = r.F("userName");
            Account other = state.accounts.Find(a => a != acc && a.name == name && name != string.Empty);
            if (other == null)
                return 3;
            acc.recommender = other.playerId;
            other.recommendedCount++;
            if (other.recommendedCount <= op.recommenderMailMax)
                AddMail(other.playerId, op.recommenderMail, op.recommenderMail.rewardType, op.recommenderMail.rewardValue, acc.name);
            items["recommender"] = other.playerId;
            return 0;
        }

        static int SetAnswers(Request r)
        {
            Account acc = r.Account();
            acc.answers.Add(Time(now) + " " + r.F("answers"));
            return 0;
        }

        /// <summary>The operator's mails to all (playerId 0) or to this player, and the server's mails to this player, not yet ended.</summary>
        static int GetMail(Request r, JObject items)
        {
            Account acc = r.Account();
            string lang = Lang(acc);
            var mails = new JArray();
            foreach (Mail m in op.mails.Where(m => m.playerId == 0 || m.playerId == acc.playerId)
                .Concat(state.mails.Where(m => m.playerId == acc.playerId))
                .Where(m => m.createdTime <= now && m.endTime > now))
            {
                JObject mail = Hinted("Datas.MailData");
                mail["id"] = m.id;
                mail["playerId"] = m.playerId;
                mail["title"] = Text(m.title, lang);
                mail["description"] = Text(m.description, lang);
                mail["rewardType"] = m.rewardType;
                mail["rewardValue"] = m.rewardValue;
                mail["subValue"] = m.subValue;
                mail["isNotice"] = m.isNotice;
                mail["createdTime"] = Time(m.createdTime);
                mail["endTime"] = Time(m.endTime);
                mails.Add(mail);
            }
            items["mailDatas"] = mails;
            return 0;
        }

        static JObject Spt(string ic, string langCode, long playerId, string suggestion, int like = 0, int hate = 0)
        {
            JObject spt = Hinted("Datas.LocalizationSpt");
            spt["ic"] = ic;
            spt["langCode"] = langCode;
            spt["playerId"] = playerId;
            spt["voteLike"] = like;
            spt["voteHate"] = hate;
            spt["suggestion"] = suggestion;
            return spt;
        }

        /// <summary>Another player's suggestion in this player's language to vote on; else a text to translate ("Suggestion").</summary>
        static int GetLocalizationSpt(Request r, JObject items)
        {
            Account acc = r.Account();
            string lang = acc.localCode;
            var votes = state.suggestions.Where(s => s.langCode == lang && s.playerId != acc.playerId && !s.voters.Contains(acc.playerId)).ToList();
            if (votes.Count > 0)
            {
                Suggestion s = votes[random.Next(votes.Count)];
                items["type"] = "Vote";
                items["fromLocalizationSpt"] = Spt(s.ic, "ko", 0, s.ic);
                items["toLocalizationSpt"] = Spt(s.ic, s.langCode, s.playerId, s.suggestion, s.voteLike, s.voteHate);
                return 0;
            }
            if (lang == "ko")
                return 1; // Korean is the source language: nothing to translate
            var keys = op.localizations["en"].Where(p => p.Key != p.Value).Select(p => p.Key).ToList(); // Korean sources
            string key = keys[random.Next(keys.Count)];
            string current = op.localizations.TryGetValue(lang, out var table) && table.TryGetValue(key, out string text) ? text : string.Empty;
            items["type"] = "Suggestion";
            items["fromLocalizationSpt"] = Spt(key, "ko", 0, key);
            items["toLocalizationSpt"] = Spt(key, lang, acc.playerId, current);
            return 0;
        }

        static int SetLocalizationSpt(Request r)
        {
            Account acc = r.Account();
            string ic = r.F("ic"), langCode = r.F("localCode"), text = r.F("suggestion");
            Suggestion s = state.suggestions.Find(x => x.ic == ic && x.langCode == langCode && x.playerId == acc.playerId);
            if (s == null)
                state.suggestions.Add(s = new Suggestion { ic = ic, langCode = langCode, playerId = acc.playerId });
            s.suggestion = text;
            s.voteLike = s.voteHate = 0;
            s.voters.Clear();
            return 0;
        }

        /// <summary>One vote per player and suggestion; an unknown suggestion or a second vote answers 1.</summary>
        static int SetLocalizationVote(Request r)
        {
            Account acc = r.Account();
            string ic = r.F("ic"), langCode = r.F("langCode");
            long supporterId = r.L("supporterId");
            bool like = bool.Parse(r.F("vote"));
            Suggestion s = state.suggestions.Find(x => x.ic == ic && x.langCode == langCode && x.playerId == supporterId);
            if (s == null || s.voters.Contains(acc.playerId))
                return 1;
            s.voters.Add(acc.playerId);
            if (like)
                s.voteLike++;
            else
                s.voteHate++;
            return 0;
        }

        /// <summary>
        /// Checks the receipt: {"Store": "...", "TransactionID": orderId, "Payload": SKU} as the billing stand-in
        /// writes it when paid. No transaction id → 201; a receipt that does not match → 202; a transaction already
        /// granted → 203; else it is recorded once.
        /// </summary>
        static int BuyDiamond(Request r)
        {
            Account acc = r.Account();
            string orderId = r.O("orderId");
            if (orderId == string.Empty)
                return 201;
            string sku = r.F("SKU");
            JObject receipt;
            try
            {
                receipt = ParseJson(r.O("receipt")) as JObject;
            }
            catch (Exception)
            {
                receipt = null;
            }
            if (receipt == null || string.IsNullOrEmpty((string)receipt["Store"])
                || (string)receipt["TransactionID"] != orderId || (string)receipt["Payload"] != sku)
                return 202;
            if (state.purchases.Any(p => p.orderId == orderId))
                return 203;
            state.purchases.Add(new Purchase { orderId = orderId, sku = sku, price = r.O("price"), priceCode = r.O("priceCode"), playerId = acc.playerId, time = now });
            acc.isPaid = 1;
            return 0;
        }
    }
}
