// Equipment jobs (J11–J15): bag, hero slots and presets, stores, enchant, catalogue, materials, played through the host's commands.
using System.Linq;
using Datas;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class EquipTests
    {
        /// <summary>Opens the bottom equipment tab and one of its sub-tabs by its tab's name.</summary>
        static void OpenEquipTab(string tab)
        {
            GameRun.Do("click EquipListTab", "click " + tab);
        }

        static EquipListItem Row(Equip equip)
        {
            return Object.FindObjectsOfType<EquipListItem>().First(i => i.equip == equip && i.gameObject.activeInHierarchy);
        }

        static string PathOf(Transform transform)
        {
            return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
        }

        /// <summary>
        /// Presses that control of a row as a player picks it: `click name n` (or a `hold` that long), n its place among the
        /// active, interactable controls of that name in screen order (hierarchy order).
        /// </summary>
        internal static string Press(Component control, string name, string hold = null)
        {
            var shown = EngineHost.AllObjects.Where(o => o.transform.parent == null).SelectMany(o => o.GetComponentsInChildren<Transform>(true))
                .Select(t => t.gameObject).Where(o => o.activeInHierarchy && ("/" + PathOf(o.transform)).EndsWith("/" + name)
                    && o.GetComponents<Selectable>().All(s => s.IsInteractable())).ToList();
            return GameRun.Do((hold == null ? "click " + name : "hold " + name + " " + hold) + " " + (shown.IndexOf(control.gameObject) + 1));
        }

        /// <summary>The bought items in the bag (drops of the running expedition left out).</summary>
        static System.Collections.Generic.List<Equip> Bought()
        {
            return Player.main.equips.Where(e => e.log == "Store").ToList();
        }

        /// <summary>Opens the store row of the item (its card shows it), then buys it with OK; returns what the bag got.</summary>
        static Equip Buy(Equip sold)
        {
            Press(Row(sold).equipButton, "equipButton");
            GameRun.RunUntil(() => sold.isOpen, 10);
            var owned = Bought();
            Press(Row(sold).buyButton.button, "buyButton/button");
            GameRun.Do("click OkButton");
            return Bought().Except(owned).SingleOrDefault();
        }

        /// <summary>Buys armour of that grade from the equipment store and opens it in the bag (armour fits every hero).</summary>
        static Equip BuyArmour(int grade)
        {
            OpenEquipTab("EquipStoreListTab");
            var equip = Buy(Player.main.equipsInStore.First(e => e.equipBase.type == EquipBase.Type.Arm && (int)e.equipBase.grade == grade));
            GameRun.Do("click EquipManageListTab");
            Press(Row(equip).equipButton, "equipButton");
            GameRun.RunUntil(() => equip.isOpen, 10);
            GameRun.Do("wait 1");
            return equip;
        }

        static void Give(params Jewel.Type[] types)
        {
            foreach (var type in types)
                Player.main.AddJewel(1e7, type);
        }

        // J11: equip, unequip and swap from the hero's slot and the selection list; back key; presets and auto-equip
        [Fact]
        public void HeroSlotsEquipSwapAutoEquipAndPresets()
        {
            GameRun.Boot();
            Give(Jewel.Type.ArmStone);
            var low = BuyArmour(2);
            var high = BuyArmour(3);
            GameRun.Do("click EquipHeroListTab");

            GameRun.Do("click ArmEquip/EquipIcon 1");
            Press(Row(low).equipButton, "equipButton");
            var hero = Player.main.heroes.Single(h => h.equipDictionarys[EquipBase.Type.Arm] == low);
            var other = Player.main.GetHeroes(Creature.Type.Battle).Single(h => h != hero);
            Assert.Null(EngineHost.FindActive<EquipSelectionList>());
            GameRun.Do("click ArmEquip/EquipIcon 1");
            Press(Row(low).equipButton, "equipButton");
            Assert.Null(hero.equipDictionarys[EquipBase.Type.Arm]);
            GameRun.Do("click ArmEquip/EquipIcon 2");
            Press(Row(high).equipButton, "equipButton");
            Assert.Same(high, other.equipDictionarys[EquipBase.Type.Arm]);
            GameRun.Do("click ArmEquip/EquipIcon 1");
            Press(Row(high).equipButton, "equipButton");
            GameRun.Do("click OkButton");
            Assert.Same(high, hero.equipDictionarys[EquipBase.Type.Arm]);
            Assert.Null(other.equipDictionarys[EquipBase.Type.Arm]);

            // 뒤로 키: 장착중 카드, 그 다음 선택 목록
            GameRun.Do("click ArmEquip/EquipIcon 1");
            Assert.Contains(high.equipBase.name, GameRun.Do("screen EquipCard"));
            GameRun.Do("key Escape", "wait 1");
            Assert.Null(EngineHost.FindActive<EquipCard>());
            Assert.NotNull(EngineHost.FindActive<EquipSelectionList>());
            GameRun.Do("key Escape");
            Assert.Null(EngineHost.FindActive<EquipSelectionList>());
            Assert.Null(EngineHost.FindActive<MFMsgBox>());

            GameRun.Do("click EquipState1");
            Assert.Null(hero.equipDictionarys[EquipBase.Type.Arm]);
            GameRun.Do("click autoEquipButton", "click OkButton");
            Assert.NotNull(hero.equipDictionarys[EquipBase.Type.Arm]);
            GameRun.Do("click EquipState0");
            Assert.Same(high, hero.equipDictionarys[EquipBase.Type.Arm]);
        }

        // J11: a bought item opens in the bag (its card), levels up, grades up (saved to the server first) and is disassembled by a long press
        [Fact]
        public void BagOpensLevelsUpGradesUpAndDisassembles()
        {
            GameRun.Boot();
            Give(Jewel.Type.ArmStone, Jewel.Type.EquipPiece);
            OpenEquipTab("EquipStoreListTab");
            var equip = Buy(Player.main.equipsInStore.First(e => e.equipBase.type == EquipBase.Type.Arm && (int)e.equipBase.grade == 4));
            GameRun.Do("click EquipManageListTab");
            Assert.False(equip.isOpen);
            Press(Row(equip).equipButton, "equipButton");
            Assert.True(equip.isOpen);
            Assert.Contains(equip.equipBase.name, GameRun.Do("screen EquipCard"));

            GameRun.Do("click ArmButton");
            double pieces = Player.main.GetJewel(Jewel.Type.EquipPiece);
            Press(Row(equip).levelUpButton.button, "levelUpButton/button");
            Assert.Equal(1, (int)equip.level);
            Assert.True(Player.main.GetJewel(Jewel.Type.EquipPiece) < pieces);

            while (!equip.IsMaxLevel())
                Press(Row(equip).levelUpButton.button, "levelUpButton/button");
            double stones = Player.main.GetJewel(Jewel.Type.ArmStone);
            Press(Row(equip).levelUpButton.button, "levelUpButton/button");
            GameRun.Do("click OkButton");
            GameRun.RunUntil(() => (int)equip.equipBase.grade == 5, 20);
            Assert.True(Player.main.GetJewel(Jewel.Type.ArmStone) < stones);

            pieces = Player.main.GetJewel(Jewel.Type.EquipPiece);
            Press(Row(equip).disassemblyButton, "disassemblyButton");
            Assert.Contains(equip, Player.main.equips);
            Press(Row(equip).disassemblyButton, "disassemblyButton", "2");
            GameRun.RunUntil(() => !Player.main.equips.Contains(equip), 5);
            Assert.True(Player.main.GetJewel(Jewel.Type.EquipPiece) > pieces);
        }

        // J13: pick an item (Escape closes the choice), pick an option, re-roll it (material paid), accept a result in the confirm panel (option changed, saved)
        [Fact]
        public void EnchantRerollsAnOption()
        {
            GameRun.Boot();
            Give(Jewel.Type.ArmStone);
            var equip = BuyArmour(4);
            var material = equip.GetEnchantMaterial().GetFullCode();
            Player.main.AddMaterial(material, 100, "Test");
            GameRun.Do("click EnchantPanelTab", "click selectionEquipButton", "wait 1", "key Escape");
            Assert.Null(EngineHost.FindActive<EnchantSelectionPanel>());

            GameRun.Do("click selectionEquipButton");
            Press(Row(equip).equipButton, "equipButton");
            Assert.Null(EngineHost.FindActive<EnchantSelectionPanel>());
            GameRun.Do("click Option1", "click enchantButton", "click OkButton");
            GameRun.RunUntil(() => EngineHost.FindActive<EnchantConfirmPanel>() != null, 20);
            Assert.True(Player.main.GetMaterial(material) < 100);

            GameRun.Do("click Toggle1");
            string chosen = EngineHost.FindActive<EnchantConfirmPanel>().equipStateToggles[1].GetComponentInChildren<Text>().text;
            var saved = DataManager.Instance.serverSaveDateTime;
            GameRun.Do("click okButton", "click OkButton");
            Assert.Equal(1, (int)equip.enchantIndex);
            Assert.StartsWith(chosen, EngineHost.FindActive<EnchantPanel>().optionTexts[1].text);
            GameRun.RunUntil(() => DataManager.Instance.serverSaveDateTime > saved, 20);
        }

        // J12: the equipment, skin and pet stores list their items, open and buy one (paid, added) and refresh (confirmed, paid)
        [Fact]
        public void StoresListBuyAndRefresh()
        {
            GameRun.Boot();
            Player.main.topClearStage = 500;
            Give(Jewel.Type.Gold, Jewel.Type.Diamond, Jewel.Type.SkyStone, Jewel.Type.WpnStone, Jewel.Type.ArmStone, Jewel.Type.AccStone);
            foreach (var (tab, stock) in new[] { ("EquipStoreListTab", Player.main.equipsInStore), ("StoreSkinListTab", Player.main.skinsInStore), ("StorePetListTab", Player.main.petsInStore) })
            {
                OpenEquipTab(tab);
                var sold = stock[0];
                int owned = Bought().Count + Player.main.petPieces.Count;
                var price = Row(sold).buyButton.upgradeBase;
                double paid = Player.main.GetJewel(price.jewelType);
                Buy(sold);
                Assert.DoesNotContain(sold, stock);
                Assert.True(Player.main.GetJewel(price.jewelType) < paid);
                Assert.Equal(owned + 1, Bought().Count + Player.main.petPieces.Count);

                var before = stock.ToList();
                double diamonds = Player.main.GetJewel(Jewel.Type.Diamond);
                GameRun.Do("click refreshButton/button", "click OkButton");
                GameRun.RunUntil(() => !stock.SequenceEqual(before), 20);
                GameRun.Do("wait 1");
                Assert.True(Player.main.GetJewel(Jewel.Type.Diamond) < diamonds);
                Assert.Equal(stock.Count, Object.FindObjectsOfType<EquipListItem>().Count(i => i.gameObject.activeInHierarchy && stock.Contains(i.equip)));
            }
        }

        // J12 rule: a pet not yet got needs the pieces to get it as well as those to level it up, so the store still sells them
        [Fact]
        public void PetStoreCountsTheGetPriceOfAPetNotYetGot()
        {
            GameRun.Boot();
            Player.main.topClearStage = 500;
            Give(Jewel.Type.Diamond, Jewel.Type.SkyStone);
            OpenEquipTab("StorePetListTab");
            var pet = Player.main.petsInStore[0].equipBase;
            var levelUp = pet.levelUpUpgradeBase;
            Player.main.petPieces[pet.GetPetCode()] = (int)levelUp.GetLvUpPrice(0, (int)(double)levelUp.maxLevel);

            Buy(Player.main.petsInStore[0]);
            Assert.True(Player.main.GetPetPiece(pet.GetPetCode()) > (int)levelUp.GetLvUpPrice(0, (int)(double)levelUp.maxLevel));
        }

        // J14: the catalogue shows every item of grade 3 and up, coloured by grade; a long press on an icon shows its item; close
        [Fact]
        public void CatalogueShowsItemsByGrade()
        {
            GameRun.Boot();
            GameRun.Do("click EquipBookButton");
            var icons = EngineHost.FindActive<EquipBookPanel>().GetComponentsInChildren<EquipIconSimple>();
            Assert.Equal(DataManager.Instance.equipBases.Values.Count(b => b.grade >= 3), icons.Length);
            Assert.All(icons, i => Assert.Equal(ResourceManager.Instance.gradeColors[(int)i.equip.equipBase.grade], i.backImage.color));

            GameRun.Do("hold EquipIconSimple(Clone) 0.3 2");
            Assert.Contains(icons[1].equip.equipBase.name, GameRun.Do("screen SimpleInfoPopup"));
            GameRun.Do("wait 1", "click closeButton");
            Assert.Null(EngineHost.FindActive<EquipBookPanel>());
        }

        // J15: merge 5 grade-3 into a grade-4, 30 grade-4 into a grade-5, exchange 5 grade-5 for 4 others; refused when too few
        [Fact]
        public void MaterialsMergeAndExchange()
        {
            GameRun.Boot();
            GameRun.Do("click StoreListTab");
            var item = Object.FindObjectsOfType<MaterialListItem>().First(i => i.title.text == Datas.Material.GetName("01"));
            System.Func<int, int> count = grade => Player.main.GetMaterial(Datas.Material.GetFullCode("01", grade));

            Player.main.AddMaterial(Datas.Material.GetFullCode("01", 3), 5, "Test");
            Press(item.buttons[0], "MergeButton");
            Assert.Equal((0, 1), (count(3), count(4)));
            Press(item.buttons[0], "MergeButton");
            Assert.Equal((0, 1), (count(3), count(4)));

            Player.main.AddMaterial(Datas.Material.GetFullCode("01", 4), 29, "Test");
            Press(item.buttons[1], "MergeButton");
            Assert.Equal((0, 1), (count(4), count(5)));

            Player.main.AddMaterial(Datas.Material.GetFullCode("01", 5), 4, "Test");
            Press(item.buttons[2], "ExchangeButton");
            GameRun.Do("click OkButton");
            Assert.Equal(0, count(5));
            Assert.Equal(4, Enumerable.Range(2, 14).Sum(c => Player.main.GetMaterial(Datas.Material.GetFullCode(c.ToString("00"), 5))));
        }
    }
}
