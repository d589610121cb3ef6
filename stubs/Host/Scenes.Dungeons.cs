// Stand-in for the dungeon tab's content (hidden dungeons, week dungeons, the expedition map) and the prefabs of the
// hidden and week dungeon list items, the map's stage items, the return panel and the hero slots of the dungeon HUD: the sub-tabs, the named children their code
// finds with transform.Find, and the OnClick their prefab or scene holds.
using System;
using System.Collections.Generic;
using System.Linq;
using Datas;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterDungeons()
        {
            EngineHost.RegisterPrefab("Prefabs/Pool/DungeonTreasureListItem", () =>
            {
                var item = Make<DungeonTreasureListItem>();
                item.openButton = Child(item.gameObject, "OpenButton", typeof(Button)).GetComponent<Button>();
                Child(item.openButton.gameObject, "Text", typeof(Text));
                OnClick(item.openButton, item, nameof(item.TouchedOpenButton));
                return item.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/Pool/DungeonWeekListItem", () =>
            {
                var item = Make<DungeonWeekListItem>();
                item.selectButton = Child(item.gameObject, "selectButton", typeof(Button)).GetComponent<Button>();
                OnClick(item.selectButton, item, nameof(item.TouchedSelectButton));
                item.changeButton = Child(item.gameObject, "changeButton", typeof(Button)).GetComponent<Button>();
                OnClick(item.changeButton, item, nameof(item.TouchedSelectButton));
                item.enterButtonsGameObject = Child(item.gameObject, "EnterButtons");
                ButtonTo(item.enterButtonsGameObject, "CloseButton", item, nameof(item.TouchedCloseButton));
                item.paidEnterButtons = new List<BuyButton>();
                for (int i = 2; i <= 6; i++)
                {
                    var paid = NamedPriceButton(item.enterButtonsGameObject.transform, "Level" + i);
                    Child(Child(paid.gameObject, "FreeButton", typeof(Button)), "Description", typeof(Text));
                    item.paidEnterButtons.Add(paid);
                }
                return item.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/Pool/DungeonMapItem", () =>
            {
                var item = Make<DungeonMapItem>();
                item.skillImages = new List<Image>();
                for (int i = 0; i < 4; i++)
                {
                    var icon = Child(item.gameObject, "SkillImage" + i, typeof(Image), typeof(Button));
                    OnClick(icon.GetComponent<Button>(), item, nameof(item.TouchedIcon), i);
                    item.skillImages.Add(icon.GetComponent<Image>());
                }
                return item.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/NextFellowshipPanel", () =>
            {
                var panel = Make<NextFellowshipPanel>();
                ButtonTo(panel.gameObject, "OkButton", panel, nameof(panel.TouchedOkButton));
                ButtonTo(panel.gameObject, "CloseButton", panel, nameof(panel.Hide));
                panel.doubleButton = NamedPriceButton(panel.transform, "doubleButton");
                return panel.gameObject;
            });
        }

        static partial void BuildDungeons(Transform ui)
        {
            // 던전 탭: 숨겨진 던전, 요일 던전, 원정 지도
            var dungeonList = ui.Find("DungeonList").gameObject;
            var treasure = Panel<DungeonTreasureList>(dungeonList.transform);
            treasure.GetComponent<DungeonTreasureList>().scrollRect = ScrollList(treasure);
            var week = Panel<DungeonWeekList>(dungeonList.transform);
            week.GetComponent<DungeonWeekList>().scrollRect = ScrollList(week);
            var map = Panel<DungeonMapList>(dungeonList.transform);
            map.GetComponent<DungeonMapList>().scrollRect = ScrollList(map);
            ButtonTo(map, "ReturnButton", map.GetComponent<DungeonMapList>(), nameof(DungeonMapList.TouchedReturnButton));
            Tabs(dungeonList, treasure, week, map);
            dungeonList.GetComponent<DungeonList>().tabs = dungeonList.GetComponent<TabManagement>().mainTabs;
            var help = Child(dungeonList, "HelpButton", typeof(Button));
            OnClick(help.GetComponent<Button>(), dungeonList.GetComponent<DungeonList>(), nameof(DungeonList.TouchedHelp), help.transform);

            // 던전 아이콘: 숨겨진 던전은 장비 종류별, 요일 던전은 보상별
            var menuIcons = Object.FindObjectOfType<ResourceManager>().menuIcons;
            menuIcons.spriteLists.AddRange(Sprites(Enum.GetNames(typeof(EquipDice.Type)).Select(t => "TreasureDungeon_" + t)
                .Concat(new[] { "WpnStone", "ArmStone", "AccStone", "HeroBook" }.Select(t => "WeekDungeon_" + t))));

            // 던전 HUD 의 용사 칸 (아이콘 프리팹은 자식에서 찾는다)
            var detail = ui.GetComponentInChildren<DungeonDetailPanel>(true);
            detail.heroItems = new List<SimpleHeroItem>();
            for (int i = 0; i < 5; i++)
            {
                var heroItem = Make<SimpleHeroItem>(detail.transform);
                Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/CreatureIcon"), heroItem.transform);
                detail.heroItems.Add(heroItem);
            }
            detail.retryButton = NamedPriceButton(detail.transform, "retryButton");
            detail.closeButton = Child(detail.gameObject, "closeButton", typeof(Button)).GetComponent<Button>();
            OnClick(detail.closeButton, detail, nameof(detail.TouchedCloseButton));
        }

        /// <summary>The pressed part of a price button: its OnClick calls BuyButton.OnTouched, as the prefab does.</summary>
        static void PriceButton(BuyButton buyButton)
        {
            buyButton.button = Child(buyButton.gameObject, "button", typeof(Button)).GetComponent<Button>();
            OnClick(buyButton.button, buyButton, nameof(buyButton.OnTouched));
        }

        /// <summary>Sets a button's OnClick as the prefab does: kept as target, method name and its argument if any, so each copy calls its own target.</summary>
        static void OnClick(Button button, Component target, string method, object argument = null)
        {
            PrefabOnClick.Add(button.gameObject, target, method, argument);
        }

        /// <summary>Sets a toggle's value-changed as the prefab does: a persistent call without argument, on each change.</summary>
        static void OnValueChanged(Toggle toggle, Component target, string method)
        {
            PrefabOnClick.Add(toggle.gameObject, target, method);
        }

        static ScrollRect ScrollList(GameObject owner)
        {
            var scrollRect = owner.AddComponent<ScrollRect>();
            scrollRect.content = (RectTransform)Child(owner, "Content").transform;
            return scrollRect;
        }
    }

    /// <summary>A button's OnClick (or a toggle's value-changed) stored in a prefab (target and method), bound when the copy wakes, as Unity keeps persistent calls.</summary>
    public class PrefabOnClick : MonoBehaviour
    {
        public Component target;
        public string method;
        public object argument;

        internal static void Add(GameObject control, Component target, string method, object argument = null)
        {
            var onClick = control.AddComponent<PrefabOnClick>();
            onClick.target = target;
            onClick.method = method;
            onClick.argument = argument;
        }

        void Awake()
        {
            UnityEngine.Events.UnityAction call;
            if (argument == null)
                call = (UnityEngine.Events.UnityAction)Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), target, method);
            else
            {
                var withArgument = target.GetType().GetMethod(method, new[] { argument.GetType() });
                call = () => withArgument.Invoke(target, new[] { argument });
            }
            var toggle = GetComponent<Toggle>();
            if (toggle != null)
                toggle.onValueChanged.AddListener(isOn => call());
            else
                GetComponent<Button>().onClick.AddListener(call);
        }
    }
}
