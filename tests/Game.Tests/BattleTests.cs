using System.Linq;
using Datas;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BattleTests
    {
        // J4 (issue 5): the battle loop wins stage 1 by itself; BattleField's victory path clears it and grants its gold
        [Fact]
        public void ExpeditionStageWonAdvancesTopClearStageAndGrantsRewards()
        {
            GameRun.Boot();
            double gold = Player.main.GetJewel(Jewel.Type.Gold);

            GameRun.RunUntil(() => Player.main.topClearStage >= 1 && BattleField.Instance.stageInfo.level == 2, 120);

            Assert.True(Player.main.GetJewel(Jewel.Type.Gold) > gold);
            Assert.Contains("STAGE 2", GameRun.Do("screen TopPanel"));
        }

        // J4: a lost expedition stage retreats to the stage before
        [Fact]
        public void LostStageRetreatsToTheStageBefore()
        {
            GameRun.Boot();
            GameRun.RunUntil(() => BattleField.Instance.stageInfo.level == 2 && !BattleField.Instance.stageInfo.isEndStage, 120);

            BattleField.Instance.DefeatStage();
            GameRun.RunUntil(() => BattleField.Instance.stageInfo.level == 1, 10);

            Assert.Equal(1, (int)Player.main.stage);
        }

        // J5: a hero's skill button casts only once the cooldown is over
        [Fact]
        public void SkillButtonCastsOnlyWhenCooledDown()
        {
            GameRun.Boot();
            GameRun.RunUntil(() => EngineHost.FindActive<SkillCoolButton>() != null, 10);
            var button = EngineHost.FindActive<SkillCoolButton>();
            var hero = BattleField.Instance.leftSideSprites.First(s => s.skillCoolButton == button).creature;

            hero.remainCoolTime = 5f;
            GameRun.Do("tap SkillCoolButton.TouchedButton");
            Assert.InRange((float)hero.remainCoolTime, 4f, 5f);

            hero.remainCoolTime = 0f;
            GameRun.Do("tap SkillCoolButton.TouchedButton");
            Assert.True(hero.remainCoolTime > 0f);
            GameRun.RunUntil(() => hero.status == Creature.Status.Cast, 2);
        }

        // J5: with the top panel's auto-skill toggle on, heroes cast their active skills on their own
        [Fact]
        public void AutoSkillToggleLetsHeroesCast()
        {
            GameRun.Boot();
            TopPanel.Instance.autoSkillToggle.isOn = true;
            GameRun.Do("tap TopPanel.ChangedAutoSkillToggle");

            GameRun.RunUntil(() => BattleField.Instance.leftSideSprites.Any(s => s.creature != null && s.creature.status == Creature.Status.Cast), 60);
        }
    
        // J6: a tapped treasure box opens, and its drops fly to the currency bar and reach Player
        [Fact]
        public void TappedTreasureBoxDropsReachThePlayer()
        {
            GameRun.Boot();
            GameRun.Do("wait 3");
            double diamonds = Player.main.GetJewel(Jewel.Type.Diamond);
            var box = TreasureBox.Create(new Jewel(Jewel.Type.Diamond, 3d, "Test"), new Vector2(2f, 0f), false, false);

            box.OnTouched();

            GameRun.RunUntil(() => box.isOpenCompleted && Player.main.GetJewel(Jewel.Type.Diamond) == diamonds + 3, 20);
        }
    

        // J7: a super potion speeds the heroes up for its time, and its buff icon counts the minutes down
        [Fact]
        public void SuperPotionSpeedsUpAndItsIconCountsDown()
        {
            GameRun.Boot();

            WorldManager.Instance.AddSuperPotion(120f, true);
            Assert.Contains("2 min", GameRun.Do("wait 2", "screen BuffPanel"));
            Assert.True(Player.main.speedUpRate > 1f);
            Assert.Contains("1 min", GameRun.Do("wait 70", "screen BuffPanel"));
            Assert.DoesNotContain("min", GameRun.Do("wait 60", "screen BuffPanel"));
            Assert.Equal(1f, (float)Player.main.speedUpRate);
        }
    

        // J8: with the last play time set back an hour, the "while you were away" panel lists the stages played and Player holds the rewards
        [Fact]
        public void OfflineProgressReportsStagesAndGrantsRewards()
        {
            GameRun.Boot();
            GameRun.Do("wait 2");
            double gold = Player.main.GetJewel(Jewel.Type.Gold);

            Player.main.previousDateTime = MFHttpManager.ServerNow.AddHours(-1);
            string screen = GameRun.Do("wait 2", "screen BackgroundPlayPanel");

            Assert.Contains("Log0: STAGE", screen);
            Assert.True(Player.main.GetJewel(Jewel.Type.Gold) > gold);
        }
    }
}
