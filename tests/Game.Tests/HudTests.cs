// Tests of the HUD group's jobs (J27–J32): tutorial, anti-bot puzzle, HUD, back key, cheat detection, debug panel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class HudTests : IDisposable
    {
        static MFMsgBox MsgBox() { return EngineHost.FindActive<MFMsgBox>(); }
        static BattleField Battle { get { return SceneSingleton<BattleField>.Instance; } }

        /// <summary>A start in a debug build (UNITY_DEBUG=1) through the intro's debug login panel, up to the main scene with the debug panel.</summary>
        internal static void BootDebug(string deviceId = null, string prefsFile = null)
        {
            GameRun.Boot(deviceId, prefsFile);
            Environment.SetEnvironmentVariable("UNITY_DEBUG", "1");
            EngineHost.Reset();
            EngineHost.LoadScene("CompanyScene");
            GameRun.RunUntil(() => SceneManager.GetActiveScene().name == "IntroScene", 30);
            GameRun.Do("wait 1", "click LoginButton");
            GameRun.RunUntil(GameRun.Playing, 60);
        }

        /// <summary>BootDebug, and the menus a new player finds locked (dungeons till stage 30, PvP till the first return) opened by the debug panel's save button.</summary>
        internal static void BootDebugUnlocked(string deviceId = null, string prefsFile = null)
        {
            BootDebug(deviceId, prefsFile);
            GameRun.Do("click SaveButton");
        }

        /// <summary>Back to a release build, time running (after a debug build or a pausing dialog).</summary>
        internal static void EndDebug()
        {
            Environment.SetEnvironmentVariable("UNITY_DEBUG", null);
            GameManager.isDebug = false;
            GameManager.TimeResumeImmediately();
        }

        public void Dispose() { EndDebug(); }

        /// <summary>
        /// Through the first tutorial, unless done, as a player must before pressing elsewhere (it lies over the screen and
        /// holds the back key): the message, then the equipment tab the arrow points at.
        /// </summary>
        internal static void PlayTutorial()
        {
            var text = TutorialManager.Instance.girl.GetComponentInChildren<Text>(true);
            GameRun.RunUntil(() => text.text.Length > 0 || PlayerPrefs.GetInt("TutorialEquipTab", 0) == 1, 5);  // 말풍선이 말하기 시작하면
            if (TutorialManager.Instance.gameObject.activeSelf)
                GameRun.Do("click MessageBoxPanel", "wait 0.1", "click MessageBoxPanel", "wait 1", "click BottomPanel/EquipListTab");
        }

        // J27: the message types out (a press shows it whole), the arrow step ends at a press on its target, and it is not shown again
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

            GameRun.Do("click MessageBoxPanel", "wait 0.1");
            Assert.Equal(script, text.text);
            GameRun.Do("click MessageBoxPanel", "wait 1");
            Assert.True(manager.arrowPanel.activeSelf && !manager.messageBoxPanel.activeSelf);
            Assert.True(manager.gameObject.activeSelf);

            GameRun.Do("click BottomPanel/EquipListTab");
            Assert.False(manager.gameObject.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("TutorialEquipTab", 0));

            GameRun.Boot(device, prefs);
            GameRun.Do("wait 2");
            Assert.False(TutorialManager.Instance.gameObject.activeSelf);
            Assert.False(Resources.FindObjectsOfTypeAll<TutorialScenario>().Single(s => s.gameObject.scene.IsValid()).gameObject.activeSelf);
        }

        // J28: taps on empty ground raise the anti-bot rate at the next check (each minute in a debug build); the next stat-up
        // then shows the puzzle, whose piece snaps back when dropped off the target and pays a diamond on it
        [Fact]
        public void TapsOnEmptyGroundBringThePuzzleThatSnapsBackOnAMissAndPaysOnTheTarget()
        {
            BootDebug();
            for (int i = 0; i < 6; i++)
                GameRun.Do("touch 360 1270");
            GameRun.Do("wait 61");
            Assert.Equal(1f, ObscuredPrefs.GetFloat("BotBlockRateKey"));

            GameRun.Do("click AtkStatButton");
            GameRun.RunUntil(() => EngineHost.FindActive<BotBlockPanel>() != null && EngineHost.FindActive<BotBlockSource>() != null, 2);
            string screen = GameRun.Do("screen BotBlockPanel");
            string from = Regex.Match(screen, @"Source: drag from (\S+ \S+)").Groups[1].Value, to = Regex.Match(screen, @"Target: drop at (\S+ \S+)").Groups[1].Value;
            var source = EngineHost.FindActive<BotBlockSource>().transform;
            var start = source.position;

            GameRun.Do("drag BotBlockSource " + from.Split(' ')[0] + " 800");
            Assert.Equal(start, source.position);
            Assert.NotNull(EngineHost.FindActive<BotBlockPanel>());

            double diamond = Player.main.diamond;
            GameRun.Do("drag BotBlockSource " + to);
            Assert.Equal(diamond + 1, (double)Player.main.diamond);
            Assert.Null(EngineHost.FindActive<BotBlockPanel>());
        }

        // J29: the top panel shows the stage and its information (folded by its button), the currency bar the gold, the tip bar
        // turns its tips, and an equipment drop that reaches the bag is told in a notification
        [Fact]
        public void HudShowsStageCurrenciesTipsAndNotifications()
        {
            GameRun.Boot();
            string top = GameRun.Do("wait 0.5", "screen TopPanel");
            Assert.Contains("stageText: STAGE 1", top);
            Assert.Contains("offensiveSumText: ", top);
            Assert.DoesNotContain("offensiveSumText: ", GameRun.Do("click FoldingInformationButton", "screen TopPanel"));

            var tip = EngineHost.FindActive<TipBar>().tipText;
            GameRun.RunUntil(() => tip.text.Length > 0, 5);
            string first = tip.text;
            GameRun.RunUntil(() => tip.text != first && tip.text.Length > 0, 30);  // 팁을 다 돌면 같은 팁이 한 번 더 나올 수 있다

            GameRun.RunUntil(() => GameRun.Do("screen NotificationPanel").Contains("New equipment was added to your bag."), 600);  // 장비는 가끔 떨어진다
            GameRun.RunUntil(() => Battle.stageInfo.level >= 2, 120);
            top = GameRun.Do("wait 0.5", "screen TopPanel");
            Assert.Contains("stageText: STAGE " + Battle.stageInfo.level, top);
            Assert.Contains(": " + Player.main.GetJewelString(Jewel.Type.Gold), GameRun.Do("screen TreasureBar"));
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

        // J30: the tutorial holds the back key; without a popup, Escape asks to quit, Escape again closes the question, OK quits
        [Fact]
        public void BackKeyClosesTheTopPopupOrAsksToQuit()
        {
            GameRun.Boot();
            GameRun.RunUntil(() => TutorialManager.Instance.gameObject.activeSelf, 5);
            GameRun.Do("key Escape");
            Assert.Null(MsgBox());
            Assert.True(TutorialManager.Instance.gameObject.activeSelf);
            PlayTutorial();

            GameRun.Do("key Escape");
            Assert.Contains("Quit the game?", MsgBox().contentText.text);
            GameRun.Do("key Escape");
            Assert.Null(MsgBox());
            Assert.False(EngineHost.QuitRequested);

            GameRun.Do("key Escape", "click OkButton");
            Assert.True(EngineHost.QuitRequested);
        }

        // J31: a clock set back is logged, counted and saved; from the tenth time on it is also reported in a dialog that stops time
        [Fact]
        public void ClockSetBackIsLoggedSavedAndReportedOnceItAddsUp()
        {
            BootDebug();
            GameRun.Do("type timeField -2");
            for (int i = 0; i < 10; i++)
                GameRun.Do("click AddHourButton", "wait 3");  // 저장 응답이 서버 시간으로 되돌린 뒤에 다시
            Assert.Equal(100, (int)Player.main.detectedHack);
            Assert.Null(MsgBox());

            GameRun.Do("click AddHourButton", "wait 3");
            Assert.Equal(110, (int)Player.main.detectedHack);
            Assert.Contains("S6;", DataManager.LoadJson<Player>(DataManager.SaveKey + AccountManager.Instance.account.playerId).hackLogs);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(MsgBox().cancelButton.gameObject.activeSelf);
        }

        // J32: each debug panel control does what it says, its number fields filled by typing
        [Fact]
        public void DebugPanelControlsDoWhatTheySay()
        {
            BootDebug();

            GameRun.Do("type moneyField 5000", "click MoneyButton");
            Assert.Equal(5000, (double)Player.main.heroBook);  // 원정이 바꾸지 않는 것들로
            Assert.Equal(5000, (double)Player.main.diamond);

            GameRun.Do("type speedField 3", "click SpeedButton");
            Assert.Equal(3f, Time.timeScale);
            GameRun.Do("type speedField 1", "click SpeedButton");

            GameRun.Do("click autoStatToggle", "wait 4");
            Assert.Contains(Player.main.GetHeroes(Creature.Type.Battle), h => h.atkStat > 0);
            GameRun.Do("click autoStatToggle");

            GameRun.Do("type stageJumpField 7", "click StageJumpButton", "wait 0.5");
            Assert.Equal(7, (int)Battle.stageInfo.level);
            GameRun.RunUntil(() => Battle.rightSideSprites.Any(s => s.creature.IsLive()), 30);
            GameRun.Do("click StageUpButton");
            Assert.DoesNotContain(Battle.rightSideSprites, s => s.creature.IsLive());

            Assert.Contains("Log0: STAGE", GameRun.Do("type timeField 60", "click TimeButton", "wait 2", "screen BackgroundPlayPanel"));
            GameRun.Do("click BackgroundPlayPanel/CloseButton");
            var now = MFHttpManager.ServerNow;
            GameRun.Do("type timeField 1", "click AddHourButton");
            Assert.True((MFHttpManager.ServerNow - now).TotalMinutes >= 59);

            GameRun.Do("click SaveButton", "wait 0.5");
            Assert.Equal(-1, (int)DataManager.LoadJson<Player>(DataManager.SaveKey + AccountManager.Instance.account.playerId).weekDungeonTry);

            GameRun.Do("click debugToggle");
            Assert.False(GameManager.isDebug);
            Assert.Contains("no active", GameRun.Do("click SaveButton"));
            GameRun.Do("click debugToggle");
            Assert.True(GameManager.isDebug);

            int fellowship = Player.main.fellowshipCount;
            GameRun.Do("click RebirthButton", "wait 1");
            Assert.Equal("IntroScene", SceneManager.GetActiveScene().name);
            GameRun.Do("click LoginButton");
            GameRun.RunUntil(GameRun.Playing, 60);
            Assert.Equal(fellowship + 1, (int)Player.main.fellowshipCount);

            GameRun.Do("click IntroButton", "wait 1");
            Assert.Equal("IntroScene", SceneManager.GetActiveScene().name);
            GameRun.Do("click LoginButton");
            GameRun.RunUntil(GameRun.Playing, 60);

            GameRun.Do("click NewButton", "click OkButton", "wait 0.5", "click OkButton");
            Assert.True(EngineHost.QuitRequested);
        }
    }
}
