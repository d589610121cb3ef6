// Stand-in for the equipment scene parts and prefabs (bag, hero equip list, stores, enchant, catalogue, materials,
// the equip slots of the hero list item, the item row, icon and card): the named children and wiring (each pressed
// control's OnClick or pointer-down entry, the back-key tag, the card's clip event) the placeholders cannot know.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterEquips()
        {
            EngineHost.RegisterPrefab("Prefabs/UI/EquipListItemSimple", () =>
            {
                var item = Make<EquipListItem>();
                // 오픈/장착/해제/선택 버튼
                item.equipButton = ButtonTo(item.gameObject, "equipButton", item, nameof(item.TouchedEquipButton));
                item.equipButtonText = Child(item.equipButton.gameObject, "Text", typeof(Text)).GetComponent<Text>();
                // 분해: 누르고 있으면 진행
                item.disassemblyButton = Child(item.gameObject, "disassemblyButton", typeof(Button)).GetComponent<Button>();
                item.disassemblyButtonText = Child(item.disassemblyButton.gameObject, "Text", typeof(Text)).GetComponent<Text>();
                PointerDown(item.disassemblyButton.gameObject, item, nameof(item.DownDisassemblyEvent));
                // 강화/승급: 누르면 한 번, 누르고 있으면 진행
                item.levelUpButton = NamedPriceButton(item.transform, "levelUpButton");
                PointerDown(item.levelUpButton.button.gameObject, item, nameof(item.DownLevelUpEvent));
                item.buyButton = NamedPriceButton(item.transform, "buyButton");
                // 능력치 변화 (장착 목록), 능력치 (상점)
                item.descriptionPanel = Child(item.gameObject, "descriptionPanel").transform;
                item.offensiveText = Child(item.descriptionPanel.gameObject, "offensiveText", typeof(Text)).GetComponent<Text>();
                item.defenceText = Child(item.descriptionPanel.gameObject, "defenceText", typeof(Text)).GetComponent<Text>();
                item.exploreText = Child(item.descriptionPanel.gameObject, "exploreText", typeof(Text)).GetComponent<Text>();
                Child(item.gameObject, "EquipIcon", typeof(NestedInstance)).GetComponent<NestedInstance>().prefab = Resources.Load<GameObject>("Prefabs/UI/EquipIcon");
                return item.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/EquipIcon", () =>
            {
                var icon = Make<EquipIcon>();
                OnClick(icon.gameObject.AddComponent<Button>(), icon, nameof(icon.TouchedEvent));
                return icon.gameObject;
            });
            // 장비 카드: equip 이 정해진 뒤 켜지도록 비활성, Hide 클립 끝에 OnHideEvent
            EngineHost.RegisterPrefab("Prefabs/UI/EquipCard", () =>
            {
                var card = Make<EquipCard>();
                card.tag = "PopupStack";
                card.animator = card.gameObject.AddComponent<Animator>();
                OnClick(card.gameObject.AddComponent<Button>(), card, nameof(card.Touched));
                card.infoIconGameObject = ButtonTo(card.gameObject, "infoIcon", card, nameof(card.TouchedInfoButton)).gameObject;
                card.bugPanel = Child(card.gameObject, "bugPanel");
                ButtonTo(card.bugPanel, "bugChangeButton", card, nameof(card.TouchedBugChangeOptions));
                ButtonTo(card.bugPanel, "bugDisassemblyButton", card, nameof(card.TouchedBugDisassembly));
                card.gameObject.SetActive(false);
                return card.gameObject;
            });
            EngineHost.RegisterClipEvents("Hide", "OnHideEvent");
            EngineHost.RegisterPrefab("Prefabs/UI/EquipBookPanel", () =>
            {
                var panel = Make<EquipBookPanel>();
                panel.scrollRect = Scroll(panel);
                ButtonTo(panel.gameObject, "closeButton", panel, nameof(panel.Hide));
                return panel.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/EnchantConfirmPanel", () =>
            {
                var panel = Make<EnchantConfirmPanel>();
                var group = panel.gameObject.AddComponent<ToggleGroup>();
                panel.equipStateToggles = new List<Toggle>();
                for (int i = 0; i < 3; i++)
                {
                    var toggle = Child(panel.gameObject, "Toggle" + i, typeof(Toggle)).GetComponent<Toggle>();
                    Child(toggle.gameObject, "Label", typeof(Text));
                    toggle.group = group;
                    panel.equipStateToggles.Add(toggle);
                }
                panel.okButton = ButtonTo(panel.gameObject, "okButton", panel, nameof(panel.TouchedOkButton));
                ButtonTo(panel.gameObject, "cancelButton", panel, nameof(panel.TouchedCancelButton));
                return panel.gameObject;
            });
        }

        static partial void BuildEquips(Transform ui)
        {
            // 용사 목록 항목의 장비 슬롯 (장비 탭의 용사 목록에서 쓴다)
            var heroEquips = Resources.Load<GameObject>("Prefabs/UI/HeroListItem").GetComponent<HeroListItem>().equipGameObject.transform;
            foreach (var slot in new[] { "WpnEquip", "ArmEquip", "AccEquip" })
                if (heroEquips.Find(slot) == null)
                    Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/EquipIcon"), Child(heroEquips.gameObject, slot).transform).name = "EquipIcon";
            // 상단의 도감 버튼
            var top = ui.Find("TopPanel").GetComponent<TopPanel>();
            ButtonTo(top.gameObject, "EquipBookButton", top, nameof(top.TouchedEquipBookButton));
            // 장비 탭: 가방, 용사 장착, 마법부여, 장비/스킨/펫 상점
            var equipList = ui.Find("EquipList").gameObject;
            var manage = Panel<EquipManageList>(equipList.transform).GetComponent<EquipManageList>();
            manage.scrollRect = Scroll(manage);
            foreach (EquipManageList.EquipTypeButton.Type type in System.Enum.GetValues(typeof(EquipManageList.EquipTypeButton.Type)))
            {
                var button = Child(manage.gameObject, type + "Button", typeof(Button));
                Child(button, "Text", typeof(Text));
                Child(button, "Active", typeof(Image));
                manage.typeButtons.Add(new EquipManageList.EquipTypeButton { type = type, gameObject = button });
            }
            manage.noEquipPanel = Child(manage.gameObject, "NoEquipPanel", typeof(Text));
            var enchant = Panel<EnchantPanel>(equipList.transform).GetComponent<EnchantPanel>();
            ButtonTo(enchant.gameObject, "selectionEquipButton", enchant, nameof(enchant.TouchedSelectionEquipButton));
            for (int i = 0; i < 4; i++)
            {
                int index = i;
                enchant.optionTexts.Add(Child(enchant.gameObject, "Option" + i, typeof(RectTransform), typeof(Text), typeof(Button)).GetComponent<Text>());
                // 속성 정보: 누르면 마법부여 후보
                var info = Child(enchant.gameObject, "OptionInfo" + i, typeof(EventTrigger)).GetComponent<EventTrigger>();
                var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
                entry.callback.AddListener(data => enchant.TouchedOptionInfoButton(index));
                info.triggers.Add(entry);
                enchant.optionInfoTriggers.Add(info);
            }
            enchant.enchantButton = ButtonTo(enchant.gameObject, "enchantButton", enchant, nameof(enchant.TouchedEnchantButton));
            enchant.enchantButtonText = Child(enchant.enchantButton.gameObject, "Text", typeof(Text)).GetComponent<Text>();
            var heroList = Panel<EquipHeroList>(equipList.transform).GetComponent<EquipHeroList>();
            heroList.scrollRect = Scroll(heroList);
            // 용사 탭에서만 보이는 자동장착 버튼과 장비 세트 토글 (한 그룹)
            heroList.equipHeroOptions = Child(equipList, "EquipHeroOptions", typeof(ToggleGroup));
            heroList.equipHeroOptions.SetActive(false);
            heroList.autoEquipButton = Child(heroList.equipHeroOptions, "autoEquipButton", typeof(Button)).GetComponent<Button>();
            heroList.equipStateToggles = new List<Toggle>();
            for (int i = 0; i < 3; i++)
            {
                var toggle = Child(heroList.equipHeroOptions, "EquipState" + i, typeof(Toggle)).GetComponent<Toggle>();
                toggle.group = heroList.equipHeroOptions.GetComponent<ToggleGroup>();
                heroList.equipStateToggles.Add(toggle);
            }
            var store = Panel<EquipStoreList>(equipList.transform).GetComponent<EquipStoreList>();
            store.scrollRect = Scroll(store);
            store.refreshButton = NamedPriceButton(store.transform, "refreshButton");
            var skins = Panel<StoreSkinList>(equipList.transform).GetComponent<StoreSkinList>();
            skins.scrollRect = Scroll(skins);
            skins.refreshButton = NamedPriceButton(skins.transform, "refreshButton");
            var pets = Panel<StorePetList>(equipList.transform).GetComponent<StorePetList>();
            pets.scrollRect = Scroll(pets);
            pets.refreshButton = NamedPriceButton(pets.transform, "refreshButton");
            Tabs(equipList, manage.gameObject, heroList.gameObject, enchant.gameObject, store.gameObject, skins.gameObject, pets.gameObject);
            var equipTabs = equipList.GetComponent<EquipList>();
            equipTabs.tabs = equipList.GetComponent<TabManagement>().mainTabs;
            equipTabs.help = Child(equipList, "help", typeof(Button));
            OnClick(equipTabs.help.GetComponent<Button>(), equipTabs, nameof(equipTabs.TouchedHelp), equipTabs.help.transform);
            // 팝업: 슬롯의 장비 선택, 마법부여할 장비 선택 (뒤로 키로 닫힌다)
            var selection = Panel<EquipSelectionList>(ui).GetComponent<EquipSelectionList>();
            selection.tag = "PopupStack";
            selection.scrollRect = Scroll(selection);
            selection.noEquipPanel = Child(selection.gameObject, "NoEquipPanel", typeof(Text));
            ButtonTo(selection.gameObject, "closeButton", selection, nameof(selection.Hide));
            var enchantSelection = Panel<EnchantSelectionPanel>(ui).GetComponent<EnchantSelectionPanel>();
            enchantSelection.tag = "PopupStack";
            enchantSelection.scrollRect = Scroll(enchantSelection);
            ButtonTo(enchantSelection.gameObject, "closeButton", enchantSelection, nameof(enchantSelection.Hide));
        }

        /// <summary>A scroll view (room for about ten rows) with its content.</summary>
        static ScrollRect Scroll(Component owner)
        {
            var scroll = Child(owner.gameObject, "ScrollView", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(600, 1400);
            scroll.content = (RectTransform)Child(scroll.gameObject, "Content", typeof(RectTransform)).transform;
            return scroll;
        }

        /// <summary>An EventTrigger's pointer-down entry calling the target's method, as the prefab holds it.</summary>
        static void PointerDown(GameObject control, Component target, string method)
        {
            control.AddComponent<EventTrigger>();
            var entry = control.AddComponent<PrefabPointerDown>();
            entry.target = target;
            entry.method = method;
        }
    }

    /// <summary>An EventTrigger's pointer-down entry stored in a prefab (target and method), bound when the copy wakes, as Unity keeps persistent calls.</summary>
    public class PrefabPointerDown : MonoBehaviour
    {
        public Component target;
        public string method;

        void Awake()
        {
            var call = (UnityEngine.Events.UnityAction)System.Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), target, method);
            var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
            entry.callback.AddListener(data => call());
            GetComponent<EventTrigger>().triggers.Add(entry);
        }
    }
}
