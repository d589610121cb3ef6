// Tests of the HUD group's jobs (J27–J32): tutorial, anti-bot puzzle, HUD, back key, cheat detection, debug panel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Datas;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class HudTests
    {
        static MFMsgBox MsgBox() { return EngineHost.FindActive<MFMsgBox>(); }

        [Fact]
        public void TutorialTypesTheMessageThenWaitsForTheArrowTargetAndIsNotShownAgain()
        {
            string device = "test-" + Guid.NewGuid().ToString("N"), prefs = Path.Combine(Path.GetTempPath(), device + ".json");
            GameRun.Boot(device, prefs);
            var manager = TutorialManager.Instance;
            var text = manager.girl.GetComponentInChildren<Text>(true);
            const string script = "Welcome! Tap the equipment tab to see your gear.";
            GameRun.RunUntil(() => manager.gameObject.activeSelf && text.text.Length > 0, 5);
            Assert.StartsWith(text.text, script);
            Assert.NotEqual(script, text.text);

            GameRun.Do("tap TutorialManager.OnClickMessageBox", "wait 0.1");
            Assert.Equal(script, text.text);
            GameRun.Do("tap TutorialManager.OnClickMessageBox", "wait 1");
            Assert.True(manager.arrowPanel.activeSelf && !manager.messageBoxPanel.activeSelf);
            Assert.True(manager.gameObject.activeSelf);

            // 화살표가 가리키는 장비 탭을 누른다
            var tab = GameObject.Find("EquipListTab").GetComponent<UITab>();
            tab.Select();
            tab.isOn = true;
            EngineHost.SetMouse(Vector3.zero, true);
            GameRun.Do("wait 0.1");
            Assert.False(manager.gameObject.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("TutorialEquipTab", 0));

            GameRun.Boot(device, prefs);
            GameRun.Do("wait 2");
            Assert.False(TutorialManager.Instance.gameObject.activeSelf);
            Assert.False(Resources.FindObjectsOfTypeAll<TutorialScenario>().Single(s => s.gameObject.scene.IsValid()).gameObject.activeSelf);
        }

        [Fact]
        public void BotBlockPuzzleSnapsBackOnAMissAndClosesWithItsRewardOnTheTarget()
        {
            GameRun.Boot();
            BotBlockPanel.AddBotBlockRate(1);
            bool completed = false;
            BotBlockPanel.CheckAndShow(() => completed = true);
            GameRun.Do("wait 0.2");
            var panel = EngineHost.FindActive<BotBlockPanel>();
            Assert.NotNull(panel);
            var source = panel.botBlockSource.transform;
            var target = panel.targetImage.transform.position;
            var start = source.position;

            GameRun.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag BotBlockSource {0} 800", target.x));
            Assert.Equal(start, source.position);
            Assert.False(completed);

            double diamond = Player.main.diamond;
            GameRun.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag BotBlockSource {0} {1}", target.x, target.y));
            Assert.True(completed);
            Assert.Equal(diamond + 1, (double)Player.main.diamond);
            Assert.Null(EngineHost.FindActive<BotBlockPanel>());
        }

        [Fact]
        public void HudShowsStageCurrenciesTipsAndNotifications()
        {
            GameRun.Boot();
            Assert.Contains("stageText: STAGE 1", GameRun.Do("wait 0.5", "screen TopPanel"));
            SceneSingleton<BattleField>.Instance.StartStage(Player.main.GetStage(3));
            GameRun.Do("wait 0.5");
            Assert.Contains("stageText: STAGE 3", GameRun.Do("screen TopPanel"));

            Player.main.AddJewel(123456, Jewel.Type.Diamond, string.Empty, "Test", true);
            GameRun.Do("wait 0.1");
            Assert.Contains(Player.main.GetJewelString(Jewel.Type.Diamond), GameRun.Do("screen TreasureBar"));

            var tip = EngineHost.FindActive<TipBar>().tipText;
            GameRun.RunUntil(() => tip.text.Length > 0, 5);
            string first = tip.text;
            GameRun.RunUntil(() => tip.text != first && tip.text.Length > 0, 15);

            SceneSingleton<TopPanel>.Instance.AddNotificationText("Bag is full");
            GameRun.Do("wait 0.3");
            Assert.Contains("Bag is full", GameRun.Do("screen NotificationPanel"));
        }

        [Fact]
        public void PushNotificationRewardIsPaidOnce()
        {
            GameRun.Boot();
            double diamond = Player.main.diamond;
            GameRun.Do("push Key=gift1 Diamond=100 Gift (x100)");
            GameRun.RunUntil(() => MsgBox() != null, 3);
            Assert.Equal("Gift ", MsgBox().contentText.text);
            GameRun.Do("click OkButton");
            Assert.Equal(diamond + 100, (double)Player.main.diamond);

            GameRun.Do("push Key=gift1 Diamond=100 Gift (x100)", "wait 2");
            Assert.Null(MsgBox());
            Assert.Equal(diamond + 100, (double)Player.main.diamond);
        }

        [Fact]
        public void BackKeyClosesTheTopPopupOrAsksToQuit()
        {
            GameRun.Boot();
            GameRun.Do("key Escape");
            Assert.Contains("Quit the game?", MsgBox().contentText.text);
            GameRun.Do("key Escape");
            Assert.Null(MsgBox());
            Assert.False(EngineHost.QuitRequested);

            GameRun.Do("key Escape");
            MsgBox().okButton.onClick.Invoke();
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void DetectedCheatIsLoggedSavedAndReported()
        {
            GameRun.Boot();
            typeof(GameManager).GetMethod("OnCheatingDetected", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Singleton<GameManager>.Instance, null);
            GameRun.Do("wait 0.1");
            Assert.Equal(1000, (int)Player.main.detectedHack);
            Assert.Contains("MC;", DataManager.LoadJson<Player>(DataManager.SaveKey + AccountManager.Instance.account.playerId).hackLogs);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(MsgBox().cancelButton.gameObject.activeSelf);
            GameManager.TimeResumeImmediately();
        }

        [Fact]
        public void DebugPanelHandlersDoWhatTheySay()
        {
            GameRun.Boot();
            Environment.SetEnvironmentVariable("UNITY_DEBUG", "1");
            try
            {
                // 디버그 빌드로 다시 시작: 인트로의 디버그 로그인 패널에서 로그인
                EngineHost.Reset();
                EngineHost.LoadScene("CompanyScene");
                GameRun.RunUntil(() => EngineHost.FindActive<IntroScene>() != null, 30);
                GameRun.Do("wait 1", "tap IntroScene.TouchedLoginButton");
                GameRun.RunUntil(() => SceneSingleton<BattleField>.Instance != null && SceneSingleton<BattleField>.Instance.stageInfo != null, 60);
                var panel = EngineHost.FindActive<DebugPanel>();

                panel.moneyField.text = "5000";
                GameRun.Do("tap DebugPanel.TouchedMoney");
                Assert.Equal(5000, (double)Player.main.gold);
                Assert.Equal(5000, (double)Player.main.diamond);

                panel.speedField.text = "3";
                GameRun.Do("tap DebugPanel.TouchedSpeedButton");
                Assert.Equal(3f, Time.timeScale);
                panel.speedField.text = "1";
                GameRun.Do("tap DebugPanel.TouchedSpeedButton");

                panel.stageJumpField.text = "7";
                GameRun.Do("tap DebugPanel.TouchedStageJumpButton", "wait 0.5");
                Assert.Equal(7, (int)SceneSingleton<BattleField>.Instance.stageInfo.level);

                GameRun.RunUntil(() => SceneSingleton<BattleField>.Instance.rightSideSprites.Any(s => s.creature.IsLive()), 30);
                GameRun.Do("tap DebugPanel.TouchedStageUpButton");
                Assert.DoesNotContain(SceneSingleton<BattleField>.Instance.rightSideSprites, s => s.creature.IsLive());

                var before = Player.main.previousDateTime;
                panel.timeField.text = "60";
                GameRun.Do("tap DebugPanel.TouchedTimeButton");
                Assert.Equal(before.AddMinutes(-60), Player.main.previousDateTime);

                var now = MFHttpManager.ServerNow;
                GameRun.Do("tap DebugPanel.TouchedAddHourButton");
                Assert.True((MFHttpManager.ServerNow - now).TotalMinutes >= 59);

                GameRun.Do("tap DebugPanel.TouchedSaveButton", "wait 0.5");
                Assert.Equal(-1, (int)DataManager.LoadJson<Player>(DataManager.SaveKey + AccountManager.Instance.account.playerId).weekDungeonTry);

                int fellowship = Player.main.fellowshipCount;
                GameRun.Do("tap DebugPanel.TouchedRebirthButton", "wait 1");
                Assert.Equal("IntroScene", SceneManager.GetActiveScene().name);
                GameRun.Do("tap IntroScene.TouchedLoginButton");
                GameRun.RunUntil(() => EngineHost.FindActive<DebugPanel>() != null && SceneSingleton<BattleField>.Instance.stageInfo != null, 60);
                Assert.Equal(fellowship + 1, (int)Player.main.fellowshipCount);

                GameRun.Do("tap DebugPanel.TouchedIntroButton", "wait 1");
                Assert.Equal("IntroScene", SceneManager.GetActiveScene().name);
                GameRun.Do("tap IntroScene.TouchedLoginButton");
                GameRun.RunUntil(() => EngineHost.FindActive<DebugPanel>() != null && SceneSingleton<BattleField>.Instance.stageInfo != null, 60);

                GameRun.Do("tap DebugPanel.TouchedNewButton");
                MsgBox().okButton.onClick.Invoke();
                GameRun.Do("wait 0.5");
                MsgBox().okButton.onClick.Invoke();
                Assert.True(EngineHost.QuitRequested);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_DEBUG", null);
                GameManager.isDebug = false;
                GameManager.TimeResumeImmediately();
            }
        }
    }
}
