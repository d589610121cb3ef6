// Tests of the battle jobs (J4–J8): expedition, skills, loot, potions, the away report, played through typed host commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Datas;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class BattleTests : IDisposable
    {
        static BattleField Battle { get { return SceneSingleton<BattleField>.Instance; } }

        public void Dispose() { HudTests.EndDebug(); }

        // J4 (issue 5): the battle loop wins stage 1 by itself; BattleField's victory path clears it and grants its gold
        [Fact]
        public void ExpeditionStageWonAdvancesTopClearStageAndGrantsRewards()
        {
            GameRun.Boot();
            double gold = Player.main.GetJewel(Jewel.Type.Gold);

            GameRun.RunUntil(() => Player.main.topClearStage >= 1 && Battle.stageInfo.level == 2, 120);

            Assert.True(Player.main.GetJewel(Jewel.Type.Gold) > gold);
            Assert.Contains("STAGE 2", GameRun.Do("screen TopPanel"));
        }

        // J4: when every hero falls, the expedition retreats to the stage before
        [Fact]
        public void LostStageRetreatsToTheStageBefore()
        {
            GameRun.Boot();
            GameRun.RunUntil(() => Battle.stageInfo.level == 2 && !Battle.stageInfo.isEndStage && Battle.GetAllLiveEnemyCount() > 0, 120);

            DungeonTests.KillAll(Battle.leftSideSprites);
            GameRun.RunUntil(() => Battle.stageInfo.level == 1, 10);

            Assert.Equal(1, (int)Player.main.stage);
        }

        static List<SkillCoolButton> ReadySkillButtons()
        {
            return TopPanel.Instance.skillButtonParent.GetComponentsInChildren<SkillCoolButton>().Where(b => b.button.interactable).ToList();
        }

        // J5: a ready skill button casts its hero's skill when pressed, then cools down and cannot be pressed
        [Fact]
        public void PressedSkillButtonCastsAndCoolsDown()
        {
            GameRun.Boot();
            GameRun.RunUntil(() => ReadySkillButtons().Count > 0, 60);
            var button = ReadySkillButtons().Last();  // click 은 맨 앞(화면 순서의 마지막)을 누른다
            var hero = Battle.leftSideSprites.First(s => s.skillCoolButton == button).creature;

            GameRun.Do("click SkillCoolButton");

            Assert.True(hero.remainCoolTime > 0f);
            GameRun.RunUntil(() => hero.status == Creature.Status.Cast, 2);
            Assert.False(button.button.interactable);
        }

        // J5: the auto-skill lock answers until the first return to the village; then the toggle lets heroes cast on their own
        [Fact]
        public void AutoSkillIsLockedUntilAReturnThenHeroesCastOnTheirOwn()
        {
            HudTests.BootDebug();
            Assert.Contains("village return", GameRun.Do("click autoSkillToggle", "screen MFMsgBox"));
            GameRun.Do("click OkButton", "click RebirthButton");
            GameRun.RunUntil(() => SceneManager.GetActiveScene().name == "IntroScene", 10);
            GameRun.Do("wait 1", "click LoginButton");
            GameRun.RunUntil(GameRun.Playing, 60);
            Assert.False(TopPanel.Instance.autoSkillLockButton.gameObject.activeSelf);

            GameRun.Do("click autoSkillToggle");

            Assert.True(TopPanel.Instance.IsAutoSkill());
            GameRun.RunUntil(() => Battle.leftSideSprites.Any(s => s.creature != null && s.creature.status == Creature.Status.Cast), 60);
        }

        // J6: a dungeon's reward box opens at a touch on its screen point (before it would open itself), and its drops reach the player
        [Fact]
        public void TouchedTreasureBoxDropsReachThePlayer()
        {
            HudTests.BootDebugUnlocked();
            GameRun.RunUntil(() => Battle.GetAllLiveEnemyCount() > 0 && !Battle.stageInfo.isEndStage, 30);
            GameRun.Do("click DungeonListTab", "click DungeonWeekListTab", "click selectButton", "click Level2/FreeButton");
            GameRun.RunUntil(() => Battle.stageInfo.stageType == Stage.StageType.WeekDungeon && Battle.GetAllLiveEnemyCount() > 0, 30);
            var reward = (Jewel)Battle.stageInfo.GetFirstTreasure();
            double before = Player.main.GetJewel(reward.type);
            DungeonTests.KillAll(Battle.rightSideSprites);
            GameRun.RunUntil(() => UnityEngine.Object.FindObjectOfType<TreasureBox>() != null, 10);
            var box = UnityEngine.Object.FindObjectOfType<TreasureBox>();

            var point = Regex.Match(GameRun.Do("screen"), @"TreasureBox: touch at (\S+ \S+)");
            GameRun.Do("touch " + point.Groups[1].Value);

            GameRun.RunUntil(() => box.isOpenCompleted, 2);  // 저절로는 4초 뒤에 열린다
            GameRun.RunUntil(() => Player.main.GetJewel(reward.type) >= before + reward.count, 20);
        }

        // J6: a pet got from its pieces and given to a hero follows it; a drop of the grade it takes is auto-disassembled into
        // materials (enhancement pieces or stones) as the pet casts (a flash), with no exception
        [Fact]
        public void FollowingPetAutoDisassemblesDropsOfItsGrade()
        {
            HudTests.BootDebug();
            GameRun.Do("type moneyField 1000", "click MoneyButton", "click EquipListTab", "click EquipManageListTab", "click PetButton");
            var fox = UnityEngine.Object.FindObjectsOfType<EquipListItem>().First(i => i.gameObject.activeInHierarchy && i.equip.equipBase.name == "Fox Spirit");
            EquipTests.Press(fox.levelUpButton.button, "levelUpButton/button");
            GameRun.Do("click HeroListTab", "click DetailButton 1", "click petEquipIcon", "click equipButton", "click CloseButton");
            Assert.Contains(Battle.leftSideSprites, s => ((HeroSprite)s).followPet != null);

            var last = EngineHost.LastException;
            Func<double> materials = () => new[] { Jewel.Type.EquipPiece, Jewel.Type.WpnStone, Jewel.Type.ArmStone, Jewel.Type.AccStone }.Sum(t => Player.main.GetJewel(t));
            double before = materials();
            GameRun.RunUntil(() => GameRun.Do("screen").Contains(Localization.Format("장비가 자동분해되었습니다")), 600);  // 장비는 가끔 떨어진다
            GameRun.Do("wait 1");  // 펫의 시전 클립이 끝날 때까지
            Assert.True(materials() > before);
            Assert.Same(last, EngineHost.LastException);
        }

        // J7: while the operator's potion event runs, a super potion speeds the heroes up and its icon shows; back after the event, both are gone
        [Fact]
        public void PotionEventSpeedsUpWithItsIconUntilItEnds()
        {
            var eventEnd = new DateTime(2024, 1, 31, 0, 0, 0, DateTimeKind.Utc);  // operator.json 의 물약 이벤트가 끝나는 때
            string device = "test-" + Guid.NewGuid().ToString("N"), prefs = Path.Combine(Path.GetTempPath(), device + ".json");
            GameServer.Server.TimeShift = eventEnd.AddHours(-1) - DateTime.UtcNow;
            try
            {
                GameRun.Boot(device, prefs);
                GameRun.RunUntil(() => Player.main.superPotionRemainTime > 0, 10);
                Assert.Contains("1 min", GameRun.Do("wait 2", "screen BuffPanel"));
                Assert.Equal(2f, (float)Player.main.speedUpRate);

                GameRun.Do("quit");
                GameServer.Server.TimeShift += TimeSpan.FromHours(2);
                GameRun.Boot(device, prefs);
                Assert.DoesNotContain("min", GameRun.Do("wait 2", "screen BuffPanel"));
                Assert.Equal(1f, (float)Player.main.speedUpRate);
            }
            finally
            {
                GameServer.Server.TimeShift = TimeSpan.Zero;
            }
        }

        // J8: back an hour after leaving, the "while you were away" panel lists the stages played and Player holds the rewards
        [Fact]
        public void OfflineProgressReportsStagesAndGrantsRewards()
        {
            string device = "test-" + Guid.NewGuid().ToString("N"), prefs = Path.Combine(Path.GetTempPath(), device + ".json");
            GameRun.Boot(device, prefs);
            GameRun.Do("wait 2", "quit");
            double gold = Player.main.GetJewel(Jewel.Type.Gold);
            GameServer.Server.TimeShift = TimeSpan.FromHours(1);
            try
            {
                GameRun.Boot(device, prefs);
                string screen = GameRun.Do("wait 2", "screen BackgroundPlayPanel");

                Assert.Contains("Log0: STAGE", screen);
                Assert.True(Player.main.GetJewel(Jewel.Type.Gold) > gold);
                GameRun.Do("click BackgroundPlayPanel/CloseButton");
                Assert.Null(EngineHost.FindActive<BackgroundPlayPanel>());
            }
            finally
            {
                GameServer.Server.TimeShift = TimeSpan.Zero;
            }
        }
    }
}
