using System;
using System.IO;
using Datas;
using UnityEngine;
using Xunit;
using static Game.Tests.SettingsTests;

namespace Game.Tests
{
    public class AccountTests
    {
        static (string, string) NewDevice() => ("test-" + Guid.NewGuid().ToString("N"), Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json"));

        // J3: leaving saves to the server; a second start on the same device logs in to the same account and loads that save
        [Fact]
        public void SecondStartLoadsTheSaveMadeOnLeaving()
        {
            var (device, prefs) = NewDevice();
            GameRun.Boot(device, prefs);
            long playerId = Singleton<AccountManager>.Instance.account.playerId;
            GameRun.Do("wait 40");
            int stage = Player.main.stage;
            double gold = Player.main.GetJewel(Jewel.Type.Gold);
            Assert.True(stage > 1);
            GameRun.Do("quit");

            GameRun.Boot(device, prefs);
            Assert.Equal(playerId, (long)Singleton<AccountManager>.Instance.account.playerId);
            Assert.Contains("STAGE " + stage, GameRun.Do("screen TopPanel"));
            Assert.Equal(gold, Player.main.GetJewel(Jewel.Type.Gold));
        }

        // J3: an action save reaches the server; a restart takes the local copy when it is newer than the server's
        [Fact]
        public void RestartTakesTheNewerLocalCopy()
        {
            var (device, prefs) = NewDevice();
            GameRun.Boot(device, prefs);
            var saved = Singleton<DataManager>.Instance.serverSaveDateTime;
            GameRun.Do("push Key=save Diamond=1 Gift", "wait 1.5", "click OkButton");
            GameRun.RunUntil(() => Singleton<DataManager>.Instance.serverSaveDateTime > saved, 10);

            Player.main.AddJewel(777, Jewel.Type.Gold, string.Empty, string.Empty, false);
            Unit.lastCreatedId++;   // a unit made since the server save
            Singleton<DataManager>.Instance.Save();
            double gold = Player.main.GetJewel(Jewel.Type.Gold);

            GameRun.Boot(device, prefs);
            Assert.Equal(gold, Player.main.GetJewel(Jewel.Type.Gold));
        }

        /// <summary>A start up to the intro (with the settings given), not further.</summary>
        static IntroScene StartToIntro(string language, string debug = null)
        {
            GameRun.Boot();
            var (device, prefs) = NewDevice();
            Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", device);
            Environment.SetEnvironmentVariable("UNITY_PREFS_FILE", prefs);
            Environment.SetEnvironmentVariable("UNITY_LANGUAGE", language);
            Environment.SetEnvironmentVariable("UNITY_DEBUG", debug);
            EngineHost.Reset();
            EngineHost.LoadScene("CompanyScene");
            GameRun.RunUntil(() => SceneSingleton<IntroScene>.Instance != null, 30);
            return SceneSingleton<IntroScene>.Instance;
        }

        static void RunToMain() => GameRun.RunUntil(GameRun.Playing, 60);

        // J33: the language setting picks the title art, the login's table (Korean or English) and the font
        [Fact]
        public void LanguageSettingPicksTitleTextsAndFont()
        {
            try
            {
                var intro = StartToIntro("Korean");
                Assert.Same(intro.koreaTitle, intro.titleImage.sprite);
                RunToMain();
                Assert.Equal("저장이 완료되었습니다.", Localization.Format("저장이 완료되었습니다."));
                Assert.Equal("SpoqaHanSansBold", UnityEngine.Object.FindObjectOfType<TopPanel>().GetComponentInChildren<UnityEngine.UI.Text>(true).font.name);

                intro = StartToIntro("English");
                Assert.Same(intro.englishTitle, intro.titleImage.sprite);
                RunToMain();
                Assert.Equal("Saved.", Localization.Format("저장이 완료되었습니다."));
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_LANGUAGE", null);
            }
        }

        // J2: the debug build's intro panel picks a server and a language, copies another player's save by its id, then logs in
        [Fact]
        public void DebugPanelPicksServerLanguageAndCopiedPlayerThenLogsIn()
        {
            GameRun.Boot();
            long copied = Singleton<AccountManager>.Instance.account.playerId;
            GameRun.Do("wait 40");
            int stage = Player.main.stage;
            GameRun.Do("quit");
            try
            {
                var intro = StartToIntro(null, "1");
                GameRun.Do("wait 4");
                Assert.True(intro.debugPanel.activeSelf);
                Assert.False(Singleton<AccountManager>.Instance.isLogin);

                GameRun.Do("click KoreanButton", "click Google2Button", "type CopyPlayerInputField " + copied, "click LoginButton");
                RunToMain();
                Assert.Equal("ko", Singleton<Localization>.Instance.localCode);
                Assert.Equal("Google2", intro.serverInputField.text);
                Assert.Equal("저장이 완료되었습니다.", Localization.Format("저장이 완료되었습니다."));
                Assert.NotEqual(copied, (long)Singleton<AccountManager>.Instance.account.playerId);
                Assert.Equal(stage, (int)Player.main.stage);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_DEBUG", null);
                GameManager.isDebug = false;
            }
        }

        /// <summary>Settings → reset, both confirmations answered OK.</summary>
        static void PressReset()
        {
            GameRun.Do("click SettingButton", "click resetButton", "click OkButton", "click OkButton");
            GameRun.RunUntil(() => !PrefabSingleton<LoadingPanel>.Instance.gameObject.activeSelf, 10);
        }

        // J26: a failed reset resumes time; a reset clears the server save and the prefs, quits, and the next start is a new player
        [Fact]
        public void ResetGameStartsOverAsANewPlayer()
        {
            var (device, prefs) = NewDevice();
            GameRun.Boot(device, prefs);
            long playerId = Singleton<AccountManager>.Instance.account.playerId;
            Player.main.topClearStage = 100;
            Player.main.AddJewel(999, Jewel.Type.Gold, string.Empty, string.Empty, false);
            Assert.Equal(Localization.Format("저장이 완료되었습니다."), Send("click SettingButton", "click saveButton"));

            Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", "unknown-device");
            PressReset();
            Assert.Equal(1f, Time.timeScale);
            Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", device);

            PressReset();
            Assert.Equal(Localization.Format("게임을 재시작해 주세요."), PressOk());
            Assert.True(EngineHost.QuitRequested);
            GameRun.Do("quit");   // the game has quit: its requests are answered
            Assert.Equal(string.Empty, CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString(DataManager.SaveKey + playerId));

            GameRun.Boot(device, prefs);
            Assert.Equal(playerId, (long)Singleton<AccountManager>.Instance.account.playerId);
            Assert.Equal(0, (int)Player.main.topClearStage);
            Assert.True(Player.main.GetJewel(Jewel.Type.Gold) < 999);
        }

        /// <summary>The PvP tab's Sky tower (no other player's team in it), its battle pressed: a player without a name is asked for one first.</summary>
        static void EnterArena()
        {
            GameRun.Do("click PvpListTab", "click PvpBattlePanelSkyTab", "click BattleButton");
        }

        // J25: the name asked before the first PvP battle (its checks, a taken name), the recommender from the settings
        // (unknown, then a real name) and the survey shown at the start after the fourth expedition
        [Fact]
        public void NameRecommenderAndSurveyAnswerTheServer()
        {
            string name = "Hero" + Guid.NewGuid().ToString("N").Substring(0, 8);
            PvpTests.Boot();
            EnterArena();
            Send("type UserNameInputField " + name, "click StartButton");
            Assert.Equal(name, (string)Player.main.userName);

            var (device, prefs) = NewDevice();
            PvpTests.Boot(device, prefs);
            EnterArena();
            Assert.Equal(Localization.Format("이름이 너무 짧습니다"), Send("type UserNameInputField ab", "click StartButton"));
            Assert.Equal(Localization.Format("다른 유저가 사용하고 있는 이름입니다.\n다른 이름을 입력해 주세요"), Send("type UserNameInputField " + name, "click StartButton"));
            Send("type UserNameInputField X" + name, "click StartButton");

            GameRun.Do("click SettingButton", "click recommenderButton");
            Assert.Equal(Localization.Format("존재하지 않는 닉네임입니다.\n추천인의 닉네임을 다시 확인해 주세요"), Send("type UserNameInputField Nobody" + name, "click StartButton"));
            double diamonds = Player.main.GetJewel(Jewel.Type.Diamond);
            Send("type UserNameInputField " + name, "click StartButton");
            Assert.True(Player.main.recommender > 0);
            Assert.Equal(diamonds + 100, Player.main.GetJewel(Jewel.Type.Diamond));

            Player.main.fellowshipCount = 4;
            GameRun.Do("quit");
            GameRun.Boot(device, prefs);
            diamonds = Player.main.GetJewel(Jewel.Type.Diamond);
            Assert.StartsWith(Localization.Format("의견 감사합니다!\n즐겁게 플레이하고 계신다면 게임을 평가해주세요.\n별점은 개발자에게 큰 힘이됩니다!"), Send("click PvP", "click SendButton"));
            Assert.Equal(diamonds + 50, Player.main.GetJewel(Jewel.Type.Diamond));
        }
    }
}
