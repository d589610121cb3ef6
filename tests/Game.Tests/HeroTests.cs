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
        static void OpenHeroTab(int tab)
        {
            SceneSingleton<BottomPanel>.Instance.GetComponent<TabManagement>().mainTabs[0].Activate();
            UnityEngine.Object.FindObjectOfType<HeroList>().tabs[tab].Activate();
            GameRun.Do("wait 1");
        }

        static CreatureDetailPanel OpenDetail(Creature hero)
        {
            CreatureDetailPanel.Instance.Show(UIOver.Instance.popupContainer, hero);
            GameRun.Do("wait 1");
            return CreatureDetailPanel.Instance;
        }

        /// <summary>The message box's text, answered OK.</summary>
        static string Ok()
        {
            var box = EngineHost.FindActive<MFMsgBox>();
            var text = box.contentText.text;
            box.okButton.onClick.Invoke();
            GameRun.Do("wait 1");
            return text;
        }

        /// <summary>When the server last took this player's save.</summary>
        static DateTime ServerSaveTime()
        {
            var state = JObject.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("GAME_SERVER_STATE")));
            return (DateTime)state["accounts"].First(a => (string)a["deviceId"] == Environment.GetEnvironmentVariable("UNITY_DEVICE_ID"))["saveTime"];
        }

        [Fact]
        public void StatUpLevelUpMoveAndSell()
        {
            GameRun.Boot();
            OpenHeroTab(0);
            var item = UnityEngine.Object.FindObjectsOfType<HeroListItem>().Last();  // tap 은 맨 앞(마지막) 줄을 누른다
            var hero = Player.main.heroes.First(h => h.userName == item.title.text);
            Player.main.AddJewel(100 - Player.main.GetJewel(Jewel.Type.Gold), Jewel.Type.Gold);
            GameRun.Do("tap HeroListItem.OnTouchedAtkStatButton", "tap HeroListItem.OnTouchedVitStatButton");
            Assert.Equal(new[] { 1, 1 }, new int[] { hero.atkStat, hero.vitStat });
            Assert.InRange(Player.main.GetJewel(Jewel.Type.Gold), 80, 85);  // 10 씩 두 번 (전투 중 주운 골드 약간)
            Player.main.AddJewel(-Player.main.GetJewel(Jewel.Type.Gold), Jewel.Type.Gold);
            GameRun.Do("tap HeroListItem.OnTouchedAtkStatButton");
            Assert.Equal(1, (int)hero.atkStat);  // 골드가 없으면 그대로

            Player.main.AddJewel(100, Jewel.Type.HeroScroll);
            var panel = OpenDetail(hero);
            panel.levelUpButton.OnTouched();
            Assert.Equal(1, (int)hero.level);
            Assert.Equal(90, Player.main.GetJewel(Jewel.Type.HeroScroll));
            Assert.Contains("+1", GameRun.Do("screen CreatureDetailPanel"));

            GameRun.Do("tap CreatureDetailPanel.TouchedMoveButton");
            Assert.Equal(Creature.Type.Rest, hero.type);
            OpenHeroTab(1);
            Assert.Contains("<color=#FFFF00>", EngineHost.FindActive<HeroListItem>().subInfo.text);  // 아직 걸어나가는 중
            OpenDetail(hero);
            GameRun.Do("tap CreatureDetailPanel.TouchedSellButton");
            Assert.Equal(Localization.Format("이동중에는 판매할 수 없습니다."), Ok());
            GameRun.RunUntil(() => !BattleField.Instance.IsInField(hero), 60);
            GameRun.Do("tap CreatureDetailPanel.TouchedSellButton");
            Assert.Contains("10", Ok());
            Assert.DoesNotContain(hero, Player.main.heroes);
            Assert.Equal(100, Player.main.GetJewel(Jewel.Type.HeroScroll));
        }

        [Fact]
        public void PromoteIsSavedToServer()
        {
            GameRun.Boot();
            var hero = Player.main.heroes[0];
            int grade = hero.grade;
            Player.main.AddJewel(UpgradeBase.GetBase("HeroGradeUp" + grade).GetLvUpPrice(), Jewel.Type.HeroBook);
            var before = ServerSaveTime();
            OpenDetail(hero).gradeUpButton.OnTouched();
            Assert.Contains(Localization.Format("승급하시겠습니까?"), Ok());
            Assert.Equal(grade + 1, (int)hero.grade);
            Assert.Equal(0, Player.main.GetJewel(Jewel.Type.HeroBook));
            Assert.True(ServerSaveTime() > before);
        }

        [Fact]
        public void TranscendOnlyAtMaxLevel()
        {
            GameRun.Boot();
            var hero = Player.main.heroes[0];
            hero.VerifyAction(() => { hero.grade = MFData.Grade.Mythic; hero.level = 999; });
            Player.main.AddJewel(500, Jewel.Type.HeroBook);
            Player.main.AddJewel(1e15, Jewel.Type.HeroScroll);
            var panel = OpenDetail(hero);
            Assert.False(panel.gradeUpButton.gameObject.activeSelf);
            panel.levelUpButton.OnTouched();
            Assert.Equal(1000, (int)hero.level);
            Assert.True(panel.gradeUpButton.gameObject.activeSelf);
            panel.gradeUpButton.OnTouched();
            Assert.Contains("5", Ok());
            Assert.Equal(1, (int)hero.overLevel);
            Assert.Equal(0, Player.main.GetJewel(Jewel.Type.HeroBook));
        }

        [Fact]
        public void PartyLimits()
        {
            GameRun.Boot();
            var battle = Player.main.GetHeroes(Creature.Type.Battle);
            Player.main.MoveHero(battle[1], Creature.Type.Rest);
            OpenDetail(battle[0]);
            GameRun.Do("tap CreatureDetailPanel.TouchedMoveButton");
            Assert.Equal(Localization.Format("최소 한명 이상은 원정에 참여하고 있어야 합니다."), Ok());
            Assert.Equal(Creature.Type.Battle, battle[0].type);
            while (Player.main.heroes.Count < Player.HeroMax)
                Player.main.BuyHero(Player.main.heroesInStore.Count > 0 ? Player.main.heroesInStore[0] : (Creature)battle[0].DeepCopy());
            Assert.Equal(4, Player.main.GetHeroes(Creature.Type.Battle).Count);
            OpenDetail(battle[1]);
            GameRun.Do("tap CreatureDetailPanel.TouchedMoveButton");
            Assert.Equal(Localization.Format("원정대는 {0}명까지 참여 가능합니다. 먼저 참여 중인 용사를 제외 시키세요.", 4), Ok());
            Assert.Equal(Creature.Type.Rest, battle[1].type);
        }

        [Fact]
        public void RenameOnceWithChecks()
        {
            GameRun.Boot();
            var hero = Player.main.heroes[0];
            OpenDetail(hero);
            Assert.True(CreatureDetailPanel.Instance.heroNameButton.activeSelf);
            GameRun.Do("tap CreatureDetailPanel.TouchedHeroNameButton");
            var input = EngineHost.FindActive<HeroNameInputPanel>();
            foreach (var (name, help) in new[] { ("ab", "이름이 너무 짧습니다"), ("abcdefghijklm", "이름이 너무 깁니다"), ("ab cd", "특수문자나 공백은 사용할 수 없습니다"), ("12345", "이름이 숫자로만 이루어져 있습니다. 1자 이상은 문자를 입력해주세요") })
            {
                input.userNameInputField.text = name;
                GameRun.Do("tap HeroNameInputPanel.TouchedStart");
                Assert.Equal(Localization.Format(help), Ok());
            }
            input.userNameInputField.text = "Rex77";
            GameRun.Do("tap HeroNameInputPanel.TouchedStart");
            Assert.Equal("Rex77", (string)hero.userName);
            Assert.False(CreatureDetailPanel.Instance.heroNameButton.activeSelf);  // 한 번만
        }

        [Fact]
        public void HireAndRefresh()
        {
            GameRun.Boot();
            Player.main.AddJewel(1000, Jewel.Type.HeroBook);
            Player.main.AddJewel(20, Jewel.Type.Diamond);
            OpenHeroTab(2);
            var item = EngineHost.FindActive<HeroListItem>();
            var hired = Player.main.heroesInStore.First(h => h.userName == item.title.text);
            var price = UpgradeBase.GetBase("HeroBuy" + hired.grade).GetLvUpPrice();
            item.buyButton.OnTouched();
            Assert.Contains(Localization.Format("고용하시겠습니까?"), Ok());
            Assert.Contains(hired, Player.main.heroes);
            Assert.Equal(1000 - price, Player.main.GetJewel(Jewel.Type.HeroBook));

            var before = ServerSaveTime();
            var store = Player.main.heroesInStore.ToList();
            EngineHost.FindActive<HeroStoreList>().refreshButton.OnTouched();
            Assert.Contains(Localization.Format("고용목록을 갱신하시겠습니까?"), Ok());
            Assert.Equal(0, Player.main.GetJewel(Jewel.Type.Diamond));
            Assert.NotEqual(store, Player.main.heroesInStore);
            Assert.True(ServerSaveTime() > before);

            while (Player.main.heroes.Count < Player.HeroMax)
                Player.main.heroes.Add((Creature)hired.DeepCopy());
            EngineHost.FindActive<HeroListItem>().buyButton.OnTouched();
            Assert.Equal(Localization.Format("용사는 {0}명 까지만 고용할 수 있습니다. 먼저 사용하지 않는 용사를 판매해 주세요.", 10), Ok());
            Assert.Equal(10, Player.main.heroes.Count);
        }
    }
}
