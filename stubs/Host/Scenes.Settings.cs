// Stand-in for the settings prefabs (settings, translation help, next-update survey, player name, recommender), the
// top panel's settings button and the intro's debug login panel: the named children their code finds with
// transform.Find or GetComponentsInChildren, and the OnClick their prefab or scene holds.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterSettings()
        {
            EngineHost.RegisterPrefab("Prefabs/UI/SettingsPanel", () =>
            {
                var panel = Make<SettingsPanel>();
                panel.soundButton = OnOffButton(panel.gameObject, "SoundButton");
                panel.musicButton = OnOffButton(panel.gameObject, "MusicButton");
                panel.localizationButton = Child(panel.gameObject, "LocalizationButton", typeof(Button)).GetComponent<Button>();
                Child(panel.localizationButton.gameObject, "Dim");
                ButtonTo(panel.gameObject, "CloseButton", panel, nameof(panel.Hide));
                return panel.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/LocalizationSptPanel", () =>
            {
                var panel = Make<LocalizationSptPanel>();
                panel.toInputField = Field(panel.gameObject, "ToInputField");
                panel.suggestionButton = Child(panel.gameObject, "SuggestionButton", typeof(Button)).GetComponent<Button>();
                Child(panel.suggestionButton.gameObject, "Dim");
                ButtonTo(panel.gameObject, "CloseButton", panel, nameof(panel.TouchedCloseButton));
                return panel.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/NextUpdateQuestion", () =>
            {
                var panel = Make<NextUpdateQuestion>();
                foreach (var answer in new[] { "PvP", "Pet", "Dungeon" })
                    Child(Child(panel.gameObject, answer, typeof(Toggle)), "Label", typeof(Text)).GetComponent<Text>().text = answer;
                panel.etcText = Field(panel.gameObject, "EtcInputField").textComponent;
                panel.sendButton = ButtonTo(panel.gameObject, "SendButton", panel, nameof(panel.TouchedSendButton));
                ButtonTo(panel.gameObject, "CloseButton", panel, nameof(panel.TouchedCloseButton));
                return panel.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/NameInputPanel", () =>
            {
                var panel = Make<NameInputPanel>();
                panel.userNameInputField = Field(panel.gameObject, "UserNameInputField");
                ButtonTo(panel.gameObject, "StartButton", panel, nameof(panel.TouchedStart));
                ButtonTo(panel.gameObject, "CancelButton", panel, nameof(panel.TouchedCancelButton));
                return panel.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/RecommenderInputPanel", () =>
            {
                var panel = Make<RecommenderInputPanel>();
                panel.userNameInputField = Field(panel.gameObject, "UserNameInputField");
                panel.okButton = ButtonTo(panel.gameObject, "StartButton", panel, nameof(panel.TouchedStart));
                ButtonTo(panel.gameObject, "ShareButton", panel, nameof(panel.TouchedShareButton));
                ButtonTo(panel.gameObject, "CancelButton", panel, nameof(panel.TouchedCancelButton));
                return panel.gameObject;
            });
        }

        static partial void BuildSettings(Transform ui)
        {
            var top = ui.Find("TopPanel").GetComponent<TopPanel>();
            ButtonTo(top.gameObject, "SettingButton", top, nameof(top.TouchedSettingButton));
        }

        /// <summary>The intro's debug login panel (shown in debug builds): server and language buttons with their fields, the copy-player field, login.</summary>
        static void DebugLogin(IntroScene intro)
        {
            var panel = intro.debugPanel = Child(intro.gameObject, "DebugPanel");
            intro.serverInputField = Field(panel, "ServerInputField");
            intro.languageInputField = Field(panel, "LanguageInputField");
            intro.copyPlayerInputField = Field(panel, "CopyPlayerInputField");
            foreach (var server in new[] { "Google1", "Google2" })
                Child(panel, server + "Button", typeof(Button)).GetComponent<Button>().onClick.AddListener(() => intro.TouchedServerButton(server));
            foreach (var language in new[] { "Korean", "English" })
                Child(panel, language + "Button", typeof(Button)).GetComponent<Button>().onClick.AddListener(() => intro.TouchedLanguageButton(language));
            ButtonTo(panel, "LoginButton", intro, nameof(intro.TouchedLoginButton));
        }

        static Button OnOffButton(GameObject parent, string name)
        {
            var button = Child(parent, name, typeof(Button));
            Child(button, "Icon_On");
            Child(button, "Icon_Off");
            return button.GetComponent<Button>();
        }
    }
}
