// PvP and Sky (J18), pressed through the arena tabs, the team selection, the battle detail and the rank and reward lists.
using System.Linq;
using Datas;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PvpTests
    {
        /// <summary>A new player whose PvP tab (locked till the first return) a tester has opened in a debug build, playing on as a release build.</summary>
        internal static void Boot(string deviceId = null, string prefsFile = null)
        {
            HudTests.BootDebugUnlocked(deviceId, prefsFile);
            HudTests.EndDebug();
        }

        /// <summary>Opens the PvP bottom tab and one of its arenas (Infinity, Beginner, Sky), as the tabs are pressed.</summary>
        static string OpenArena(RankInfo.Type type)
        {
            HudTests.PlayTutorial();  // 튜토리얼이 화면을 덮고 뒤로가기 키를 받는다
            return GameRun.Do("click PvpListTab", "click PvpBattlePanel" + type + "Tab", "wait 2", "screen PvpBattlePanel");
        }

        /// <summary>The battle button, and on the first battle the player's name typed in the name input that comes up.</summary>
        static void Battle()
        {
            GameRun.Do("click BattleButton", "type UserNameInputField Player" + ++players, "click StartButton", "wait 2");
        }

        static int players;

        static Rank MyRank(RankInfo.Type type) => DataManager.Instance.ranks[type];

        // J18: player A's team is uploaded from the (rookie) arena; player B levels up, fights it, the result is uploaded and both are ranked
        [Fact]
        public void ArenaBattleFightsAnotherPlayersUploadedTeam()
        {
            Boot();
            OpenArena(RankInfo.Type.Beginner);
            var teamA = MyRank(RankInfo.Type.Beginner).heroList.Select(h => (string)h.userName).ToList();

            Boot();
            Player.main.AddJewel(1e6, Jewel.Type.HeroScroll);
            GameRun.Do("click HeroListTab");
            for (int row = 1; row <= 2; row++)
            {
                GameRun.Do("click DetailButton " + row);
                GameRun.Do(Enumerable.Repeat("click levelUpButton/button", 30).ToArray());
                GameRun.Do("click CloseButton");
            }
            string arena = OpenArena(RankInfo.Type.Beginner);
            Assert.Contains("Rookie Battle", arena);
            Assert.Contains("Battle (5/5)", arena);

            Battle();
            string detail = GameRun.Do("screen PvpDetailPanel");
            Assert.All(teamA, name => Assert.Contains(name, detail));
            var battleField = SceneSingleton<BattleField>.Instance;
            GameRun.RunUntil(() => battleField.stageInfo.isEndStage, 200);
            Assert.Contains("Victory!", GameRun.Do("wait 1", "screen TopPanel"));
            var rank = MyRank(RankInfo.Type.Beginner);
            Assert.Equal((1, 0, 1), ((int)rank.win, (int)rank.lose, (int)rank.winStreak));
            Assert.True(rank.point > 0);
            Assert.Equal(1, (double)Player.main.questValues["QuestDayPvP"]);
            Assert.Equal(1, (double)Player.main.questValues["QuestDayPvPStreak"]);
            Assert.Contains(Localization.Format("보상상자를 터치해서 열어보세요!"), GameRun.Do("click CloseButton", "screen MFMsgBox", "click OkButton"));
            Assert.Contains("Battle (4/5)", OpenArena(RankInfo.Type.Beginner));

            string list = GameRun.Do("click RankListButton", "wait 1", "screen PvpRankList");
            Assert.True(list.IndexOf("1W") < list.IndexOf("0W"), list);  // B (won) above A
            string detailA = GameRun.Do("click DetailButton 2", "wait 1", "screen PvpRankList");
            Assert.All(teamA, name => Assert.Contains(name, detailA));
            Assert.Contains(teamA.Last(), GameRun.Do("click CreatureIcon(Clone)", "screen CreatureDetailPanel", "click CloseButton"));  // 그 팀의 용사 상세
            GameRun.Do("click PlayerPanelDim");
            Assert.DoesNotContain(teamA[0], GameRun.Do("screen PvpRankList"));
            GameRun.Do("key Escape");
            Assert.Null(EngineHost.FindActive<PvpRankList>());
            Assert.Contains("Rank 1", GameRun.Do("click RewardListButton", "wait 1", "screen PvpRewardList"));
            GameRun.Do("key Escape");
            Assert.Null(EngineHost.FindActive<PvpRewardList>());
            Assert.Null(EngineHost.FindActive<MFMsgBox>());  // 종료 확인 창이 아니라 목록이 닫힌다
        }

        // J18: leaving the battle before its end counts as a loss
        [Fact]
        public void LeavingTheBattleEarlyCountsAsALoss()
        {
            Boot();
            OpenArena(RankInfo.Type.Infinity);
            Boot();
            OpenArena(RankInfo.Type.Infinity);
            Battle();
            GameRun.Do("click CloseButton", "click OkButton", "wait 2");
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
                Boot();
                OpenArena(RankInfo.Type.Infinity);
                Battle();
                Assert.Contains("You cannot enter this battle.", GameRun.Do("screen MFMsgBox"));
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
            Boot();
            Assert.Contains("Sky Tower Floor 1", OpenArena(RankInfo.Type.Sky));
            Battle();
            var stage = SceneSingleton<BattleField>.Instance.stageInfo;
            Assert.Equal(Stage.StageType.Sky, stage.stageType);
            Assert.Equal(1, (int)stage.playerRank.floor);
        }

        // J18: a hero is taken out of the team (the back key closes the selection) and stays out when the rank infos are read again
        [Fact]
        public void TeamSelectionIsKeptOnTheRank()
        {
            Boot();
            OpenArena(RankInfo.Type.Infinity);
            GameRun.Do("click SelectHeroButton", "wait 1", "click SelectionButton 1", "click SelectionButton 2");
            Assert.Contains(Localization.Format("최소 1명 이상 출전해야 합니다"), GameRun.Do("screen MFMsgBox", "click OkButton"));  // 마지막 한 명은 뺄 수 없다
            GameRun.Do("key Escape");
            Assert.Null(EngineHost.FindActive<HeroSelectionPanel>());
            Assert.Single(MyRank(RankInfo.Type.Infinity).heroList);
            OpenArena(RankInfo.Type.Sky);
            OpenArena(RankInfo.Type.Infinity);
            Assert.Single(MyRank(RankInfo.Type.Infinity).heroList);
        }
    }
}
