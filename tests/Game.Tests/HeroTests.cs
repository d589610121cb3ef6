// Heroes (J9) and hiring (J10), pressed through the hero tab's rows, the detail popup and the hire list as a player does.
using System;
using System.IO;
using System.Linq;
using Datas;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HeroTests
    {
        /// <summary>Opens the hero tab at the bottom and one of its lists (HeroBattleList, HeroRestList, HeroStoreList).</summary>
        static void OpenHeroTab(string list)
        {
            GameRun.Do("click HeroListTab", "click " + list + "Tab", "wait 1");
        }

        /// <summary>The frontmost message box's texts, answered OK.</summary>
        static string Ok()
        {
            return GameRun.Do("screen MFMsgBox", "click OkButton", "wait 1");
        }

        /// <summary>When the server last took this player's save.</summary>
        static DateTime ServerSaveTime()
        {
            var state = JObject.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("GAME_SERVER_STATE")));
            return (DateTime)state["accounts"].First(a => (string)a["deviceId"] == Environment.GetEnvironmentVariable("UNITY_DEVICE_ID"))["saveTime"];
        }

        /// <summary>The heroes of a list in its row order (the order its code sorts them in).</summary>
        static System.Collections.Generic.List<Creature> Rows(Creature.Type type)
        {
            var heroes = Player.main.GetHeroes(type);
            heroes.Sort(type == Creature.Type.Battle ? Creature.NormalCompare : Creature.GradeCompare);
            return heroes;
        }

        // J9: a row's ATK/VIT stat up for gold; the detail's level up for hero scrolls; leave the party; sell once it has walked off
        [Fact]
        public void StatUpLevelUpMoveAndSell()
        {
            GameRun.Boot();
            OpenHeroTab("HeroBattleList");
            var hero = Rows(Creature.Type.Battle)[1];
            Player.main.AddJewel(100 - Player.main.GetJewel(Jewel.Type.Gold), Jewel.Type.Gold);
            double paid = 0;  // 누른 버튼이 낸 골드만 (전투 중 주운 골드는 빼고)
            Player.AddedJewelEvent += (type, code, count) => { if (type == Jewel.Type.Gold && count < 0) paid -= count; };
            GameRun.Do("click AtkStatButton 2", "click VitStatButton 2");
            Assert.Equal(new[] { 1, 1 }, new int[] { hero.atkStat, hero.vitStat });
            Assert.Equal(20, paid);  // 10 씩 두 번
            Player.main.AddJewel(-Player.main.GetJewel(Jewel.Type.Gold), Jewel.Type.Gold);
            GameRun.Do("click AtkStatButton 2");
            Assert.Equal(1, (int)hero.atkStat);  // 골드가 없으면 그대로

            Player.main.AddJewel(100, Jewel.Type.HeroScroll);
            GameRun.Do("click DetailButton 2", "click levelUpButton/button");
            Assert.Equal(1, (int)hero.level);
            Assert.Equal(90, Player.main.GetJewel(Jewel.Type.HeroScroll));
            Assert.Contains("+1", GameRun.Do("screen CreatureDetailPanel"));

            GameRun.Do("click MoveButton");
            Assert.Equal(Creature.Type.Rest, hero.type);
            OpenHeroTab("HeroRestList");
            Assert.Contains("<color=#FFFF00>", GameRun.Do("screen HeroRestList"));  // 아직 걸어나가는 중
            GameRun.Do("click DetailButton", "click SellButton");
            Assert.Contains(Localization.Format("이동중에는 판매할 수 없습니다."), Ok());
            GameRun.RunUntil(() => !BattleField.Instance.IsInField(hero), 60);
            GameRun.Do("click SellButton");
            Assert.Contains("10", Ok());
            Assert.DoesNotContain(hero, Player.main.heroes);
            Assert.Equal(100, Player.main.GetJewel(Jewel.Type.HeroScroll));
        }

        // J9: promote for hero books; the promotion is saved to the server
        [Fact]
        public void PromoteIsSavedToServer()
        {
            GameRun.Boot();
            OpenHeroTab("HeroBattleList");
            var hero = Rows(Creature.Type.Battle)[0];
            int grade = hero.grade;
            Player.main.AddJewel(UpgradeBase.GetBase("HeroGradeUp" + grade).GetLvUpPrice(), Jewel.Type.HeroBook);
            var before = ServerSaveTime();
            GameRun.Do("click DetailButton 1", "click gradeUpButton/button");
            Assert.Contains(Localization.Format("승급하시겠습니까?"), Ok());
            Assert.Equal(grade + 1, (int)hero.grade);
            Assert.Equal(0, Player.main.GetJewel(Jewel.Type.HeroBook));
            Assert.True(ServerSaveTime() > before);
        }

        // J9: a mythic hero's promote button becomes transcend only at the max level (level 1000 is out of reach by presses)
        [Fact]
        public void TranscendOnlyAtMaxLevel()
        {
            GameRun.Boot();
            var hero = Rows(Creature.Type.Battle)[0];
            hero.VerifyAction(() => { hero.grade = MFData.Grade.Mythic; hero.level = 999; });
            Player.main.AddJewel(500, Jewel.Type.HeroBook);
            Player.main.AddJewel(1e15, Jewel.Type.HeroScroll);
            OpenHeroTab("HeroBattleList");
            GameRun.Do("click DetailButton 1");
            Assert.Contains("no active", GameRun.Do("click gradeUpButton/button"));
            GameRun.Do("click levelUpButton/button");
            Assert.Equal(1000, (int)hero.level);
            GameRun.Do("click gradeUpButton/button");
            Assert.Contains("5", Ok());
            Assert.Equal(1, (int)hero.overLevel);
            Assert.Equal(0, Player.main.GetJewel(Jewel.Type.HeroBook));
        }

        // J9: one hero stays in the party; a party holds four (hired heroes join it while there is room)
        [Fact]
        public void PartyLimits()
        {
            GameRun.Boot();
            var battle = Rows(Creature.Type.Battle);
            OpenHeroTab("HeroBattleList");
            GameRun.Do("click DetailButton 2", "click MoveButton", "click DetailButton");
            Assert.Equal(Creature.Type.Rest, battle[1].type);
            GameRun.Do("click MoveButton");
            Assert.Contains(Localization.Format("최소 한명 이상은 원정에 참여하고 있어야 합니다."), Ok());
            Assert.Equal(Creature.Type.Battle, battle[0].type);

            GameRun.Do("click CloseButton");
            Player.main.AddJewel(1000, Jewel.Type.HeroBook);
            OpenHeroTab("HeroStoreList");
            for (int i = 0; i < 3; i++)
                GameRun.Do("click BuyButton(Clone)/button 1", "click OkButton");
            Assert.Equal(4, Player.main.GetHeroes(Creature.Type.Battle).Count);
            OpenHeroTab("HeroRestList");
            GameRun.Do("click DetailButton", "click MoveButton");
            Assert.Contains(Localization.Format("원정대는 {0}명까지 참여 가능합니다. 먼저 참여 중인 용사를 제외 시키세요.", 4), Ok());
            Assert.Equal(Creature.Type.Rest, battle[1].type);
        }

        // J9: the name is typed, checked, and can be changed once
        [Fact]
        public void RenameOnceWithChecks()
        {
            GameRun.Boot();
            var hero = Rows(Creature.Type.Battle)[0];
            OpenHeroTab("HeroBattleList");
            GameRun.Do("click DetailButton 1", "click HeroNameButton");
            foreach (var (name, help) in new[] { ("ab", "이름이 너무 짧습니다"), ("abcdefghijklm", "이름이 너무 깁니다"), ("ab cd", "특수문자나 공백은 사용할 수 없습니다"), ("12345", "이름이 숫자로만 이루어져 있습니다. 1자 이상은 문자를 입력해주세요") })
            {
                GameRun.Do("type UserNameInputField " + name, "click StartButton");
                Assert.Contains(Localization.Format(help), Ok());
            }
            GameRun.Do("type UserNameInputField Rex77", "click StartButton");
            Assert.Equal("Rex77", (string)hero.userName);
            Assert.Contains("no active", GameRun.Do("click HeroNameButton"));  // 한 번만
        }

        // J10: the refresh button shows with the hire list; hire a row for its price; refresh for crystals (saved); no more than ten heroes
        [Fact]
        public void HireAndRefresh()
        {
            GameRun.Boot();
            Player.main.AddJewel(5000, Jewel.Type.HeroBook);
            Player.main.AddJewel(1000, Jewel.Type.Diamond);
            OpenHeroTab("HeroBattleList");
            Assert.Contains("no active", GameRun.Do("click refreshButton/button"));  // 고용 탭을 열기 전엔 없다
            OpenHeroTab("HeroStoreList");
            var hired = Player.main.heroesInStore[1];  // 둘째 줄
            var price = UpgradeBase.GetBase("HeroBuy" + hired.grade).GetLvUpPrice();
            GameRun.Do("click BuyButton(Clone)/button 2");
            Assert.Contains(Localization.Format("고용하시겠습니까?"), Ok());
            Assert.Contains(hired, Player.main.heroes);
            Assert.Equal(5000 - price, Player.main.GetJewel(Jewel.Type.HeroBook));

            var before = ServerSaveTime();
            var store = Player.main.heroesInStore.ToList();
            double diamond = Player.main.GetJewel(Jewel.Type.Diamond);
            GameRun.Do("click refreshButton/button");
            Assert.Contains(Localization.Format("고용목록을 갱신하시겠습니까?"), Ok());
            Assert.True(Player.main.GetJewel(Jewel.Type.Diamond) < diamond);
            Assert.NotEqual(store, Player.main.heroesInStore);
            Assert.True(ServerSaveTime() > before);

            for (int i = 0; Player.main.heroes.Count < Player.HeroMax; i++)
            {
                Assert.True(i < 20, "hiring stalled");
                if (Player.main.heroesInStore.Count == 0)
                    GameRun.Do("click refreshButton/button", "click OkButton", "wait 1");
                GameRun.Do("click BuyButton(Clone)/button 1", "click OkButton");
            }
            if (Player.main.heroesInStore.Count == 0)
                GameRun.Do("click refreshButton/button", "click OkButton", "wait 1");
            GameRun.Do("click BuyButton(Clone)/button 1");
            Assert.Contains(Localization.Format("용사는 {0}명 까지만 고용할 수 있습니다. 먼저 사용하지 않는 용사를 판매해 주세요.", 10), Ok());
            Assert.Equal(10, Player.main.heroes.Count);
        }
    }
}
