// Dungeons (J16) and the return to the village (J17), run through the game's own buttons. The stages cleared and the
// currencies come from the debug panel of a debug build, as a tester plays there.
using System;
using System.Linq;
using Datas;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    public class DungeonTests : IDisposable
    {
        static BattleField Battle { get { return SceneSingleton<BattleField>.Instance; } }

        public void Dispose() { HudTests.EndDebug(); }

        /// <summary>The debug panel's stage jump to that stage, won by its stage clear: the expedition goes on past it.</summary>
        static void ClearStage(int level)
        {
            GameRun.Do("type stageJumpField " + level, "click StageJumpButton");
            GameRun.RunUntil(() => Battle.stageInfo.level == level && Battle.GetAllLiveEnemyCount() > 0, 30);
            GameRun.Do("click StageUpButton");
            GameRun.RunUntil(() => Player.main.topClearStage >= level && Battle.stageInfo.level > level, 30);
        }

        /// <summary>Opens the dungeon tab at the bottom and one of its sub-tabs.</summary>
        static void OpenDungeonTab(string subTab)
        {
            GameRun.Do("click DungeonListTab", "click " + subTab + "Tab");
        }

        /// <summary>Presses OK on the shown confirm dialog.</summary>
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
            HudTests.BootDebug();
            var bottom = SceneSingleton<BottomPanel>.Instance;
            Assert.True(bottom.dungeonDimButton.gameObject.activeSelf);
            Assert.Contains("30", GameRun.Do("click DungeonListTab", "screen MFMsgBox"));
            SettingsTests.PressOk();

            ClearStage(30);
            Assert.False(bottom.dungeonDimButton.gameObject.activeSelf);
            OpenDungeonTab("DungeonMapList");
            var map = GameRun.Do("screen DungeonMapList");
            Assert.Contains("STAGE 5", map);
            Assert.Contains("STAGE 30", map);
            Assert.Contains("STAGE 50", map);
        }

        [Fact]
        public void FoundHiddenDungeonIsEnteredWithItsMaterialsWhichItsWinUsesUp()
        {
            HudTests.BootDebugUnlocked();
            Assert.InRange(Player.main.hiddenDungeons.Count(d => d.type == Dungeon.Type.Pet), 1, 7);  // 새 플레이어의 펫 던전은 한 벌
            GameRun.Do("type stageJumpField 100", "click StageJumpButton");
            GameRun.RunUntil(() => Player.main.hiddenDungeons.Any(d => d.isFound), 30);
            OpenDungeonTab("DungeonTreasureList");
            Assert.Contains("no active", GameRun.Do("click OpenButton"));  // 재료가 없으면 들어갈 수 없다

            GameRun.Do("click ShowMeTheMoneyButton", "wait 0.5");
            var item = EngineHost.FindActive<DungeonTreasureList>().scrollRect.content.GetComponentsInChildren<DungeonTreasureListItem>()
                .Last(r => r.openButton.interactable);  // click 은 누를 수 있는 것 중 맨 앞을 누른다
            var before = item.stage.needMaterialCodes.ToDictionary(code => code, code => Player.main.GetMaterial(code));
            GameRun.Do("click OpenButton");
            GameRun.RunUntil(() => Battle.stageInfo.stageType == Stage.StageType.TreasureDungeon && Battle.GetAllLiveEnemyCount() > 0, 30);
            GameRun.Do("click StageUpButton");

            GameRun.RunUntil(() => Object.FindObjectOfType<TreasureBox>() != null, 30);
            Assert.All(before, pair => Assert.Equal(pair.Value - item.stage.needMaterialCount, Player.main.GetMaterial(pair.Key)));
        }

        static DungeonWeekListItem Today()
        {
            return Object.FindObjectsOfType<DungeonWeekListItem>().First(i => i.selectGameObject.activeSelf);
        }

        [Fact]
        public void WeekDungeonOfTodayIsEnteredCountedAndReenteredForItsPrice()
        {
            HudTests.BootDebugUnlocked();
            EnterWeekDungeon();
            GameRun.Do("click StageUpButton");
            GameRun.RunUntil(() => Player.main.weekDungeonRewards.Count == 1, 30);
            var today = Today();
            Assert.Contains("(1", today.dayOfWeekText.text);

            GameRun.Do("type moneyField 100", "click MoneyButton");
            var paid = today.paidEnterButtons[0];
            Assert.Equal("5", paid.priceText.text);
            GameRun.Do("click selectButton", "click Level2/button");
            SettingsTests.PressOk();
            Assert.Equal(95, (double)Player.main.diamond);
            Assert.Equal(0, (int)Player.main.weekDungeonTry);
            GameRun.RunUntil(() => Battle.stageInfo.stageType == Stage.StageType.WeekDungeon && !Battle.stageInfo.isEndStage, 30);
        }

        [Fact]
        public void DungeonHudRevivesAllHeroesForItsPriceAndLeavesToTheExpedition()
        {
            HudTests.BootDebugUnlocked();
            EnterWeekDungeon();
            KillAll(Battle.leftSideSprites);
            var hud = SceneSingleton<DungeonDetailPanel>.Instance;
            Assert.True(hud.retryButton.gameObject.activeSelf);

            GameRun.Do("type moneyField 100", "click MoneyButton", "click retryButton/button");
            SettingsTests.PressOk();
            Assert.True(Battle.GetAllLiveAllyCount() > 0);
            Assert.Equal(100 - UpgradeBase.GetBase("RetryDungeon2").GetLvUpPrice(), (double)Player.main.diamond);

            GameRun.Do("click DungeonDetailPanel/closeButton");
            SettingsTests.PressOk();
            Assert.True(Battle.stageInfo.IsFellowshipStage());
            Assert.False(hud.gameObject.activeSelf);
        }

        /// <summary>From the map's return button; the given button of the return panel, then back on the same device (its server save) in a release build.</summary>
        static void ReturnAndComeBack(string device, params string[] presses)
        {
            OpenDungeonTab("DungeonMapList");
            GameRun.Do("click ReturnButton");
            GameRun.Do(presses);
            Assert.Equal("IntroScene", SceneManager.GetActiveScene().name);
            HudTests.EndDebug();
            GameRun.Boot(device);
        }

        [Fact]
        public void ReturnPastTheMinimumStagePaysResetsSavesAndGoesToTheIntro()
        {
            HudTests.BootDebugUnlocked();
            string device = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
            OpenDungeonTab("DungeonMapList");
            Assert.Contains("50", GameRun.Do("click ReturnButton", "screen MFMsgBox"));
            SettingsTests.PressOk();

            ClearStage(60);
            double reward = SceneSingleton<WorldManager>.Instance.GetReturnRewardCount((int)Player.main.stage, 1) + Player.main.heroScroll;
            ReturnAndComeBack(device, "click NextFellowshipPanel/OkButton");

            Assert.Equal(2, (int)Player.main.fellowshipCount);
            Assert.Equal(reward, (double)Player.main.heroScroll);
            Assert.Equal(60, (int)Player.main.topClearStage);
            Assert.True(Player.main.stage < 5);
        }

        [Fact]
        public void DoubleReturnPaysTwiceForItsPrice()
        {
            HudTests.BootDebug();
            string device = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
            ClearStage(60);
            GameRun.Do("type moneyField 100", "click MoneyButton");
            double reward = SceneSingleton<WorldManager>.Instance.GetReturnRewardCount((int)Player.main.stage, 2) + Player.main.heroScroll;
            ReturnAndComeBack(device, "click doubleButton/button", "click OkButton");

            Assert.Equal(reward, (double)Player.main.heroScroll);
            Assert.Equal(100 - UpgradeBase.GetBase("DoubleReturn").GetLvUpPrice(), (double)Player.main.diamond);
        }
    }
}
