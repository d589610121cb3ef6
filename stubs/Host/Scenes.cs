// Stand-in for the Unity scenes and the prefabs that are not a component of their own name: what the
// game's scenes hold, built as plain objects. Serialized fields left null here are filled with blank
// placeholders by the engine stand-in, as a deserialized scene would be.
using System;
using System.Collections.Generic;
using Datas;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        public static void Register()
        {
            EngineHost.RegisterScene("CompanyScene", () => Make<CompanyScene>());
            EngineHost.RegisterScene("IntroScene", () =>
            {
                DebugLogin(Make<IntroScene>());
                Make<FadeInOutPanel>();
                Make<UnityEngine.EventSystems.EventSystem>();
            });
            EngineHost.RegisterScene("MainScene", BuildMainScene);

            EngineHost.RegisterPrefab("Prefabs/GAv4", () => Make<GoogleAnalyticsV4>().gameObject);
            EngineHost.RegisterPrefab("Prefabs/UI/LoadingPanel", () =>
            {
                var panel = Make<LoadingPanel>().gameObject;
                Child(panel, "DimPanel", typeof(Image));
                var animationBg = Child(panel, "AnimationBg");
                for (int i = 1; i <= 4; i++)
                    Child(animationBg, "Image" + i, typeof(Image));
                return panel;
            });

            // 크리처 애니메이션 클립 이벤트
            EngineHost.RegisterClipEvents("Attack", "AttackEvent");
            EngineHost.RegisterClipEvents("Cast", "PrepareSkillEvent", "PerformSkillEvent");
            RegisterBattle();
            RegisterHeroes();
            RegisterEquips();
            RegisterDungeons();
            RegisterPvp();
            RegisterWorldBoss();
            RegisterQuestsAndMail();
            RegisterStore();
            RegisterSettings();
            RegisterHud();
        }

        // Each group of jobs adds what its scenes and prefabs hold in a file of its own (Scenes.<Group>.cs).
        static partial void RegisterBattle();
        static partial void BuildBattle(Transform ui);
        static partial void RegisterHeroes();
        static partial void BuildHeroes(Transform ui);
        static partial void RegisterEquips();
        static partial void BuildEquips(Transform ui);
        static partial void RegisterDungeons();
        static partial void BuildDungeons(Transform ui);
        static partial void RegisterPvp();
        static partial void BuildPvp(Transform ui);
        static partial void RegisterWorldBoss();
        static partial void BuildWorldBoss(Transform ui);
        static partial void RegisterQuestsAndMail();
        static partial void BuildQuestsAndMail(Transform ui);
        static partial void RegisterStore();
        static partial void BuildStore(Transform ui);
        static partial void RegisterSettings();
        static partial void BuildSettings(Transform ui);
        static partial void RegisterHud();
        static partial void BuildHud(Transform ui);

        static void BuildMainScene()
        {
            var camera = Make<Camera>();
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<CameraShake>();
            Make<UnityEngine.EventSystems.EventSystem>();

            Make<WorldManager>();
            Make<FadeInOutPanel>();
            Make<ResourceManager>();
            var battleField = Make<BattleField>();
            battleField.backgroundFade = Fade("Background");
            battleField.foregroundFade = Fade("Foreground");

            var worldCanvas = Make<WorldCanvas>();
            worldCanvas.gameObject.AddComponent<Canvas>();
            worldCanvas.gameObject.AddComponent<CanvasScaler>();
            foreach (var layer in new[] { "BackUI", "MiddleUI", "FrontUI" })
                Child(worldCanvas.gameObject, layer);

            var uiCanvas = Make<UICanvas>();
            uiCanvas.gameObject.AddComponent<Canvas>();
            uiCanvas.gameObject.AddComponent<CanvasScaler>();
            var ui = uiCanvas.transform;
            Make<TopPanel>(ui);
            var treasureBar = Make<TreasureBar>(ui);
            treasureBar.treasureItems = new List<TreasureItem>();
            foreach (Jewel.Type type in Enum.GetValues(typeof(Jewel.Type)))
            {
                if (type >= Jewel.Type.Money)
                    break;
                var item = Make<TreasureItem>(treasureBar.transform);
                item.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
                item.treasureType = type;
                treasureBar.treasureItems.Add(item);
            }
            Make<SimpleInfoPopup>(ui);

            // 하단 탭과 그 내용
            var bottomPanel = Make<BottomPanel>(ui);
            bottomPanel.gameObject.AddComponent<LayoutElement>();
            Tabs(bottomPanel.gameObject, Panel<HeroList>(ui), Panel<EquipList>(ui), Panel<DungeonList>(ui), Panel<PvpList>(ui), Panel<QuestList>(ui), Panel<StoreList>(ui));
            bottomPanel.dungeonDimButton = Over(ui.Find("BottomPanel/DungeonListTab").gameObject, "dungeonDimButton");
            bottomPanel.pvpDimButton = Over(ui.Find("BottomPanel/PvpListTab").gameObject, "pvpDimButton");
            BuildBattle(ui);
            BuildHeroes(ui);
            BuildEquips(ui);
            BuildDungeons(ui);
            BuildPvp(ui);
            BuildWorldBoss(ui);
            BuildQuestsAndMail(ui);
            BuildStore(ui);
            BuildSettings(ui);
            BuildHud(ui);
            Make<UIOver>(ui);
        }

        /// <summary>The tabs of a TabManagement, in a toggle group, each showing its content.</summary>
        internal static void Tabs(GameObject owner, params GameObject[] contents)
        {
            var management = owner.AddComponent<TabManagement>();
            var group = owner.AddComponent<ToggleGroup>();
            foreach (var content in contents)
            {
                var tab = Child(owner, content.name + "Tab", typeof(UITab)).GetComponent<UITab>();
                Child(tab.gameObject, "Text", typeof(Text));
                tab.targetContent = content;
                tab.group = group;
                management.mainTabs.Add(tab);
            }
        }

        /// <summary>A panel that starts hidden, as tab contents and popups do.</summary>
        internal static GameObject Panel<T>(Transform parent) where T : Component
        {
            var panel = Make<T>(parent).gameObject;
            panel.SetActive(false);
            return panel;
        }

        static FadeControl Fade(string name)
        {
            var fade = new GameObject(name, typeof(SpriteRenderer));
            fade.GetComponent<SpriteRenderer>().sprite = new Sprite();
            return fade.AddComponent<FadeControl>();
        }

        /// <summary>A named child, as the code finds it with transform.Find.</summary>
        internal static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>A named button whose OnClick calls the target's method, as its prefab holds it.</summary>
        internal static Button ButtonTo(GameObject parent, string name, Component target, string method)
        {
            var button = Child(parent, name, typeof(Button)).GetComponent<Button>();
            OnClick(button, target, method);
            return button;
        }

        /// <summary>A named button laid over the control, stretched to its whole rect, as a lock or dim on it: a press there meets the button.</summary>
        internal static Button Over(GameObject control, string name)
        {
            var button = Child(control, name, typeof(Button)).GetComponent<Button>();
            ((RectTransform)button.transform).anchorMin = new Vector2(0, 0);
            ((RectTransform)button.transform).anchorMax = new Vector2(1, 1);
            return button;
        }

        /// <summary>A named InputField that shows its text in a Text child, as the UI's input field holds.</summary>
        internal static InputField Field(GameObject parent, string name)
        {
            var field = Child(parent, name, typeof(InputField)).GetComponent<InputField>();
            field.textComponent = Child(field.gameObject, "Text", typeof(Text)).GetComponent<Text>();
            return field;
        }

        internal static T Make<T>(Transform parent = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            if (parent != null)
                go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }
    }
}
