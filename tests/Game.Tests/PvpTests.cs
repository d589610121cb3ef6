using System.Linq;
using Datas;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PvpTests
    {
        /// <summary>Opens the PvP bottom tab and one of its arenas (0 Infinity, 1 Beginner, 2 Sky), as the tab toggles do.</summary>
        static string OpenArena(int tab)
        {
            SceneSingleton<BottomPanel>.Instance.GetComponent<TabManagement>().mainTabs[3].isOn = true;
            Object.FindObjectOfType<PvpList>().tabs[tab].isOn = true;
            return GameRun.Do("wait 2", "screen PvpBattlePanel");
        }

        static Rank MyRank(RankInfo.Type type) => DataManager.Instance.ranks[type];

        // J18: player A's team is uploaded from the (rookie) arena; player B fights it, the result is uploaded and both are ranked
        [Fact]
        public void ArenaBattleFightsAnotherPlayersUploadedTeam()
        {
            GameRun.Boot();
            OpenArena(1);
            var teamA = MyRank(RankInfo.Type.Beginner).heroList.Select(h => (string)h.userName).ToList();

            GameRun.Boot();
            Player.main.isUserNameInput = 1;
            foreach (var hero in Player.main.heroes)
                hero.level = 30;
            string arena = OpenArena(1);
            Assert.Contains("Rookie Battle", arena);
            Assert.Contains("Battle (5/5)", arena);

            string detail = GameRun.Do("tap PvpBattlePanel.TouchedBattleButton", "wait 2", "screen PvpDetailPanel");
            Assert.All(teamA, name => Assert.Contains(name, detail));
            var battleField = SceneSingleton<BattleField>.Instance;
            GameRun.RunUntil(() => battleField.stageInfo.isEndStage, 200);
            Assert.Contains("Victory!", GameRun.Do("wait 1", "screen TopPanel"));
            var rank = MyRank(RankInfo.Type.Beginner);
            Assert.Equal((1, 0, 1), ((int)rank.win, (int)rank.lose, (int)rank.winStreak));
            Assert.True(rank.point > 0);
            Assert.Equal(1, (double)Player.main.questValues["QuestDayPvP"]);
            Assert.Equal(1, (double)Player.main.questValues["QuestDayPvPStreak"]);
            Assert.Contains("Battle (4/5)", OpenArena(1));

            string list = GameRun.Do("tap PvpBattlePanel.TouchedRankListButton", "wait 1", "screen PvpRankList");
            Assert.True(list.IndexOf("1W") < list.IndexOf("0W"), list);  // B (won) above A
            var rowA = Object.FindObjectsOfType<PvpRankItem>().Single(r => r.winLoseText.text.StartsWith("0W"));
            rowA.TouchedDetailButton();
            string detailA = GameRun.Do("wait 1", "screen PvpRankList");
            Assert.All(teamA, name => Assert.Contains(name, detailA));
            GameRun.Do("tap PvpRankList.Hide");
            Assert.Contains("Rank 1", GameRun.Do("tap PvpBattlePanel.TouchedRewardListButton", "wait 1", "screen PvpRewardList"));
        }

        // J18: leaving the battle before its end counts as a loss
        [Fact]
        public void LeavingTheBattleEarlyCountsAsALoss()
        {
            GameRun.Boot();
            OpenArena(0);
            GameRun.Boot();
            OpenArena(0);
            Player.main.isUserNameInput = 1;
            GameRun.Do("tap PvpBattlePanel.TouchedBattleButton", "wait 2", "tap PvpDetailPanel.TouchedCloseButton");
            Object.FindObjectOfType<MFMsgBox>().okButton.onClick.Invoke();
            GameRun.Do("wait 2");
            Assert.Equal(1, (int)MyRank(RankInfo.Type.Infinity).lose);
            Assert.True(SceneSingleton<BattleField>.Instance.stageInfo.IsFellowshipStage());
        }

        // J18: with nobody else's team in the season (a later season nobody has played), the code's message
        [Fact]
        public void NoOpponentShowsNotEnterable()
        {
            GameServer.Server.TimeShift = System.TimeSpan.FromDays(7 * 1000);
            try
            {
                GameRun.Boot();
                Player.main.isUserNameInput = 1;
                OpenArena(0);
                Assert.Contains("You cannot enter this battle.", GameRun.Do("tap PvpBattlePanel.TouchedBattleButton", "wait 1", "screen MFMsgBox"));
            }
            finally
            {
                GameServer.Server.TimeShift = System.TimeSpan.Zero;
            }
        }

        // J18: a Sky stage is entered through its own rank type, floor 1 first
        [Fact]
        public void SkyEntersTheFirstFloor()
        {
            GameRun.Boot();
            Player.main.isUserNameInput = 1;
            Assert.Contains("Sky Tower Floor 1", OpenArena(2));
            GameRun.Do("tap PvpBattlePanel.TouchedBattleButton", "wait 2");
            var stage = SceneSingleton<BattleField>.Instance.stageInfo;
            Assert.Equal(Stage.StageType.Sky, stage.stageType);
            Assert.Equal(1, (int)stage.playerRank.floor);
        }

        // Team selection stays on the rank when the rank infos are read again (another arena tab opened)
        [Fact]
        public void TeamSelectionIsKeptOnTheRank()
        {
            GameRun.Boot();
            OpenArena(0);
            GameRun.Do("tap PvpBattlePanel.TouchedSelectButton", "wait 1", "tap HeroListItem.TouchedSelectionButton", "tap HeroSelectionPanel.Hide");
            Assert.Single(MyRank(RankInfo.Type.Infinity).heroList);
            OpenArena(2);
            OpenArena(0);
            Assert.Single(MyRank(RankInfo.Type.Infinity).heroList);
        }
    }
}
