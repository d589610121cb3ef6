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

        static void SaveToServer()
        {
            bool saved = false;
            Singleton<DataManager>.Instance.SaveWithServer(false, () => saved = true);
            GameRun.RunUntil(() => saved, 10);
        }

        // issue 6: a second start on the same device logs in to the same account and loads the first one's save
        [Fact]
        public void SecondStartLoadsTheFirstStartsSave()
        {
            var (device, prefs) = NewDevice();
            GameRun.Boot(device, prefs);
            long playerId = Singleton<AccountManager>.Instance.account.playerId;
            Player.main.AddJewel(12345, Jewel.Type.Gold, string.Empty, string.Empty, false);
            int stage = Player.main.stage;
            double gold = Player.main.GetJewel(Jewel.Type.Gold);
            SaveToServer();

            GameRun.Boot(device, prefs);
            Assert.Equal(playerId, (long)Singleton<AccountManager>.Instance.account.playerId);
            Assert.Equal(stage, (int)Player.main.stage);
            Assert.Equal(gold, Player.main.GetJewel(Jewel.Type.Gold));
        }

        // J3: an action save reaches the server; a restart takes the local copy when it is newer than the server's
        [Fact]
        public void RestartTakesTheNewerLocalCopy()
        {
            var (device, prefs) = NewDevice();
            GameRun.Boot(device, prefs);
            var saved = Singleton<DataManager>.Instance.serverSaveDateTime;
            Player.main.AddJewel(1, Jewel.Type.Diamond, string.Empty, "Test", false);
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

        // J2: the debug build's intro panel picks a server and a language, then logs in
        [Fact]
        public void DebugPanelPicksServerAndLanguageThenLogsIn()
        {
            try
            {
                var intro = StartToIntro(null, "1");
                GameRun.Do("wait 4");
                Assert.True(intro.debugPanel.activeSelf);
                Assert.False(Singleton<AccountManager>.Instance.isLogin);


                GameRun.Do("tap IntroScene.TouchedLanguageButton korean", "tap IntroScene.TouchedServerButton Google2", "tap IntroScene.TouchedLoginButton");
                RunToMain();
                Assert.Equal("ko", Singleton<Localization>.Instance.localCode);
                Assert.Equal("Google2", intro.serverInputField.text);
                Assert.Equal("저장이 완료되었습니다.", Localization.Format("저장이 완료되었습니다."));
            }
            finally
            {
                Environment.SetEnvironmentVariable("UNITY_DEBUG", null);
                GameManager.isDebug = false;
            }
        }

        // J26: a failed reset resumes time; a reset clears the server save and the prefs, quits, and the next start is a new player
        [Fact]
        public void ResetGameStartsOverAsANewPlayer()
        {
            var (device, prefs) = NewDevice();
            GameRun.Boot(device, prefs);
            Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", "unknown-device");
            SceneSingleton<WorldManager>.Instance.ResetGame();
            GameRun.RunUntil(() => !PrefabSingleton<LoadingPanel>.Instance.gameObject.activeSelf, 10);
            Assert.Equal(1f, Time.timeScale);
            Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", device);

            long playerId = Singleton<AccountManager>.Instance.account.playerId;
            Player.main.topClearStage = 100;
            Player.main.AddJewel(999, Jewel.Type.Gold, string.Empty, string.Empty, false);
            SaveToServer();
            GameRun.Do("tap TopPanel.TouchedSettingButton");
            Click(SettingsPanel.Instance.resetButton);
            LastMsgBox(true);
            LastMsgBox(true);
            GameRun.RunUntil(() => UnityEngine.Object.FindObjectOfType<MFMsgBox>() != null, 10);
            Assert.Equal(Localization.Format("게임을 재시작해 주세요."), LastMsgBox(true));
            Assert.True(EngineHost.QuitRequested);
            GameRun.Do("quit");   // the game has quit: its requests are answered
            Assert.Equal(string.Empty, CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString(DataManager.SaveKey + playerId));

            GameRun.Boot(device, prefs);
            Assert.Equal(playerId, (long)Singleton<AccountManager>.Instance.account.playerId);
            Assert.Equal(0, (int)Player.main.topClearStage);
            Assert.True(Player.main.GetJewel(Jewel.Type.Gold) < 999);
        }

        static string Send(string tap)
        {
            GameRun.Do(tap);
            GameRun.RunUntil(() => !PrefabSingleton<LoadingPanel>.Instance.gameObject.activeSelf, 10);
            return LastMsgBox(true);
        }

        // J25: the name input (its checks, a taken name), the recommender input (unknown, then a real name) and the survey
        [Fact]
        public void NameRecommenderAndSurveyAnswerTheServer()
        {
            string name = "Hero" + Guid.NewGuid().ToString("N").Substring(0, 8);
            GameRun.Boot();
            NameInputPanel.Show(() => { });
            UnityEngine.Object.FindObjectOfType<NameInputPanel>().userNameInputField.text = name;
            Assert.Null(Send("tap NameInputPanel.TouchedStart"));
            Assert.Equal(name, (string)Player.main.userName);

            GameRun.Boot();
            NameInputPanel.Show(() => { });
            var input = UnityEngine.Object.FindObjectOfType<NameInputPanel>().userNameInputField;
            input.text = "ab";
            Assert.Equal(Localization.Format("이름이 너무 짧습니다"), Send("tap NameInputPanel.TouchedStart"));
            input.text = name;
            Assert.Equal(Localization.Format("다른 유저가 사용하고 있는 이름입니다.\n다른 이름을 입력해 주세요"), Send("tap NameInputPanel.TouchedStart"));

            RecommenderInputPanel.Show();
            input = UnityEngine.Object.FindObjectOfType<RecommenderInputPanel>().userNameInputField;
            input.text = "Nobody" + name;
            Assert.Equal(Localization.Format("존재하지 않는 닉네임입니다.\n추천인의 닉네임을 다시 확인해 주세요"), Send("tap RecommenderInputPanel.TouchedStart"));
            double diamonds = Player.main.GetJewel(Jewel.Type.Diamond);
            input.text = name;
            Send("tap RecommenderInputPanel.TouchedStart");
            Assert.True(Player.main.recommender > 0);
            Assert.Equal(diamonds + 100, Player.main.GetJewel(Jewel.Type.Diamond));

            NextUpdateQuestion.Instance.Show(SceneSingleton<UIOver>.Instance.popupContainer);
            NextUpdateQuestion.Instance.GetComponentInChildren<UnityEngine.UI.Toggle>().isOn = true;
            Assert.StartsWith(Localization.Format("의견 감사합니다!\n즐겁게 플레이하고 계신다면 게임을 평가해주세요.\n별점은 개발자에게 큰 힘이됩니다!"), Send("tap NextUpdateQuestion.TouchedSendButton"));
            Assert.Equal(diamonds + 150, Player.main.GetJewel(Jewel.Type.Diamond));
        }
    }
}
