// Stand-in for the hero tab's scene content (battle, rest and hire lists with the level-gap toggles and the refresh
// button) and the prefabs of the hero list item, the hero icon, the shared price button, the hero detail popup and the
// hero name input: named children and wiring (each pressed control's OnClick) the placeholders cannot know.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterHeroes()
        {
            // 가격 버튼 (용사 고용, 가방/상점 항목이 NestedInstance 로 쓴다)
            EngineHost.RegisterPrefab("Prefabs/UI/BuyButton", () =>
            {
                var buyButton = Make<BuyButton>();
                PriceButton(buyButton);
                return buyButton.gameObject;
            });
            // 용사 얼굴 (누르면 그 용사의 상세 정보)
            EngineHost.RegisterPrefab("Prefabs/UI/CreatureIcon", () =>
            {
                var icon = Make<CreatureIcon>();
                OnClick(icon.gameObject.AddComponent<Button>(), icon, nameof(icon.TouchedEvent));
                return icon.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/HeroListItem", () =>
            {
                var item = Make<HeroListItem>();
                // 줄을 누르면 상세 정보
                item.backgroundImage = ButtonTo(item.gameObject, "DetailButton", item, nameof(item.TouchedEvent)).image;
                Child(item.gameObject, "BuyButton", typeof(NestedInstance)).GetComponent<NestedInstance>().prefab = Resources.Load<GameObject>("Prefabs/UI/BuyButton");
                Child(item.gameObject, "CreatureIcon", typeof(NestedInstance)).GetComponent<NestedInstance>().prefab = Resources.Load<GameObject>("Prefabs/UI/CreatureIcon");
                item.selectionButton = ButtonTo(item.gameObject, "SelectionButton", item, nameof(item.TouchedSelectionButton));
                Child(item.selectionButton.gameObject, "Text", typeof(Text));
                // 능력치 올리기 버튼 둘: 가격, 수치, 골드가 모자랄 때의 어둡게
                item.levelUpButton = Child(item.gameObject, "LevelUpButton");
                var atk = ButtonTo(item.levelUpButton, "AtkStatButton", item, nameof(item.OnTouchedAtkStatButton)).gameObject;
                item.levelUpAtkPrice = Child(atk, "LevelUpAtkPrice", typeof(Text)).GetComponent<Text>();
                item.atkStat = Child(atk, "AtkStat", typeof(Text)).GetComponent<Text>();
                item.levelUpAtkDim = Child(atk, "Dim", typeof(Image)).GetComponent<Image>();
                var vit = ButtonTo(item.levelUpButton, "VitStatButton", item, nameof(item.OnTouchedVitStatButton)).gameObject;
                item.levelUpVitPrice = Child(vit, "LevelUpVitPrice", typeof(Text)).GetComponent<Text>();
                item.vitStat = Child(vit, "VitStat", typeof(Text)).GetComponent<Text>();
                item.levelUpVitDim = Child(vit, "Dim", typeof(Image)).GetComponent<Image>();
                return item.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/CreatureDetailPanel", () =>
            {
                var panel = Make<CreatureDetailPanel>();
                ButtonTo(panel.gameObject, "CloseButton", panel, nameof(panel.Hide));
                panel.heroNameButton = ButtonTo(panel.gameObject, "HeroNameButton", panel, nameof(panel.TouchedHeroNameButton)).gameObject;
                panel.moveButton = ButtonTo(panel.gameObject, "MoveButton", panel, nameof(panel.TouchedMoveButton));
                Child(panel.moveButton.gameObject, "Text", typeof(Text));
                panel.sellButton = ButtonTo(panel.gameObject, "SellButton", panel, nameof(panel.TouchedSellButton));
                // 같은 형의 필드가 여럿이라 자리표시가 하나로 겹치지 않게 따로 둔다
                panel.creatureIcon = Make<CreatureIcon>(panel.transform);
                panel.levelUpButton = NamedPriceButton(panel.transform, "levelUpButton");
                panel.gradeUpButton = NamedPriceButton(panel.transform, "gradeUpButton");
                panel.gradeUpButtonText = Child(panel.gradeUpButton.gameObject, "Text", typeof(Text)).GetComponent<Text>();
                // 장비 칸: 아이콘과 바꾸기 버튼
                panel.skinEquipIcon = EquipSlot(panel, "skin", nameof(panel.TouchedSkinButton), out panel.skinEquipButton);
                panel.petEquipIcon = EquipSlot(panel, "pet", nameof(panel.TouchedPetButton), out panel.petEquipButton);
                panel.wpnEquipIcon = EquipSlot(panel, "wpn", nameof(panel.TouchedWpnButton), out panel.wpnEquipButton);
                panel.armEquipIcon = EquipSlot(panel, "arm", nameof(panel.TouchedArmButton), out panel.armEquipButton);
                panel.accEquipIcon = EquipSlot(panel, "acc", nameof(panel.TouchedAccButton), out panel.accEquipButton);
                panel.skillItems = new List<SkillItem>();
                for (int i = 0; i < 4; i++)
                {
                    var skill = Make<SkillItem>(panel.transform);
                    skill.name = "SkillItem" + i;
                    skill.skillImage = ButtonTo(skill.gameObject, "SkillImage", skill, nameof(skill.TouchedIcon)).image;
                    skill.changeButton = NamedPriceButton(skill.transform, "changeButton");
                    panel.skillItems.Add(skill);
                }
                return panel.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/HeroNameInputPanel", () =>
            {
                var panel = Make<HeroNameInputPanel>();
                panel.userNameInputField = Field(panel.gameObject, "UserNameInputField");
                panel.userNameText = panel.userNameInputField.textComponent;
                ButtonTo(panel.gameObject, "StartButton", panel, nameof(panel.TouchedStart));
                ButtonTo(panel.gameObject, "CancelButton", panel, nameof(panel.TouchedCancelButton));
                return panel.gameObject;
            });
        }

        /// <summary>A price button of its own name, its pressed part wired as the BuyButton prefab's.</summary>
        static BuyButton NamedPriceButton(Transform parent, string name)
        {
            var buyButton = Make<BuyButton>(parent);
            buyButton.name = name;
            PriceButton(buyButton);
            return buyButton;
        }

        /// <summary>An equipment slot of the detail panel: its icon (a press shows the item or, empty, the choice) and its change button.</summary>
        static EquipIcon EquipSlot(CreatureDetailPanel panel, string slot, string method, out Button changeButton)
        {
            var icon = Make<EquipIcon>(panel.transform);
            icon.name = slot + "EquipIcon";
            OnClick(icon.gameObject.AddComponent<Button>(), icon, nameof(icon.TouchedEvent));
            changeButton = ButtonTo(panel.gameObject, slot + "EquipButton", panel, method);
            return icon;
        }

        static partial void BuildHeroes(Transform ui)
        {
            // 용사 탭: 원정, 휴식, 고용
            var heroList = ui.Find("HeroList").gameObject;
            var battle = Panel<HeroBattleList>(heroList.transform).GetComponent<HeroBattleList>();
            battle.scrollRect = battle.gameObject.AddComponent<ScrollRect>();
            battle.scrollRect.content = (RectTransform)Child(battle.gameObject, "Content", typeof(RectTransform)).transform;
            var gapGroup = battle.gameObject.AddComponent<ToggleGroup>();
            battle.gapToggles = new List<Toggle>();
            foreach (var gap in new[] { 1, 10, 100 })
            {
                var toggle = Child(battle.gameObject, "Gap" + gap, typeof(Toggle)).GetComponent<Toggle>();
                toggle.group = gapGroup;
                battle.gapToggles.Add(toggle);
            }
            var rest = Panel<HeroRestList>(heroList.transform);
            rest.AddComponent<ScrollRect>().content = (RectTransform)Child(rest, "Content", typeof(RectTransform)).transform;
            var store = Panel<HeroStoreList>(heroList.transform);
            store.AddComponent<ScrollRect>().content = (RectTransform)Child(store, "Content", typeof(RectTransform)).transform;
            // 갱신 버튼은 고용 목록 안에 (고용 탭이 열릴 때만 보인다)
            store.GetComponent<HeroStoreList>().refreshButton = NamedPriceButton(store.transform, "refreshButton");
            Tabs(heroList, battle.gameObject, rest, store);
            heroList.GetComponent<HeroList>().tabs = heroList.GetComponent<TabManagement>().mainTabs;
        }
    }
}
