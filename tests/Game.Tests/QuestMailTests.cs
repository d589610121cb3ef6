// Quest and mailbox jobs (J20, J21), run through the game's own handlers.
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

        static void OpenQuestTab()
        {
            SceneSingleton<BottomPanel>.Instance.GetComponent<TabManagement>().mainTabs[0].Activate();
            SceneSingleton<BottomPanel>.Instance.GetComponent<TabManagement>().mainTabs[4].Activate();
            GameRun.Do("wait 0.1");
        }

        // J20: the login quest counts once, its reward is paid once, the badge follows, and the next day resets it
        [Fact]
        public void DailyQuestCountsClaimsOnceAndResetsNextDay()
        {
            GameRun.Boot();
            OpenQuestTab();
            OpenQuestTab();
            var row = QuestRow("Log in 1 time(s)");
            Assert.Equal("1 / 1", row.descriptionText.text);
            Assert.True(SceneSingleton<BottomPanel>.Instance.questButtonNotiIcon.gameObject.activeSelf);

            double diamond = Player.main.diamond;
            row.TouchedRewardButton();
            row.TouchedRewardButton();
            Assert.Equal(diamond + 10, (double)Player.main.diamond);
            Assert.Equal("Claimed", row.descriptionText.text);
            Assert.False(SceneSingleton<BottomPanel>.Instance.questButtonNotiIcon.gameObject.activeSelf);
            Assert.Equal(1, (double)Player.main.questValues["QuestWeekDayQ10"]);

            MFHttpManager.ServerNow = MFHttpManager.ServerNow.AddDays(8);
            OpenQuestTab();
            Assert.Equal("1 / 1", row.descriptionText.text);
            Assert.Equal(0, (double)Player.main.questValues["QuestWeekDayQ10"]);
        }

        // J21: the mailbox lists the mails, a crystal mail pays once, a grade box pays three items, event mails switch events on
        [Fact]
        public void MailboxListsClaimsOnceAndOpensGradeBox()
        {
            GameRun.Boot();
            GameRun.Do("tap TopPanel.TouchedMailBoxButton", "wait 2");
            var rows = UnityEngine.Object.FindObjectsOfType<MailListItem>().Where(i => i.gameObject.activeInHierarchy).ToList();
            Assert.Equal(4, rows.Count);
            Assert.True(DataManager.Instance.mailEvents.ContainsKey("PurchaseEvent"));
            Assert.False(DataManager.Instance.mailEvents.ContainsKey("PotionEvent"));

            double diamond = Player.main.diamond;
            rows.First(i => i.title.text == "Welcome gift: crystals").TouchedDetailButton();
            GameRun.Do("tap MailListDetail.TouchedRewardButton");
            rows.First(i => i.title.text == "Welcome gift: crystals").TouchedDetailButton();
            GameRun.Do("tap MailListDetail.TouchedRewardButton");
            Assert.Equal(diamond + 100, (double)Player.main.diamond);

            int equips = Player.main.equips.Count;
            rows.First(i => i.title.text == "Welcome gift: equipment").TouchedDetailButton();
            GameRun.Do("tap MailListDetail.TouchedRewardButton");
            Assert.Equal(equips + 1, Player.main.equips.Count);
            rows.First(i => i.title.text == "Welcome gift: equipment box").TouchedDetailButton();
            GameRun.Do("tap MailListDetail.TouchedRewardButton", "wait 3");
            Assert.Equal(equips + 4, Player.main.equips.Count);
            Assert.True(SceneSingleton<GradeBoxPanel>.Instance.gameObject.activeSelf);
            Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<EquipCard>().Count(c => c.gameObject.activeInHierarchy));

            // 5분 안에 다시 열면 서버에 묻지 않는다
            var fetched = DataManager.Instance.mailUpdateDateTime;
            GameRun.Do("tap GradeBoxPanel.TouchedCloseButton", "tap MailBoxPanel.Hide", "tap TopPanel.TouchedMailBoxButton", "wait 1");
            Assert.Equal(fetched, DataManager.Instance.mailUpdateDateTime);
        }

        // A grade box's item of grade 5 or more is logged once (the paid step only puts it in the bag for the save)
        [Fact]
        public void GradeBoxLogsEachTopGradeItemOnce()
        {
            GameRun.Boot();
            SceneSingleton<GradeBoxPanel>.Instance.Show(4, () => { });
            var logs = new System.Collections.Generic.HashSet<MFLog>();
            GameRun.RunUntil(() => { logs.UnionWith(Player.main.logs.Where(l => l.desc == "GradeBox4")); return EquipCard.FindObjectsOfType<EquipCard>().Length == 3; }, 5);
            Assert.Equal(Player.main.equips.Count(e => e.log == "GradeBox4" && e.equipBase.grade >= 5), logs.Count);
        }
    }
}
