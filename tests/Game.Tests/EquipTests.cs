// Equipment jobs (J11–J15): bag, stores, enchant, catalogue, materials, run through the game's own handlers.
using System.Linq;
using Datas;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class EquipTests
    {
        /// <summary>Opens the bottom equipment tab and its sub-tab (0 bag, 1 heroes, 2 enchant, 3 store, 4 skins, 5 pets).</summary>
        static EquipList OpenEquipTab(int sub)
        {
            SceneSingleton<BottomPanel>.Instance.GetComponent<TabManagement>().mainTabs[1].Activate();
            var equipList = EngineHost.FindActive<EquipList>();
            equipList.tabs[sub].Activate();
            GameRun.Do("wait 0.1");
            return equipList;
        }

        /// <summary>Presses OK on the open confirm dialog.</summary>
        static void Ok()
        {
            EngineHost.FindActive<MFMsgBox>().okButton.onClick.Invoke();
            GameRun.Do("wait 0.1");
        }

        static T Private<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
        }

        static EquipListItem Row(Equip equip)
        {
            return Object.FindObjectsOfType<EquipListItem>().First(i => i.equip == equip && i.gameObject.activeInHierarchy);
        }

        static Equip NewEquip(int grade, EquipBase.Type type, bool isOpen)
        {
            var equip = new Equip(EquipBase.GetRandomEquipBase(grade, type), 0, 0, "Test", isOpen);
            Player.main.AddEquip(equip);
            return equip;
        }

        /// <summary>An opened item of the type and grade that the hero can wear.</summary>
        static Equip NewEquipFor(Creature hero, int grade, EquipBase.Type type)
        {
            var equipBase = DataManager.Instance.equipBases.Values.First(b => b.type == type && (int)b.grade == grade && hero.creatureBase.equipGroupList.Contains(b.group));
            var equip = new Equip(equipBase, 0, 0, "Test", true);
            Player.main.AddEquip(equip);
            return equip;
        }

        // J11: equip, unequip and swap from the hero's slot and the selection list; auto-equip; presets
        [Fact]
        public void HeroSlotsEquipSwapAutoEquipAndPresets()
        {
            GameRun.Boot();
            var hero = Player.main.heroes[0];
            var other = Player.main.heroes[1];
            var low = NewEquipFor(hero, 3, EquipBase.Type.Arm);
            var high = NewEquipFor(other, 4, EquipBase.Type.Arm);
            other.EquipChange(high, EquipBase.Type.Arm);
            var heroList = OpenEquipTab(1).GetComponentInChildren<EquipHeroList>();

            System.Action openArmSlot = () => Private<EquipIcon>(Object.FindObjectsOfType<HeroListItem>()
                .First(i => Private<Creature>(i, "creature") == hero && i.gameObject.activeInHierarchy), "armEquipIcon").TouchedEvent();
            openArmSlot();
            Row(low).TouchedEquipButton();
            Assert.Same(low, hero.equipDictionarys[EquipBase.Type.Arm]);
            openArmSlot();
            Row(low).TouchedEquipButton();
            Assert.Null(hero.equipDictionarys[EquipBase.Type.Arm]);
            openArmSlot();
            Row(high).TouchedEquipButton();
            Ok();
            Assert.Same(high, hero.equipDictionarys[EquipBase.Type.Arm]);
            Assert.Null(other.equipDictionarys[EquipBase.Type.Arm]);

            heroList.equipStateToggles[1].isOn = true;
            Assert.Null(hero.equipDictionarys[EquipBase.Type.Arm]);
            heroList.autoEquipButton.onClick.Invoke();
            Ok();
            Assert.NotNull(hero.equipDictionarys[EquipBase.Type.Arm]);
            heroList.equipStateToggles[0].isOn = true;
            Assert.Same(high, hero.equipDictionarys[EquipBase.Type.Arm]);
        }

        // J13: pick an item and an option, re-roll it (material paid), accept a result in the confirm panel (option changed, saved)
        [Fact]
        public void EnchantRerollsAnOption()
        {
            GameRun.Boot();
            var equip = NewEquip(4, EquipBase.Type.Arm, true);
            var panel = OpenEquipTab(2).GetComponentInChildren<EnchantPanel>();
            var material = equip.GetEnchantMaterial().GetFullCode();
            Player.main.AddMaterial(material, 100, "Test");

            panel.TouchedSelectionEquipButton();
            Row(equip).TouchedEquipButton();
            Assert.False(EngineHost.FindActive<EnchantSelectionPanel>());
            panel.TouchedOptionButton(1);
            panel.TouchedEnchantButton();
            Ok();
            GameRun.RunUntil(() => EngineHost.FindActive<EnchantConfirmPanel>() != null, 20);
            Assert.True(Player.main.GetMaterial(material) < 100);

            var confirm = EngineHost.FindActive<EnchantConfirmPanel>();
            confirm.equipStateToggles[1].isOn = true;
            string chosen = confirm.equipStateToggles[1].GetComponentInChildren<Text>().text;
            var saved = DataManager.Instance.serverSaveDateTime;
            confirm.TouchedOkButton();
            Ok();
            Assert.Equal(1, (int)equip.enchantIndex);
            Assert.StartsWith(chosen, panel.optionTexts[1].text);
            GameRun.RunUntil(() => DataManager.Instance.serverSaveDateTime > saved, 20);
        }

        // J12: the equipment, skin and pet stores list their items, buy one (paid, added) and refresh (confirmed, paid)
        [Fact]
        public void StoresListBuyAndRefresh()
        {
            GameRun.Boot();
            Player.main.topClearStage = 500;
            foreach (var type in new[] { Jewel.Type.Gold, Jewel.Type.Diamond, Jewel.Type.SkyStone, Jewel.Type.WpnStone, Jewel.Type.ArmStone, Jewel.Type.AccStone })
                Player.main.AddJewel(1e7, type);
            foreach (var (tab, stock) in new[] { (3, Player.main.equipsInStore), (4, Player.main.skinsInStore), (5, Player.main.petsInStore) })
            {
                var list = OpenEquipTab(tab).tabs[tab].targetContent.GetComponent<EquipDynamicList>();
                var sold = stock[0];
                int owned = Player.main.equips.Count + Player.main.petPieces.Count;
                var price = Row(sold).buyButton.upgradeBase;
                double paid = Player.main.GetJewel(price.jewelType);
                Row(sold).buyButton.OnTouched();
                Ok();
                Assert.DoesNotContain(sold, stock);
                Assert.True(Player.main.GetJewel(price.jewelType) < paid);
                Assert.Equal(owned + 1, Player.main.equips.Count + Player.main.petPieces.Count);

                var before = stock.ToList();
                double diamonds = Player.main.GetJewel(Jewel.Type.Diamond);
                ((BuyButton)list.GetType().GetField("refreshButton").GetValue(list)).OnTouched();
                Ok();
                GameRun.RunUntil(() => !stock.SequenceEqual(before), 20);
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
            Player.main.AddJewel(1e7, Jewel.Type.Diamond);
            Player.main.AddJewel(1e7, Jewel.Type.SkyStone);
            OpenEquipTab(5);
            var pet = Player.main.petsInStore[0].equipBase;
            var levelUp = pet.levelUpUpgradeBase;
            Player.main.petPieces[pet.GetPetCode()] = (int)levelUp.GetLvUpPrice(0, (int)(double)levelUp.maxLevel);

            Row(Player.main.petsInStore[0]).buyButton.OnTouched();
            Ok();
            Assert.True(Player.main.GetPetPiece(pet.GetPetCode()) > (int)levelUp.GetLvUpPrice(0, (int)(double)levelUp.maxLevel));
        }

        // J14: the catalogue shows every item of grade 3 and up, coloured by grade; a held icon shows its item
        [Fact]
        public void CatalogueShowsItemsByGrade()
        {
            GameRun.Boot();
            GameRun.Do("tap TopPanel.TouchedEquipBookButton");
            var icons = EngineHost.FindActive<EquipBookPanel>().GetComponentsInChildren<EquipIconSimple>();
            Assert.Equal(DataManager.Instance.equipBases.Values.Count(b => b.grade >= 3), icons.Length);
            Assert.All(icons, i => Assert.Equal(ResourceManager.Instance.gradeColors[(int)i.equip.equipBase.grade], i.backImage.color));

            icons[0].OnPointerDown(null);
            System.Threading.Thread.Sleep(150);
            Assert.Contains(icons[0].equip.equipBase.name, GameRun.Do("wait 0.1", "screen SimpleInfoPopup"));
        }

        // J15: merge 5 grade-3 into a grade-4, 30 grade-4 into a grade-5, exchange 5 grade-5 for 4 others; refused when too few
        [Fact]
        public void MaterialsMergeAndExchange()
        {
            GameRun.Boot();
            SceneSingleton<BottomPanel>.Instance.GetComponent<TabManagement>().mainTabs[5].Activate();
            var item = Object.FindObjectsOfType<MaterialListItem>().First(i => i.title.text == Datas.Material.GetName("01"));
            System.Func<int, int> count = grade => Player.main.GetMaterial(Datas.Material.GetFullCode("01", grade));

            Player.main.AddMaterial(Datas.Material.GetFullCode("01", 3), 5, "Test");
            item.TouchedUpgradeButton(0);
            Assert.Equal((0, 1), (count(3), count(4)));
            item.TouchedUpgradeButton(0);
            Assert.Equal((0, 1), (count(3), count(4)));

            Player.main.AddMaterial(Datas.Material.GetFullCode("01", 4), 29, "Test");
            item.TouchedUpgradeButton(1);
            Assert.Equal((0, 1), (count(4), count(5)));

            Player.main.AddMaterial(Datas.Material.GetFullCode("01", 5), 4, "Test");
            item.TouchedUpgradeButton(2);
            Ok();
            Assert.Equal(0, count(5));
            Assert.Equal(4, Enumerable.Range(2, 14).Sum(c => Player.main.GetMaterial(Datas.Material.GetFullCode(c.ToString("00"), 5))));
        }

        // J11: open a new item from the bag, level it up, grade it up (saved to the server first), disassemble it
        [Fact]
        public void BagOpensLevelsUpGradesUpAndDisassembles()
        {
            GameRun.Boot();
            var equip = NewEquip(4, EquipBase.Type.Arm, false);
            OpenEquipTab(0);

            Row(equip).TouchedEquipButton();
            EngineHost.FindActive<EquipCard>().Touched();
            Assert.True(equip.isOpen);

            var manage = EngineHost.FindActive<EquipManageList>();
            manage.SelectTypeButton(manage.typeButtons.First(b => b.type == EquipManageList.EquipTypeButton.Type.Arm));
            Player.main.AddJewel(1e6, Jewel.Type.EquipPiece);
            Player.main.AddJewel(1e6, Jewel.Type.ArmStone);
            double pieces = Player.main.GetJewel(Jewel.Type.EquipPiece);
            Row(equip).levelUpButton.OnTouched();
            Assert.Equal(1, (int)equip.level);
            Assert.True(Player.main.GetJewel(Jewel.Type.EquipPiece) < pieces);

            while (!equip.IsMaxLevel())
                Row(equip).levelUpButton.OnTouched();
            double stones = Player.main.GetJewel(Jewel.Type.ArmStone);
            Row(equip).levelUpButton.OnTouched();
            Ok();
            GameRun.RunUntil(() => (int)equip.equipBase.grade == 5, 20);
            Assert.True(Player.main.GetJewel(Jewel.Type.ArmStone) < stones);

            pieces = Player.main.GetJewel(Jewel.Type.EquipPiece);
            Row(equip).DownDisassemblyEvent();
            GameRun.Do("wait 3");
            Assert.DoesNotContain(equip, Player.main.equips);
            Assert.True(Player.main.GetJewel(Jewel.Type.EquipPiece) > pieces);
        }
    }
}
