// Store and ad jobs (J22, J23, and the store's rows of J4 and J7), played through the host's commands against the
// billing and ad stand-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using Datas;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    public class StoreTests
    {
        static List<T> Rows<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType<T>().Where(i => i.gameObject.activeInHierarchy).ToList();
        }

        static MoneyBuyListItem Product(string title) { return Rows<MoneyBuyListItem>().First(i => i.titleText.text == title); }

        static BuyListItem CrystalRow(string title) { return Rows<BuyListItem>().First(i => i.titleText.text == title); }

        /// <summary>Opens the store tab (from another tab, so the list refreshes as it opens).</summary>
        static void OpenStore()
        {
            GameRun.Do("click HeroListTab", "click StoreListTab");
        }

        /// <summary>Presses the buy button of the row with that title: the n-th such button on screen, as a player picks it.</summary>
        static string Buy(string title)
        {
            int product = Rows<MoneyBuyListItem>().FindIndex(i => i.titleText.text == title);
            if (product >= 0)
                return GameRun.Do("click BuyButton " + (product + 1));
            return GameRun.Do("click BuyButton/button " + (Rows<BuyListItem>().FindIndex(i => i.titleText.text == title) + 1));
        }

        /// <summary>A paid purchase of a cash product (only a test may let the billing stand-in answer paid), its message closed.</summary>
        static void BuyPaid(string title)
        {
            StandardPurchasingModule.TestPaid = true;
            try
            {
                Buy(title);
                GameRun.RunUntil(() => EngineHost.FindActive<MFMsgBox>() != null, 10);
                GameRun.Do("click OkButton");
            }
            finally
            {
                StandardPurchasingModule.TestPaid = false;
            }
        }

        // J22: the store lists the products; the billing stand-in answers unpaid, so buying grants nothing
        [Fact]
        public void StoreListsProductsAndUnpaidBuyGrantsNothing()
        {
            GameRun.Boot();
            OpenStore();
            Assert.Equal(10, Rows<MoneyBuyListItem>().Count);
            Assert.True(Product("100 Crystals").buyButton.interactable);

            double diamond = Player.main.diamond;
            Buy("100 Crystals");
            GameRun.Do("wait 2");
            Assert.Equal(diamond, (double)Player.main.diamond);
            Assert.Null(EngineHost.FindActive<MFMsgBox>());

            // 안드로이드의 VIP 줄은 저장한 뒤 스토어 페이지를 연다
            string opened = null;
            Application.LogCallback onLog = (text, stack, type) => { if (text.StartsWith("OpenURL: ")) opened = text; };
            Application.logMessageReceived += onLog;
            Buy("VIP (No Ads)");
            GameRun.Do("wait 2");
            Application.logMessageReceived -= onLog;
            Assert.StartsWith("OpenURL: https://play.google.com/store/apps/details?id=", opened);
            Assert.False(Product("VIP (No Ads)").upgradeBase.isMaxLevel());
        }

        // A paid purchase is checked by the server (buy_diamond) and granted once; a daily pack then pays once a day
        [Fact]
        public void PaidPurchaseIsCheckedAndGrantedOnceAndDailyPackPaysOnceADay()
        {
            GameRun.Boot();
            OpenStore();
            double diamond = Player.main.diamond;
            BuyPaid("100 Crystals");
            Assert.Equal(diamond + 100, (double)Player.main.diamond);

            var pack = Product("Daily Pack");
            StandardPurchasingModule.TestPaid = true;
            try
            {
                Buy("Daily Pack");
                GameRun.RunUntil(() => pack.upgradeBase.isMaxLevel(), 10);
                GameRun.Do("click OkButton");
            }
            finally
            {
                StandardPurchasingModule.TestPaid = false;
            }
            OpenStore();
            double before = Player.main.diamond;
            Assert.True(pack.buyButton.interactable);
            Buy("Daily Pack");
            Assert.Equal(before + 100, (double)Player.main.diamond);
            Assert.False(pack.buyButton.interactable);

            // 다음 날 상점을 다시 열면 받을 수 있다
            MFHttpManager.ServerNow = MFHttpManager.ServerNow.AddDays(1);
            OpenStore();
            Assert.True(pack.buyButton.interactable);
        }

        // J22 (issue 23): the crystal rows: an upgrade levels for its price; an equipment box takes its price once for three
        // items of its grade or higher (each top-grade item logged once); the super potion shows its icon; the free potion
        // runs the no-ad path once and then waits its cooldown; too few crystals asks to go to the store and takes nothing
        [Fact]
        public void CrystalRowsLevelUpgradeOpenBoxGivePotionsAndTakeNothingWithoutCrystals()
        {
            GameRun.Boot();
            OpenStore();
            BuyPaid("1200 Crystals");

            var warp = CrystalRow("Stage Warp").upgradeBase;
            double price = warp.GetLvUpPrice();
            double diamond = Player.main.diamond;
            Buy("Stage Warp");
            Assert.Contains(price + " Crystal", GameRun.Do("screen MFMsgBox"));
            GameRun.Do("click OkButton");
            Assert.Equal(1, warp.currentLevel);
            Assert.Equal(diamond - price, (double)Player.main.diamond);

            var box = CrystalRow("Equipment Box (Grade 5)").upgradeBase;
            diamond = Player.main.diamond;
            Func<List<Equip>> boxed = () => Player.main.equips.Where(e => e.log == "GradeBox5").ToList();  // 원정에서 떨어진 장비는 빼고
            var logs = new HashSet<MFLog>();
            Buy("Equipment Box (Grade 5)");
            GameRun.Do("click OkButton");
            GameRun.RunUntil(() =>
            {
                logs.UnionWith(Player.main.logs.Where(l => l.desc == "GradeBox5"));
                return UnityEngine.Object.FindObjectsOfType<EquipCard>().Count(c => c.gameObject.activeInHierarchy) == 3;
            }, 5);
            Assert.Equal(diamond - box.GetLvUpPrice(), (double)Player.main.diamond);
            Assert.Equal(3, boxed().Count);
            Assert.All(boxed(), e => Assert.True(e.equipBase.grade >= 5));
            Assert.Equal(3, logs.Count);
            GameRun.Do("click GradeBoxPanel/CloseButton");

            Buy("Super Potion");
            GameRun.Do("click OkButton");
            Assert.Contains("30 min", GameRun.Do("wait 1.5", "screen BuffPanel"));
            Assert.Equal("Store_SuperPotion", EngineHost.FindActive<BuffPanel>().superPotionImage.sprite.name);

            // 크리스탈이 모자라면 상점으로 가는 길만 묻는다
            diamond = Player.main.diamond;
            Assert.True(diamond < box.GetLvUpPrice());
            Buy("Equipment Box (Grade 5)");
            Assert.Contains("Go to the store?", GameRun.Do("screen MFMsgBox"));
            GameRun.Do("click OkButton");
            Assert.Equal(diamond, (double)Player.main.diamond);
            Assert.Equal(3, boxed().Count);
            Assert.False(SceneSingleton<GradeBoxPanel>.Instance.gameObject.activeSelf);
            Assert.True(SceneSingleton<StoreList>.Instance.gameObject.activeInHierarchy);

            // 광고가 없으면 안내 뒤에 물약을 주고, 대기시간 동안은 누를 수 없다
            var free = CrystalRow("Free Potion");
            double remain = Player.main.superPotionRemainTime;
            Buy("Free Potion");
            Assert.Contains("without an ad", GameRun.Do("screen MFMsgBox"));
            GameRun.Do("click OkButton");
            Assert.True(Player.main.superPotionRemainTime > remain + free.upgradeBase.GetValue() - 5);
            Assert.True(SceneSingleton<WorldManager>.Instance.IsActivePotion(false));
            Assert.Contains("no active", Buy("Free Potion"));
            GameServer.Server.TimeShift = TimeSpan.FromSeconds(free.upgradeBase.GetCustomValue());
            try
            {
                // 대기시간만큼 시계가 가면 다시 누를 수 있다
                MFHttpManager.ServerNow = MFHttpManager.ServerNow.Add(GameServer.Server.TimeShift);
                GameRun.RunUntil(() => free.buyButton.button.interactable, 5);
            }
            finally
            {
                GameServer.Server.TimeShift = TimeSpan.Zero;
            }
        }

        // J23: the free-crystal ad box with no ad to show: the code's no-ad message pays the reward, time runs on, the interstitial is skipped
        [Fact]
        public void AdBoxWithNoAdRewardsByNoAdPathAndInterstitialIsSkipped()
        {
            GameRun.Boot();
            var freeDiamond = UpgradeBase.GetBase("StoreFreeDiamond");
            var box = TreasureBox.Create(new Jewel(Jewel.Type.Diamond, 5, "Free_0"), new Vector2(0, 0), false, true, 0f, () => { });
            GameRun.Do("wait 0.1");
            var point = Camera.main.WorldToScreenPoint(box.transform.position);
            GameRun.Do(FormattableString.Invariant($"touch {point.x} {point.y}"));
            GameRun.Do("click OkButton", "wait 0.1", "click OkButton", "wait 0.1");
            Assert.True(freeDiamond.IsProgress());
            Assert.Equal(1f, Time.timeScale);

            Assert.False(Singleton<GameManager>.Instance.ShowAdmob(false));
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
