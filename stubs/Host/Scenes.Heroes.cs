// Stand-in for the hero tab's scene content (battle, rest and hire lists with the level-gap toggles and the refresh
// button) and the prefabs of the hero list item, the hero detail popup and the hero name input: named children and
// wiring the placeholders cannot know.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterHeroes()
        {
            EngineHost.RegisterPrefab("Prefabs/UI/HeroListItem", () =>
            {
                var item = Make<HeroListItem>();
                Child(item.gameObject, "BuyButton", typeof(NestedInstance)).GetComponent<NestedInstance>().prefab = Resources.Load<GameObject>("Prefabs/UI/BuyButton");
                Child(item.gameObject, "CreatureIcon", typeof(NestedInstance)).GetComponent<NestedInstance>().prefab = Resources.Load<GameObject>("Prefabs/UI/CreatureIcon");
                item.selectionButton = Child(item.gameObject, "SelectionButton", typeof(Image), typeof(Button)).GetComponent<Button>();
                Child(item.selectionButton.gameObject, "Text", typeof(Text));
                // 능력치 올리기 가격과 수치는 레벨업 버튼 묶음 안에
                item.levelUpButton = Child(item.gameObject, "LevelUpButton");
                item.levelUpAtkPrice = Child(item.levelUpButton, "LevelUpAtkPrice", typeof(Text)).GetComponent<Text>();
                item.levelUpVitPrice = Child(item.levelUpButton, "LevelUpVitPrice", typeof(Text)).GetComponent<Text>();
                item.atkStat = Child(item.levelUpButton, "AtkStat", typeof(Text)).GetComponent<Text>();
                item.vitStat = Child(item.levelUpButton, "VitStat", typeof(Text)).GetComponent<Text>();
                return item.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/CreatureDetailPanel", () =>
            {
                var panel = Make<CreatureDetailPanel>();
                panel.moveButton = Child(panel.gameObject, "MoveButton", typeof(Button)).GetComponent<Button>();
                Child(panel.moveButton.gameObject, "Text", typeof(Text));
                // 같은 형의 필드가 여럿이라 자리표시가 하나로 겹치지 않게 따로 둔다
                panel.creatureIcon = Make<CreatureIcon>(panel.transform);
                panel.levelUpButton = Make<BuyButton>(panel.transform);
                panel.gradeUpButton = Make<BuyButton>(panel.transform);
                panel.skinEquipIcon = Make<EquipIcon>(panel.transform);
                panel.petEquipIcon = Make<EquipIcon>(panel.transform);
                panel.wpnEquipIcon = Make<EquipIcon>(panel.transform);
                panel.armEquipIcon = Make<EquipIcon>(panel.transform);
                panel.accEquipIcon = Make<EquipIcon>(panel.transform);
                panel.skillItems = new List<SkillItem>();
                for (int i = 0; i < 4; i++)
                {
                    var skill = Make<SkillItem>(panel.transform);
                    skill.changeButton = Make<BuyButton>(skill.transform);
                    panel.skillItems.Add(skill);
                }
                return panel.gameObject;
            });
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
            store.GetComponent<HeroStoreList>().refreshButton = Make<BuyButton>(heroList.transform);
            Tabs(heroList, battle.gameObject, rest, store);
            heroList.GetComponent<HeroList>().tabs = heroList.GetComponent<TabManagement>().mainTabs;
        }
    }
}
