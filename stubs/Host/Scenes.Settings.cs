// Stand-in for the settings prefabs (settings, translation help, next-update survey): the named children
// their code finds with transform.Find or GetComponentsInChildren.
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
                return panel.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/LocalizationSptPanel", () =>
            {
                var panel = Make<LocalizationSptPanel>();
                panel.toInputField = Child(panel.gameObject, "ToInputField", typeof(InputField)).GetComponent<InputField>();
                Child(panel.toInputField.gameObject, "Text", typeof(Text));
                panel.suggestionButton = Child(panel.gameObject, "SuggestionButton", typeof(Button)).GetComponent<Button>();
                Child(panel.suggestionButton.gameObject, "Dim");
                return panel.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/NextUpdateQuestion", () =>
            {
                var panel = Make<NextUpdateQuestion>();
                foreach (var answer in new[] { "PvP", "Pet", "Dungeon" })
                    Child(Child(panel.gameObject, answer, typeof(Toggle)), "Label", typeof(Text)).GetComponent<Text>().text = answer;
                return panel.gameObject;
            });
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
