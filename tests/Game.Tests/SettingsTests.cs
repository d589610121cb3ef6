using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SettingsTests
    {
        static List<string> logs = new List<string>();

        static SettingsTests()
        {
            Application.logMessageReceived += (text, stack, type) => logs.Add(text);
        }

        /// <summary>A button press: as in Unity's event system, an exception in a listener is logged.</summary>
        internal static void Click(UnityEngine.UI.Button button)
        {
            try
            {
                button.onClick.Invoke();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            GameRun.Do("wait 0.1");
        }

        /// <summary>The message box shown last, its OK pressed when asked.</summary>
        internal static string LastMsgBox(bool pressOk = false)
        {
            var box = Object.FindObjectsOfType<MFMsgBox>().LastOrDefault();
            if (box == null)
                return null;
            string content = box.contentText.text;
            if (pressOk)
            {
                Click(box.okButton);
            }
            return content;
        }

        // J24: mute sound and music (kept in prefs), sign-in features refused, save, review link
        [Fact]
        public void SettingsButtonsMuteSaveAndRefuseSignIn()
        {
            GameRun.Boot();
            GameRun.Do("tap TopPanel.TouchedSettingButton");
            var panel = SettingsPanel.Instance;
            var resources = SceneSingleton<ResourceManager>.Instance;

            Click(panel.musicButton);
            Click(panel.soundButton);
            Assert.True(ObscuredPrefs.GetBool("MuteMusic", false) && ObscuredPrefs.GetBool("MuteSound", false));
            Assert.True(resources.musicAudioSource.mute && resources.audioSource.mute);
            Click(panel.musicButton);
            Assert.False(resources.musicAudioSource.mute);

            Click(panel.achievementButton);
            Assert.Equal(Localization.Format("{0} 로그인이 필요한 기능입니다", "Google Play"), LastMsgBox(true));

            var saved = Singleton<DataManager>.Instance.serverSaveDateTime;
            Click(panel.saveButton);
            GameRun.RunUntil(() => Object.FindObjectsOfType<MFMsgBox>().Length > 0, 10);
            Assert.Equal(Localization.Format("저장이 완료되었습니다."), LastMsgBox(true));
            Assert.True(Singleton<DataManager>.Instance.serverSaveDateTime > saved);
            Assert.False(PrefabSingleton<LoadingPanel>.Instance.gameObject.activeSelf);

            Click(panel.reviewButton);
            LastMsgBox(true);
            Assert.Contains("OpenURL: market://details?id=", logs.Last(l => l.StartsWith("OpenURL")));
        }

        // J24: translation help: one player suggests a translation, another votes on it and gets the crystals
        [Fact]
        public void TranslationSuggestionIsVotedOnAndRewarded()
        {
            GameRun.Boot();
            OpenTranslationHelp();
            var panel = Object.FindObjectOfType<LocalizationSptPanel>();
            Assert.True(panel.suggestionButton.gameObject.activeSelf);
            panel.toInputField.text = "Hello there";
            Click(panel.suggestionButton);
            LastMsgBox(true);
            GameRun.RunUntil(() => Object.FindObjectOfType<MFMsgBox>() != null, 10);
            Assert.Equal(Localization.Format("참여해 주셔서 감사합니다. 번역 개선을 위해 노력하겠습니다"), LastMsgBox(true));

            GameRun.Boot();
            OpenTranslationHelp();
            panel = Object.FindObjectOfType<LocalizationSptPanel>();
            Assert.Equal("Hello there", panel.toInputField.text);
            double diamonds = Player.main.GetJewel(Jewel.Type.Diamond);
            Click(panel.likeButton);
            GameRun.RunUntil(() => Object.FindObjectOfType<MFMsgBox>() != null, 10);
            LastMsgBox(true);
            Assert.Equal(diamonds + 3, Player.main.GetJewel(Jewel.Type.Diamond));
        }

        static void OpenTranslationHelp()
        {
            Player.main.topClearStage = 500;
            GameRun.Do("tap TopPanel.TouchedSettingButton");
            Click(SettingsPanel.Instance.localizationButton);
            GameRun.RunUntil(() => Object.FindObjectOfType<LocalizationSptPanel>()?.suggesctionPanel.gameObject.activeSelf == true, 10);
        }
    }
}
