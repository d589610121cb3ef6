using System.Linq;
using System.Reflection;
using Datas;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WorldBossTests
    {
        /// <summary>Wins a grade-4 hidden dungeon, where a gate to a new world boss is found (this player its finder).</summary>
        static WorldBossInfo FindGate()
        {
            var battleField = SceneSingleton<BattleField>.Instance;
            battleField.stageInfo = Stage.CreateTreasureDungeonStage(50, 4, EquipDice.Type.Arm);
            typeof(BattleField).GetMethod("VictoryStage", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(battleField, null);
            GameRun.RunUntil(() => DataManager.Instance.worldBossInfos.Any(x => x.IsFinder()), 5);
            return DataManager.Instance.worldBossInfos.Single(x => x.IsFinder());
        }

        static void OpenDetail(WorldBossInfo info)
        {
            SceneSingleton<BottomPanel>.Instance.GetComponent<TabManagement>().mainTabs[2].isOn = true;
            GameRun.Do("wait 1");
            Object.FindObjectsOfType<WorldBossListItem>().Single(i => i.worldBossInfo.id == info.id).TouchedOpenButton();
        }

        // J19: a found gate opens its event, listed with its time; entering runs the boss battle, the damage is uploaded and ranked
        [Fact]
        public void FoundGateEventIsFoughtAndRanked()
        {
            GameRun.Boot();
            var info = FindGate();
            Assert.NotNull(Object.FindObjectOfType<WorldBossGate>());
            SceneSingleton<BottomPanel>.Instance.GetComponent<TabManagement>().mainTabs[2].isOn = true;
            Assert.Contains("Ends in 23h 59m", GameRun.Do("wait 1", "screen DungeonTreasureList"));

            OpenDetail(info);
            SceneSingleton<WorldBossDetailPanel>.Instance.battleButton.OnTouched();
            Object.FindObjectOfType<MFMsgBox>().okButton.onClick.Invoke();
            var battleField = SceneSingleton<BattleField>.Instance;
            GameRun.RunUntil(() => battleField.stageInfo.stageType == Stage.StageType.WorldBoss, 5);
            GameRun.RunUntil(() => battleField.stageInfo.isEndStage, 300);
            Assert.Contains("Enter 1 x 10P", GameRun.Do("wait 2", "screen WorldBossDetailPanel"));
            string ranks = GameRun.Do("tap WorldBossDetailPanel.TouchedRankListButton", "wait 1", "screen WorldBossRankList");
            Assert.Contains("1Enter", ranks);
            Assert.Contains("1010P", ranks);
        }

        // The detail panel's remaining time follows the clock while it is open
        [Fact]
        public void DetailPanelRemainingTimeRunsWhileOpen()
        {
            GameRun.Boot();
            var info = FindGate();
            OpenDetail(info);
            Assert.Contains("Ends in 23h 59m", GameRun.Do("wait 1", "screen WorldBossDetailPanel"));
            GameServer.Server.TimeShift = System.TimeSpan.FromHours(2);
            try
            {
                DataManager.Instance.UpdateTime();
                Assert.Contains("Ends in 21h 59m", GameRun.Do("wait 1", "screen WorldBossDetailPanel"));
            }
            finally
            {
                GameServer.Server.TimeShift = System.TimeSpan.Zero;
            }
        }

        // J19: an ended event's reward (jewels by points) is claimed once
        [Fact]
        public void EndedEventRewardIsClaimedOnce()
        {
            GameRun.Boot();
            var info = FindGate();
            GameServer.Server.TimeShift = System.TimeSpan.FromHours(25);
            try
            {
                DataManager.Instance.UpdateWorldBossDatas(0);
                GameRun.Do("wait 1");
                OpenDetail(info);
                string result = GameRun.Do("wait 1", "tap WorldBossDetailPanel.TouchedRewardButton", "wait 1", "screen WorldBossResultPanel");
                Assert.Contains("Annihilation failed", result);
                double before = Player.main.GetJewel(Jewel.Type.Diamond);
                GameRun.Do("tap WorldBossResultPanel.TouchedRewardButton", "wait 1");
                Assert.Equal(100, Player.main.GetJewel(Jewel.Type.Diamond) - before);
                Assert.Contains("Claimed", GameRun.Do("screen WorldBossDetailPanel"));
                GameRun.Do("tap WorldBossDetailPanel.TouchedRewardButton", "wait 1", "tap WorldBossResultPanel.TouchedRewardButton");
                Assert.Equal(100, Player.main.GetJewel(Jewel.Type.Diamond) - before);
            }
            finally
            {
                GameServer.Server.TimeShift = System.TimeSpan.Zero;
            }
        }
    }
}
