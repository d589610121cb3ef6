// Quest and mailbox jobs (J20, J21), played through the host's commands.
using System;
using System.Linq;
using Datas;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class QuestMailTests
    {
        static QuestListItem QuestRow(string title)
        {
            return UnityEngine.Object.FindObjectsOfType<QuestListItem>().First(i => i.gameObject.activeInHierarchy && i.titleText.text == title);
        }

        /// <summary>Opens the quest tab (from another tab, so it counts the login as it opens).</summary>
        static void OpenQuestTab()
        {
            GameRun.Do("click HeroListTab", "click QuestListTab");
        }

        /// <summary>Opens the mail with that title from its row (the n-th on screen) and presses its reward button.</summary>
        static string ClaimMail(string title)
        {
            int n = UnityEngine.Object.FindObjectsOfType<MailListItem>().Where(i => i.gameObject.activeInHierarchy).ToList().FindIndex(i => i.title.text == title) + 1;
            return GameRun.Do("click MailListItem(Clone)/DetailButton " + n, "click RewardButton");
        }

        // J20: the login quest's row pays once, the badge follows, and the next day it is claimed again
        [Fact]
        public void DailyQuestIsClaimedOnceFromItsRowAndAgainNextDay()
        {
            GameRun.Boot();
            OpenQuestTab();
            var row = QuestRow("Log in 1 time(s)");
            Assert.True(row.rewardButton.interactable);
            Assert.True(SceneSingleton<BottomPanel>.Instance.questButtonNotiIcon.gameObject.activeSelf);

            double diamond = Player.main.diamond;
            GameRun.Do("click rewardButton");
            Assert.Contains("no active", GameRun.Do("click rewardButton"));
            Assert.Equal(diamond + 10, (double)Player.main.diamond);
            Assert.Equal("Claimed", row.descriptionText.text);
            Assert.False(SceneSingleton<BottomPanel>.Instance.questButtonNotiIcon.gameObject.activeSelf);
            Assert.Equal(1, (double)Player.main.questValues["QuestWeekDayQ10"]);

            MFHttpManager.ServerNow = MFHttpManager.ServerNow.AddDays(8);
            OpenQuestTab();
            Assert.Equal(0, (double)Player.main.questValues["QuestWeekDayQ10"]);
            GameRun.Do("click rewardButton");
            Assert.Equal(diamond + 20, (double)Player.main.diamond);
            Assert.Equal(1, (double)Player.main.questValues["QuestWeekDayQ10"]);
        }

        // J21: the mailbox lists the mails, a crystal mail pays once, a grade box pays three items, event mails switch events on
        [Fact]
        public void MailboxListsClaimsOnceAndOpensGradeBox()
        {
            GameRun.Boot();
            GameRun.Do("click MailBoxButton", "wait 2");
            Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<MailListItem>().Count(i => i.gameObject.activeInHierarchy));
            Assert.True(DataManager.Instance.mailEvents.ContainsKey("PurchaseEvent"));
            Assert.False(DataManager.Instance.mailEvents.ContainsKey("PotionEvent"));

            double diamond = Player.main.diamond;
            ClaimMail("Welcome gift: crystals");
            Assert.Contains("no active", ClaimMail("Welcome gift: crystals"));
            GameRun.Do("click MailListDetail/CloseButton");
            Assert.Equal(diamond + 100, (double)Player.main.diamond);

            // 원정 중에 떨어진 장비는 세지 않는다: 메일과 상자가 준 것만 (기록으로 가린다)
            ClaimMail("Welcome gift: equipment");
            Assert.Single(Player.main.equips, e => e.log == "Mail_3");
            ClaimMail("Welcome gift: equipment box");
            GameRun.Do("wait 3");
            Assert.Equal(3, Player.main.equips.Count(e => e.log == "GradeBox3"));
            Assert.True(SceneSingleton<GradeBoxPanel>.Instance.gameObject.activeSelf);
            Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<EquipCard>().Count(c => c.gameObject.activeInHierarchy));

            // 5분 안에 다시 열면 서버에 묻지 않는다
            var fetched = DataManager.Instance.mailUpdateDateTime;
            GameRun.Do("click GradeBoxPanel/CloseButton", "click MailBoxPanel/CloseButton", "click MailBoxButton", "wait 1");
            Assert.False(SceneSingleton<GradeBoxPanel>.Instance.gameObject.activeSelf);
            Assert.Equal(fetched, DataManager.Instance.mailUpdateDateTime);
        }
    }
}
