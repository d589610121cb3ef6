// Stand-in for the equipment scene parts and prefabs (bag, hero equip list, stores, enchant, catalogue, materials,
// the equip slots of the hero list item): the named children and wiring the placeholders cannot know.
using System.Collections.Generic;
using UnityEngine;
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
                item.levelUpButton = Make<BuyButton>(item.transform);
                item.buyButton = Make<BuyButton>(item.transform);
                Child(item.gameObject, "EquipIcon", typeof(NestedInstance)).GetComponent<NestedInstance>().prefab = Resources.Load<GameObject>("Prefabs/UI/EquipIcon");
                return item.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/EquipBookPanel", () =>
            {
                var panel = Make<EquipBookPanel>();
                panel.scrollRect = Scroll(panel);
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
                return panel.gameObject;
            });
        }

        static partial void BuildEquips(Transform ui)
        {
            // 용사 목록 항목의 장비 슬롯 (장비 탭의 용사 목록에서 쓴다)
            var heroEquips = Resources.Load<GameObject>("Prefabs/UI/HeroListItem").GetComponent<HeroListItem>().equipGameObject.transform;
            foreach (var slot in new[] { "WpnEquip", "ArmEquip", "AccEquip" })
                if (heroEquips.Find(slot) == null)
                    Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/EquipIcon"), Child(heroEquips.gameObject, slot).transform);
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
            for (int i = 0; i < 4; i++)
            {
                enchant.optionTexts.Add(Child(enchant.gameObject, "Option" + i, typeof(RectTransform), typeof(Text), typeof(Button)).GetComponent<Text>());
                enchant.optionInfoTriggers.Add(Child(enchant.gameObject, "OptionInfo" + i, typeof(UnityEngine.EventSystems.EventTrigger)).GetComponent<UnityEngine.EventSystems.EventTrigger>());
            }
            var heroList = Panel<EquipHeroList>(equipList.transform).GetComponent<EquipHeroList>();
            heroList.scrollRect = Scroll(heroList);
            var store = Panel<EquipStoreList>(equipList.transform).GetComponent<EquipStoreList>();
            store.scrollRect = Scroll(store);
            store.refreshButton = Make<BuyButton>(store.transform);
            var skins = Panel<StoreSkinList>(equipList.transform).GetComponent<StoreSkinList>();
            skins.scrollRect = Scroll(skins);
            skins.refreshButton = Make<BuyButton>(skins.transform);
            var pets = Panel<StorePetList>(equipList.transform).GetComponent<StorePetList>();
            pets.scrollRect = Scroll(pets);
            pets.refreshButton = Make<BuyButton>(pets.transform);
            Tabs(equipList, manage.gameObject, heroList.gameObject, enchant.gameObject, store.gameObject, skins.gameObject, pets.gameObject);
            equipList.GetComponent<EquipList>().tabs = equipList.GetComponent<TabManagement>().mainTabs;
            var selection = Panel<EquipSelectionList>(ui).GetComponent<EquipSelectionList>();
            selection.scrollRect = Scroll(selection);
            selection.noEquipPanel = Child(selection.gameObject, "NoEquipPanel", typeof(Text));
            var enchantSelection = Panel<EnchantSelectionPanel>(ui).GetComponent<EnchantSelectionPanel>();
            enchantSelection.scrollRect = Scroll(enchantSelection);
        }

        /// <summary>A scroll view (room for about ten rows) with its content.</summary>
        static ScrollRect Scroll(Component owner)
        {
            var scroll = Child(owner.gameObject, "ScrollView", typeof(RectTransform), typeof(ScrollRect)).GetComponent<ScrollRect>();
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(600, 1400);
            scroll.content = (RectTransform)Child(scroll.gameObject, "Content", typeof(RectTransform)).transform;
            return scroll;
        }
    }
}
