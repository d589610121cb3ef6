// Dungeons (J16) and the return to the village (J17), run through the game's own buttons.
using System.Linq;
using Datas;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class DungeonTests
    {
        static BattleField Battle { get { return SceneSingleton<BattleField>.Instance; } }

        /// <summary>Opens the dungeon tab at the bottom and one of its sub-tabs.</summary>
        static void OpenDungeonTab(string subTab)
        {
            GameRun.Do("click DungeonListTab", "click " + subTab + "Tab");
        }

        /// <summary>Presses OK on the shown confirm dialog.</summary>
        static void PressOk()
        {
            GameRun.Do("click OkButton");
        }

        /// <summary>Kills the living sprites of a side, as a hit does.</summary>
        internal static void KillAll(System.Collections.Generic.List<CreatureSprite> sprites)
        {
            foreach (var sprite in sprites.Where(s => s.creature.IsLive()).ToList())
            {
                sprite.creature.hp = 0;
                sprite.Die();
            }
        }

        /// <summary>Enters today's week dungeon at level 2 by its free button, from an expedition stage under way.</summary>
        static void EnterWeekDungeon()
        {
            GameRun.RunUntil(() => Battle.GetAllLiveEnemyCount() > 0 && !Battle.stageInfo.isEndStage, 30);  // 원정 스테이지가 넘어가는 중이 아닐 때
            OpenDungeonTab("DungeonWeekList");
            GameRun.Do("click selectButton", "click Level2/FreeButton");
            GameRun.RunUntil(() => Battle.stageInfo.stageType == Stage.StageType.WeekDungeon && Battle.GetAllLiveEnemyCount() > 0, 30);
        }

        [Fact]
        public void DungeonTabOpensAtItsStageWithTheMapOfBossStages()
        {
            GameRun.Boot();
            var bottom = SceneSingleton<BottomPanel>.Instance;
            Assert.True(bottom.dungeonDimButton.gameObject.activeSelf);
            Assert.Contains("30", GameRun.Do("click dungeonDimButton", "screen MFMsgBox"));
            PressOk();

            Player.main.topClearStage = 30;
            GameRun.RunUntil(() => !bottom.dungeonDimButton.gameObject.activeSelf, 120);
            OpenDungeonTab("DungeonMapList");
            var map = GameRun.Do("screen DungeonMapList");
            Assert.Contains("STAGE 5", map);
            Assert.Contains("STAGE 30", map);
            Assert.Contains("STAGE 50", map);
        }

        [Fact]
        public void FoundHiddenDungeonIsEnteredWithItsMaterialsAndWonOpensAWorldBossGate()
        {
            GameRun.Boot();
            var dungeon = Player.main.hiddenDungeons.First(d => d.type == Dungeon.Type.Treasure && d.grade == 4);
            dungeon.isFound = true;
            OpenDungeonTab("DungeonTreasureList");
            var item = EngineHost.FindActive<DungeonTreasureListItem>();
            Assert.False(item.openButton.interactable);
            foreach (var code in item.stage.needMaterialCodes)
                Player.main.AddMaterial(code, item.stage.needMaterialCount, "test");
            Assert.True(item.openButton.interactable);

            GameRun.Do("click OpenButton");
            GameRun.RunUntil(() => Battle.stageInfo.stageType == Stage.StageType.TreasureDungeon && Battle.GetAllLiveEnemyCount() > 0, 30);
            KillAll(Battle.rightSideSprites);
            GameRun.RunUntil(() => Object.FindObjectOfType<WorldBossGate>() != null, 30);
            Assert.NotNull(Object.FindObjectOfType<TreasureBox>());
            Assert.All(item.stage.needMaterialCodes, code => Assert.Equal(0, Player.main.GetMaterial(code)));
        }

        static DungeonWeekListItem Today()
        {
            return Object.FindObjectsOfType<DungeonWeekListItem>().First(i => i.selectGameObject.activeSelf);
        }

        [Fact]
        public void WeekDungeonOfTodayIsEnteredCountedAndReenteredForItsPrice()
        {
            GameRun.Boot();
            EnterWeekDungeon();
            KillAll(Battle.rightSideSprites);
            GameRun.RunUntil(() => Player.main.weekDungeonRewards.Count == 1, 30);
            var today = Today();
            Assert.Contains("(1", today.dayOfWeekText.text);

            Player.main.VerifyAction(() => Player.main.diamond = 100);
            var paid = today.paidEnterButtons[0];
            Assert.Equal("5", paid.priceText.text);
            GameRun.Do("click selectButton", "click Level2/button");
            PressOk();
            Assert.Equal(95, (double)Player.main.diamond);
            Assert.Equal(0, (int)Player.main.weekDungeonTry);
            GameRun.RunUntil(() => Battle.stageInfo.stageType == Stage.StageType.WeekDungeon && !Battle.stageInfo.isEndStage, 30);
        }

        [Fact]
        public void DungeonHudRevivesAllHeroesForItsPriceAndLeavesToTheExpedition()
        {
            GameRun.Boot();
            EnterWeekDungeon();
            KillAll(Battle.leftSideSprites);
            var hud = SceneSingleton<DungeonDetailPanel>.Instance;
            Assert.True(hud.retryButton.gameObject.activeSelf);

            Player.main.VerifyAction(() => Player.main.diamond = 100);
            GameRun.Do("click retryButton/button");
            PressOk();
            Assert.True(Battle.GetAllLiveAllyCount() > 0);
            Assert.Equal(100 - UpgradeBase.GetBase("RetryDungeon2").GetLvUpPrice(), (double)Player.main.diamond);

            GameRun.Do("click DungeonDetailPanel/closeButton");
            PressOk();
            Assert.True(Battle.stageInfo.IsFellowshipStage());
            Assert.False(hud.gameObject.activeSelf);
        }

        [Fact]
        public void ReturnPastTheMinimumStagePaysResetsSavesAndGoesToTheIntro()
        {
            string device = "test-" + System.Guid.NewGuid().ToString("N");
            GameRun.Boot(device);
            OpenDungeonTab("DungeonMapList");
            Assert.Contains("50", GameRun.Do("click ReturnButton", "screen MFMsgBox"));
            PressOk();

            Player.main.ClearStage(60);
            double reward = SceneSingleton<WorldManager>.Instance.GetReturnRewardCount(60, 1);
            GameRun.Do("click ReturnButton", "click NextFellowshipPanel/OkButton");
            Assert.Equal("IntroScene", SceneManager.GetActiveScene().name);

            GameRun.Boot(device);
            Assert.Equal(2, (int)Player.main.fellowshipCount);
            Assert.Equal(reward, (double)Player.main.heroScroll);
            Assert.Equal(60, (int)Player.main.topClearStage);
            Assert.True(Player.main.stage < 5);
        }

        [Fact]
        public void DoubleReturnPaysTwiceForItsPrice()
        {
            string device = "test-" + System.Guid.NewGuid().ToString("N");
            GameRun.Boot(device);
            Player.main.ClearStage(60);
            Player.main.VerifyAction(() => Player.main.diamond = 100);
            double reward = SceneSingleton<WorldManager>.Instance.GetReturnRewardCount(60, 2);
            OpenDungeonTab("DungeonMapList");
            GameRun.Do("click ReturnButton", "click doubleButton/button");
            PressOk();
            Assert.Equal("IntroScene", SceneManager.GetActiveScene().name);

            GameRun.Boot(device);
            Assert.Equal(reward, (double)Player.main.heroScroll);
            Assert.Equal(100 - UpgradeBase.GetBase("DoubleReturn").GetLvUpPrice(), (double)Player.main.diamond);
        }
    }
}
