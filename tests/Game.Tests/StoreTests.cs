// Store and ad jobs (J22, J23), run through the game's own handlers and the billing/ad stand-ins.
using System;
using System.Linq;
using Datas;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    public class StoreTests
    {
        static MoneyBuyListItem Product(string title)
        {
            GameRun.Do("tap BottomPanel.OpenCristalStore", "wait 0.1");
            return UnityEngine.Object.FindObjectsOfType<MoneyBuyListItem>().First(i => i.gameObject.activeInHierarchy && i.titleText.text == title);
        }

        // J22: the store lists the products; the billing stand-in answers unpaid, so buying grants nothing
        [Fact]
        public void StoreListsProductsAndUnpaidBuyGrantsNothing()
        {
            GameRun.Boot();
            var row = Product("100 Crystals");
            Assert.Equal(10, UnityEngine.Object.FindObjectsOfType<MoneyBuyListItem>().Count(i => i.gameObject.activeInHierarchy));
            Assert.True(row.buyButton.interactable);

            double diamond = Player.main.diamond;
            row.TouchedBuyButton();
            GameRun.Do("wait 2");
            Assert.Equal(diamond, (double)Player.main.diamond);
            Assert.Null(EngineHost.FindActive<MFMsgBox>());

            // 안드로이드의 VIP 줄은 저장한 뒤 스토어 페이지를 연다
            string opened = null;
            Application.LogCallback onLog = (text, stack, type) => { if (text.StartsWith("OpenURL: ")) opened = text; };
            Application.logMessageReceived += onLog;
            Product("VIP (No Ads)").TouchedBuyButton();
            GameRun.Do("wait 2");
            Application.logMessageReceived -= onLog;
            Assert.StartsWith("OpenURL: https://play.google.com/store/apps/details?id=", opened);
            Assert.False(UpgradeBase.GetBase("com.raldara.infinity.noads").isMaxLevel());
        }

        // A paid purchase is checked by the server (buy_diamond) and granted once; a daily pack then pays once a day
        [Fact]
        public void PaidPurchaseIsCheckedAndGrantedOnceAndDailyPackPaysOnceADay()
        {
            GameRun.Boot();
            StandardPurchasingModule.TestPaid = true;
            try
            {
                double diamond = Player.main.diamond;
                Product("100 Crystals").TouchedBuyButton();
                GameRun.RunUntil(() => EngineHost.FindActive<MFMsgBox>() != null, 10);
                GameRun.Do("wait 1");
                Assert.Equal(diamond + 100, (double)Player.main.diamond);

                var pack = Product("Daily Pack");
                pack.TouchedBuyButton();
                GameRun.RunUntil(() => UpgradeBase.GetBase(pack.upgradeBase.code).isMaxLevel(), 10);
            }
            finally
            {
                StandardPurchasingModule.TestPaid = false;
            }
            var daily = Product("Daily Pack");
            double before = Player.main.diamond;
            Assert.True(daily.buyButton.interactable);
            daily.TouchedBuyButton();
            Assert.Equal(before + 100, (double)Player.main.diamond);
            Assert.False(daily.buyButton.interactable);

            MFHttpManager.ServerNow = MFHttpManager.ServerNow.AddDays(1);
            daily.UpdateUIAction();
            Assert.True(daily.buyButton.interactable);
        }

        // J23: the free-crystal ad box with no ad to show: the code's no-ad message pays the reward, time runs on, the interstitial is skipped
        [Fact]
        public void AdBoxWithNoAdRewardsByNoAdPathAndInterstitialIsSkipped()
        {
            GameRun.Boot();
            var freeDiamond = UpgradeBase.GetBase("StoreFreeDiamond");
            var box = TreasureBox.Create(new Jewel(Jewel.Type.Diamond, 5, "Free_0"), new Vector2(0, 0), false, true, 0f, () => { });
            GameRun.Do("wait 0.1");
            box.OnTouched();
            EngineHost.FindActive<MFMsgBox>().okButton.onClick.Invoke();
            GameRun.Do("wait 0.1");
            EngineHost.FindActive<MFMsgBox>().okButton.onClick.Invoke();
            GameRun.Do("wait 0.1");
            Assert.True(freeDiamond.IsProgress());
            Assert.Equal(1f, Time.timeScale);

            Assert.False(Singleton<GameManager>.Instance.ShowAdmob(false));
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
