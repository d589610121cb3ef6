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

        /// <summary>The text of the message box in front, closed with its OK as a player does; null when none shows.</summary>
        internal static string PressOk()
        {
            var box = Object.FindObjectsOfType<MFMsgBox>().LastOrDefault();
            if (box == null)
                return null;
            string content = box.contentText.text;
            GameRun.Do("click OkButton");
            return content;
        }

        /// <summary>Runs the commands, waits for the server's answer (the loading panel gone) and closes the message box then shown.</summary>
        internal static string Send(params string[] commands)
        {
            GameRun.Do(commands);
            GameRun.RunUntil(() => !PrefabSingleton<LoadingPanel>.Instance.gameObject.activeSelf, 10);
            return PressOk();
        }

        // J24: mute sound and music (kept in prefs), sign-in features refused, save, review link
        [Fact]
        public void SettingsButtonsMuteSaveAndRefuseSignIn()
        {
            GameRun.Boot();
            var resources = SceneSingleton<ResourceManager>.Instance;
            GameRun.Do("click SettingButton", "click MusicButton", "click SoundButton");
            Assert.True(ObscuredPrefs.GetBool("MuteMusic", false) && ObscuredPrefs.GetBool("MuteSound", false));
            Assert.True(resources.musicAudioSource.mute && resources.audioSource.mute);
            GameRun.Do("click MusicButton");
            Assert.False(resources.musicAudioSource.mute);

            GameRun.Do("click achievementButton");
            Assert.Equal(Localization.Format("{0} 로그인이 필요한 기능입니다", "Google Play"), PressOk());

            var saved = Singleton<DataManager>.Instance.serverSaveDateTime;
            Assert.Equal(Localization.Format("저장이 완료되었습니다."), Send("click saveButton"));
            Assert.True(Singleton<DataManager>.Instance.serverSaveDateTime > saved);

            GameRun.Do("click reviewButton", "click OkButton");
            Assert.Contains("OpenURL: market://details?id=", logs.Last(l => l.StartsWith("OpenURL")));
        }

        // J24: translation help: one player suggests a translation, another votes on it and gets the crystals
        [Fact]
        public void TranslationSuggestionIsVotedOnAndRewarded()
        {
            GameRun.Boot();
            OpenTranslationHelp();
            GameRun.Do("type ToInputField Hello there", "click SuggestionButton");
            Assert.Equal(Localization.Format("참여해 주셔서 감사합니다. 번역 개선을 위해 노력하겠습니다"), Send("click OkButton"));

            GameRun.Boot();
            OpenTranslationHelp();
            Assert.Contains("Text: Hello there", GameRun.Do("screen LocalizationSptPanel"));
            double diamonds = Player.main.GetJewel(Jewel.Type.Diamond);
            Send("click likeButton");
            Assert.Equal(diamonds + 3, Player.main.GetJewel(Jewel.Type.Diamond));
        }

        // J24: the translation help names the device's language by its own name (Belarusian by its ISO code, be)
        [Fact]
        public void TranslationHelpNamesTheDeviceLanguage()
        {
            System.Environment.SetEnvironmentVariable("UNITY_LANGUAGE", "Belarusian");
            try
            {
                GameRun.Boot();
                OpenTranslationHelp();
                Assert.Contains("беларуская", GameRun.Do("screen LocalizationSptPanel"));
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("UNITY_LANGUAGE", null);
            }
        }

        static void OpenTranslationHelp()
        {
            Player.main.topClearStage = 500;
            GameRun.Do("click SettingButton", "click LocalizationButton");
            GameRun.RunUntil(() => Object.FindObjectOfType<LocalizationSptPanel>()?.suggesctionPanel.gameObject.activeSelf == true, 10);
        }
    }
}
