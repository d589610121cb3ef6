// World boss (J19): a gate found in a won grade-4 hidden dungeon, its event listed, entered, fought, ranked and rewarded,
// pressed through the dungeon tab's rows, the detail panel, its result panel and the rank list. The stage jump, the
// materials and the won stage come from the debug panel of a debug build, as a tester plays there.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Datas;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WorldBossTests : IDisposable
    {
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("UNITY_DEBUG", null);
            GameManager.isDebug = false;
            GameServer.Server.TimeShift = TimeSpan.Zero;
        }

        static BattleField Battle { get { return SceneSingleton<BattleField>.Instance; } }

        /// <summary>
        /// A new player restarted as a debug build (debug login) jumps to stage 400, where grade-4 hidden dungeons are found,
        /// takes the debug panel's materials, enters one and wins it (the debug stage clear): its gate opens a new event,
        /// this player its finder.
        /// </summary>
        static WorldBossInfo FindGate()
        {
            HudTests.BootDebugUnlocked();
            HudTests.PlayTutorial();  // 튜토리얼이 화면을 덮고 뒤로가기 키를 받는다
            GameRun.Do("click ShowMeTheMoneyButton", "type stageJumpField 400", "click StageJumpButton");
            GameRun.RunUntil(() => Player.main.hiddenDungeons.Any(d => d.isFound && d.grade == 4), 30);
            GameRun.Do("click DungeonListTab", "click DungeonTreasureListTab", "wait 1");
            var rows = EngineHost.FindActive<DungeonTreasureList>().scrollRect.content.GetComponentsInChildren<DungeonTreasureListItem>()
                .Where(r => r.openButton.interactable).ToList();  // click 은 누를 수 있는 것만 센다
            GameRun.Do("click OpenButton " + (rows.FindIndex(r => r.stage.grade == 4) + 1));
            GameRun.RunUntil(() => Battle.stageInfo.stageType == Stage.StageType.TreasureDungeon && Battle.GetAllLiveEnemyCount() > 0, 30);
            GameRun.Do("click StageUpButton");
            GameRun.RunUntil(() => UnityEngine.Object.FindObjectOfType<WorldBossGate>() != null && DataManager.Instance.worldBossInfos.Any(x => x.IsFinder()), 30);
            return DataManager.Instance.worldBossInfos.Single(x => x.IsFinder());
        }

        /// <summary>The event's row in the hidden-dungeon tab (events are listed first, in their order), its open button pressed.</summary>
        static void OpenDetail(WorldBossInfo info)
        {
            GameRun.Do("click DungeonListTab", "click DungeonTreasureListTab", "wait 1");
            GameRun.Do("click openButton " + (DataManager.Instance.worldBossInfos.FindIndex(x => x.id == info.id) + 1), "wait 1");
        }

        // J19: a found gate tells its notice again when touched at its screen point; it opens its event, listed with its time;
        // entering runs the boss battle, the damage is uploaded and ranked
        [Fact]
        public void FoundGateEventIsFoughtAndRanked()
        {
            var info = FindGate();
            string notice = Localization.Format("숨겨진 던전에 새로운 월드보스가 추가되었습니다.");
            Func<bool> shown = () => GameRun.Do("screen").Contains(notice);
            GameRun.RunUntil(shown, 30);  // 앞에 쌓인 알림들 (디버그 재료) 뒤에
            GameRun.RunUntil(() => !shown(), 5);  // 게이트가 생길 때의 알림이 지나가고
            GameRun.Do("touch " + Regex.Match(GameRun.Do("screen"), @"WorldBossGate: touch at (\S+ \S+)").Groups[1].Value);
            GameRun.RunUntil(shown, 10);

            GameRun.Do("click DungeonListTab", "click DungeonTreasureListTab");
            Assert.Contains("Ends in 23h 59m", GameRun.Do("wait 1", "screen DungeonTreasureList"));

            OpenDetail(info);
            GameRun.Do("click battleButton/button", "click OkButton");
            GameRun.RunUntil(() => Battle.stageInfo.stageType == Stage.StageType.WorldBoss, 5);
            GameRun.RunUntil(() => Battle.stageInfo.isEndStage, 300);
            Assert.Contains("Enter 1 x 10P", GameRun.Do("wait 2", "screen WorldBossDetailPanel"));
            string ranks = GameRun.Do("click rankListButton", "wait 1", "screen WorldBossRankList");
            Assert.Contains("1Enter", ranks);
            Assert.Contains("1010P", ranks);
            GameRun.Do("key Escape");
            Assert.Null(EngineHost.FindActive<WorldBossRankList>());
            Assert.Null(EngineHost.FindActive<MFMsgBox>());  // 종료 확인 창이 아니라 순위표가 닫힌다
        }

        // The detail panel's remaining time follows the server's clock while it is open (the rank list's reply brings it)
        [Fact]
        public void DetailPanelRemainingTimeRunsWhileOpen()
        {
            var info = FindGate();
            OpenDetail(info);
            Assert.Contains("Ends in 23h 59m", GameRun.Do("screen WorldBossDetailPanel"));
            GameServer.Server.TimeShift = TimeSpan.FromHours(2);
            GameRun.Do("click rankListButton", "wait 1", "key Escape");
            Assert.Contains("Ends in 21h 59m", GameRun.Do("wait 1", "screen WorldBossDetailPanel"));
        }

        // J19: an ended event's reward (jewels by points) is claimed once
        [Fact]
        public void EndedEventRewardIsClaimedOnce()
        {
            var info = FindGate();
            OpenDetail(info);
            GameServer.Server.TimeShift = TimeSpan.FromHours(25);
            GameRun.Do("click rankListButton", "wait 1", "key Escape", "click WorldBossDetailPanel/CloseButton");
            OpenDetail(info);
            string result = GameRun.Do("click WorldBossDetailPanel/rewardButton", "wait 1", "screen WorldBossResultPanel");
            Assert.Contains("Annihilation failed", result);
            double before = Player.main.GetJewel(Jewel.Type.Diamond);
            GameRun.Do("click WorldBossResultPanel/rewardButton", "wait 1");
            Assert.Equal(100, Player.main.GetJewel(Jewel.Type.Diamond) - before);
            Assert.Contains("Claimed", GameRun.Do("screen WorldBossDetailPanel"));
            Assert.Contains("no active", GameRun.Do("click WorldBossDetailPanel/rewardButton"));
            Assert.Equal(100, Player.main.GetJewel(Jewel.Type.Diamond) - before);
        }
    }
}
