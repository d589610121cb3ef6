/*
 * Holds equipment templates in the shared DataManager.equipBases dictionary and provides lookups,
 * filtered searches and random picks over that table. Each template is keyed by a code built from
 * its type, group, line and grade. Every static finder reads that dictionary, so SetBases must
 * fill it before any lookup. Random drops first roll a grade with GetRandomGrade, then a
 * GetRandomEquipBase overload filters by type, grade and the groups a hero can equip, and picks
 * one match uniformly. Instance helpers derive the upgrade tables, pet piece costs, display text
 * and a hash key from a template's fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;

namespace Datas
{
    [Serializable]
    public class EquipBase : Ability
    {
        /// <summary>
        /// Groups are matched against CreatureBase.equipGroupList, so a hero can use a base only
        /// when its group is in that list.
        /// </summary>
        public enum Group
        {
            All, LongSwd, GreatSwd, Axe, Dagger, Bow, Wand, Staff, Crusader, Knight, Berserker, Thief, Hunter, Healer, Wizard, Shaman
        }
        public enum Type
        {
            Skin, Wpn, Arm, Acc, Pet
        }
        public ObscuredString name;
        public Type type;
        public Group group;
        /// <summary>
        /// Variant within a group; it is part of the lookup code, it is the whole pet code for
        /// pets, and it is appended to the group for skin codes.
        /// </summary>
        public ObscuredString line;
        public ObscuredFloat range;
        public ObscuredFloat weight;
        public ObscuredInt grade;
        public ObscuredInt material;
        /// <summary>
        /// Option keys for the four option slots; GetOptionKey maps index 0 to 3 onto op1 to op4,
        /// and the key "rand" is shown as a random attribute in GetDescription.
        /// </summary>
        public ObscuredString op1;
        public ObscuredString op2;
        public ObscuredString op3;
        public ObscuredString op4;
        /// <summary>
        /// Option values paired with op1 to op4; GetOptionValue treats a value of exactly 0 as "not
        /// set" and returns the caller's default instead.
        /// </summary>
        public ObscuredDouble v1;
        public ObscuredDouble v2;
        public ObscuredDouble v3;
        public ObscuredDouble v4;
        /// <summary>
        /// Index of the first option listed under the second header in GetDescription; 0 or less
        /// means no headers are written.
        /// </summary>
        public ObscuredInt passive;
        /// <summary>
        /// Cached on first successful access. Skins and pets share one table each, while other
        /// types pick a table by grade, so grade 3 uses "EquipLevelUp3". If GetBase returns null,
        /// the lookup repeats on the next access. A grade changed after the first access does not
        /// refresh the cache.
        /// </summary>
        public UpgradeBase levelUpUpgradeBase
        {
            get
            {
                if (_levelUpUpgradeBase == null)
                {
                    if (type == Type.Skin)
                    {
                        _levelUpUpgradeBase = UpgradeBase.GetBase("EquipSkinLevelUp");
                    }
                    else if (type == Type.Pet)
                    {
                        _levelUpUpgradeBase = UpgradeBase.GetBase("EquipPetLevelUp");
                    }
                    else
                    {
                        _levelUpUpgradeBase = UpgradeBase.GetBase("EquipLevelUp" + grade);
                    }
                }
                return _levelUpUpgradeBase;
            }
        }
        private UpgradeBase _levelUpUpgradeBase = null;
        /// <summary>
        /// Same caching and key rules as levelUpUpgradeBase, with the buy tables: "EquipSkinBuy",
        /// "EquipPetBuy" or "EquipBuy" plus the grade.
        /// </summary>
        public UpgradeBase buyUpgradeBase
        {
            get
            {
                if (_buyUpgradeBase == null)
                {
                    if (type == Type.Skin)
                    {
                        _buyUpgradeBase = UpgradeBase.GetBase("EquipSkinBuy");
                    }
                    else if (type == Type.Pet)
                    {
                        _buyUpgradeBase = UpgradeBase.GetBase("EquipPetBuy");
                    }
                    else
                    {
                        _buyUpgradeBase = UpgradeBase.GetBase("EquipBuy" + grade);
                    }
                }
                return _buyUpgradeBase;
            }
        }
        private UpgradeBase _buyUpgradeBase = null;

        /// <summary>
        /// Localizes each name before storing it. The dictionary indexer overwrites silently, so
        /// when two bases produce the same GetCode the later one in the array wins.
        /// </summary>
        public static void SetBases(EquipBase[] bases)
        {
            foreach (EquipBase equipBase in bases)
            {
                equipBase.name = Localization.Format((string)equipBase.name);
                string key = equipBase.GetCode();
                Singleton<DataManager>.Instance.equipBases[key] = equipBase;
            }
        }

        /// <summary>
        /// Returns null and logs an error on a missing code, so callers must handle null.
        /// </summary>
        public static EquipBase GetBase(string code)
        {
            if (Singleton<DataManager>.Instance.equipBases.ContainsKey(code))
            {
                return Singleton<DataManager>.Instance.equipBases[code];
            }
            else
            {
                UnityEngine.Debug.LogError("Not Found Code(" + code + ")");
                return null;
            }
        }

        /// <summary>
        /// Keeps bases of the given type and exact grade whose group the hero's creature base lists
        /// as equippable. An empty line means any line; otherwise the line must match exactly.
        /// </summary>
        public static List<EquipBase> Find(Type type, string heroCode, int grade, string line = "")
        {
            List<EquipBase> bases = new List<EquipBase>();
            CreatureBase creatureBase = CreatureBase.GetBase(heroCode);
            foreach (EquipBase equipBase in Singleton<DataManager>.Instance.equipBases.Values)
            {
                if (equipBase.type == type && (int)equipBase.grade == grade && creatureBase.equipGroupList.Contains(equipBase.group))
                {
                    if (line != string.Empty && equipBase.line != (ObscuredString)line)
                    {
                        continue;
                    }
                    bases.Add(equipBase);
                }
            }
            return bases;
        }

        public static List<EquipBase> Find(Type type, int grade)
        {
            List<EquipBase> bases = new List<EquipBase>();
            foreach (EquipBase equipBase in Singleton<DataManager>.Instance.equipBases.Values)
            {
                if (equipBase.type == type && (int)equipBase.grade == grade)
                {
                    bases.Add(equipBase);
                }
            }
            return bases;
        }

        /// <summary>
        /// Rolls a grade as a chain of nested chances, where each tier is tried only after the
        /// previous one succeeds. If the first roll fails the result is 0. With the default
        /// firstChance of 1 that roll always passes, since Random.value never exceeds 1. For
        /// example, with stage 100, magicChance 0.5 and no servant, the tier chances are 0.375,
        /// 0.1265, about 0.0335 and about 0.00315. A servant scales each tier after the first by
        /// about 0.2.
        /// </summary>
        public static int GetRandomGrade(int stage, double magicChance, double firstChance = 1, bool isServant = false)
        {
            int newGrade = 0;
            double seed = firstChance;
            double lowSeedValue = 1;
            if (isServant)
            {
                lowSeedValue = 0.2f;
            }
            if (UnityEngine.Random.value <= seed)
            {
                newGrade = 2;
                seed = lowSeedValue * (0.15 + 0.001 * stage) * (1 + magicChance);
                GameManager.DebugLog("GetRandomEquipBase G3 seed:" + seed);
                if (UnityEngine.Random.value <= seed)
                {
                    newGrade = 3;
                    seed = lowSeedValue * (0.1 + 0.0001 * stage) * (1 + 0.3f * magicChance);
                    GameManager.DebugLog("GetRandomEquipBase G4 seed:" + seed);
                    if (UnityEngine.Random.value <= seed)
                    {
                        newGrade = 4;
                        seed = lowSeedValue * (0.03 + 0.00003 * stage) * (1 + 0.03f * magicChance);
                        GameManager.DebugLog("GetRandomEquipBase G5 seed:" + seed);
                        if (UnityEngine.Random.value <= seed)
                        {
                            newGrade = 5;
                            seed = lowSeedValue * (0.00003 * stage) * (1 + 0.1f * magicChance);
                            GameManager.DebugLog("GetRandomEquipBase G6 seed:" + seed);
                            if (UnityEngine.Random.value <= seed)
                            {
                                newGrade = 6;
                            }
                        }
                    }
                }
            }
            return newGrade;
        }
        /// <summary>
        /// 옵션 2개 이상일 경우에는 투척시 PointType 미리 넣어줘야함
        /// </summary>
        public static EquipBase GetRandomEquipBase(int grade, Type type, string heroCode, PointType pointType, string line = "")
        {
            // Only grades 2 to 6 exist as templates; any other grade yields null, including the 0
            // returned by a failed first roll in GetRandomGrade.
            if (grade < 2 || grade > 6)
            {
                return null;
            }

            List<EquipBase> bases = Find(type, heroCode.ToString(), grade, line);
            List<EquipBase> matchingBases = new List<EquipBase>();
            // Prefers bases where IsPointTypeOrNull holds for all four option keys. If none
            // qualify, any base of the grade for that hero and line is picked instead, so the
            // point type is a preference, not a requirement.
            foreach (EquipBase b in bases)
            {
                if (IsPointTypeOrNull(b.op1, pointType) && IsPointTypeOrNull(b.op2, pointType)
                    && IsPointTypeOrNull(b.op3, pointType) && IsPointTypeOrNull(b.op4, pointType))
                {
                    matchingBases.Add(b);
                }
            }
            if (matchingBases.Count > 0)
                return matchingBases[UnityEngine.Random.Range(0, matchingBases.Count)];
            else if (bases.Count > 0)
                return bases[UnityEngine.Random.Range(0, bases.Count)];
            return null;
        }

        /// <summary>
        /// When no hero is given, 70% of calls pick one of the player's battle heroes and the rest
        /// pick any HeroCode value. With an empty hero list, Random.Range(0, 0) returns 0 and
        /// indexing the list throws.
        /// </summary>
        public static EquipBase GetRandomEquipBase(int grade, Type type, string heroCode = null)
        {
            if (grade < 2 || grade > 6)
            {
                return null;
            }
            if (heroCode == null)
            {
                if (UnityEngine.Random.value < 0.7)
                {
                    List<Creature> heroes = Player.main.GetHeroes(Creature.Type.Battle);
                    Creature newHero = heroes[UnityEngine.Random.Range(0, heroes.Count)];
                    heroCode = newHero.creatureBase.code;
                }
                else
                {
                    //완전 랜덤
                    Array values = Enum.GetValues(typeof(Creature.HeroCode));
                    heroCode = ((Creature.HeroCode)values.GetValue(UnityEngine.Random.Range(0, values.Length))).ToString();
                }
            }
            List<EquipBase> bases = Find(type, heroCode.ToString(), grade);
            if (bases.Count > 0)
                return bases[UnityEngine.Random.Range(0, bases.Count)];
            else
                UnityEngine.Debug.LogError("RandomEquipError grade:" + grade + " type:" + type + " heroCode:" + heroCode);
            return null;
        }

        /// <summary>
        /// The passed list is changed in place: below grade 6, Skin and Pet are removed from it
        /// before one remaining type is chosen uniformly.
        /// </summary>
        public static EquipBase GetRandomEquipBase(int grade, List<Type> types)
        {
            if (grade < 6)
            {
                types.Remove(Type.Skin);
                types.Remove(Type.Pet);
            }
            Type type = types[UnityEngine.Random.Range(0, types.Count)];
            return GetRandomEquipBase(grade, type);
        }

        /// <summary>
        /// Pets are identified by line rather than by the full code, and the first pet whose line
        /// equals petCode in dictionary enumeration order is returned.
        /// </summary>
        public static EquipBase GetPetBase(string petCode)
        {
            foreach (EquipBase equipBase in Singleton<DataManager>.Instance.equipBases.Values)
            {
                if (equipBase.type == Type.Pet && equipBase.line == (ObscuredString)petCode)
                {
                    return equipBase;
                }
            }
            return null;
        }

        /// <summary>
        /// Skins and pets start at grade 6 and everything else at grade 2. The hero's groups are
        /// tried in list order, so the earliest listed group with a matching base decides the
        /// result.
        /// </summary>
        public static EquipBase FindDefaultBase(Type type, CreatureBase creatureBase)
        {
            int defaultGrade = 2;
            if (type == Type.Skin || type == Type.Pet)
            {
                defaultGrade = 6;
            }
            foreach (EquipBase.Group equipGroup in creatureBase.equipGroupList)
            {
                foreach (EquipBase equipBase in Singleton<DataManager>.Instance.equipBases.Values)
                {
                    if (equipBase.type == type && (int)equipBase.grade == defaultGrade && equipGroup == equipBase.group)
                    {
                        return equipBase;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// For example, type Wpn, group LongSwd, line "A" and grade 3 produce "Wpn_LongSwd_A_G3",
        /// the key SetBases uses for equipBases.
        /// </summary>
        public string GetCode()
        {
            return string.Format("{0}_{1}_{2}_G{3}", type, group, line, grade);
        }

        public string GetSkinCode()
        {
            return group + (string)line;
        }

        public string GetPetCode()
        {
            return line;
        }

        /// <summary>
        /// An unowned pet adds the "EquipPetGet" price queried with GetLvUpPrice(-1, 1) and counts
        /// from level 0. In both cases, the level-up table is then asked for the levels from the
        /// current level up to its maxLevel. For example, an owned pet at level 3 with maxLevel 10
        /// adds GetLvUpPrice(3, 7).
        /// </summary>
        public double GetNeedPetPiece()
        {
            Equip ownedEquip = Player.main.equips.Find(x => x.equipBase == this);
            int level = 0;
            double needPiece = 0;
            if (ownedEquip == null)
            {
                needPiece = UpgradeBase.GetBase("EquipPetGet").GetLvUpPrice(-1, 1);
            }
            else
            {
                level = ownedEquip.level;
            }
            needPiece += levelUpUpgradeBase.GetLvUpPrice(level, (int)(double)levelUpUpgradeBase.maxLevel - level);
            return needPiece;
        }

        public bool IsFullPetPiece()
        {
            double needPiece = GetNeedPetPiece();
            int havePiece = Player.main.GetPetPiece(GetPetCode());
            return havePiece >= needPiece;
        }

        /// <summary>
        /// First looks for the next grade with the same group and line. If none exists, it accepts
        /// any base of the next grade in the same group. It returns null at the top grade.
        /// </summary>
        public EquipBase GetUpgradeEquipBase()
        {
            foreach (EquipBase equipBase in Singleton<DataManager>.Instance.equipBases.Values)
            {
                if ((int)equipBase.grade == (int)grade + 1 && equipBase.group == group && equipBase.line == line)
                {
                    return equipBase;
                }
            }
            foreach (EquipBase equipBase in Singleton<DataManager>.Instance.equipBases.Values)
            {
                if ((int)equipBase.grade == (int)grade + 1 && equipBase.group == group)
                {
                    return equipBase;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps grades 2 to 6 to localized grade titles; any other grade yields an empty string.
        /// </summary>
        public static string GetGradeTitle(int grade)
        {
            if (grade == 2)
            {
                return Localization.Format("일반");
            }
            else if (grade == 3)
            {
                return Localization.Format("고급");
            }
            else if (grade == 4)
            {
                return Localization.Format("희귀");
            }
            else if (grade == 5)
            {
                return Localization.Format("영웅");
            }
            else if (grade == 6)
            {
                return Localization.Format("전설");
            }
            return string.Empty;
        }

        public static string GetTypeName(Type type)
        {
            if (type == Type.Wpn)
            {
                return Localization.Format("무기");
            }
            else if (type == Type.Arm)
            {
                return Localization.Format("방어구");
            }
            else if (type == Type.Acc)
            {
                return Localization.Format("장신구");
            }
            else if (type == Type.Skin)
            {
                return Localization.Format("스킨");
            }
            else if (type == Type.Pet)
            {
                return Localization.Format("펫");
            }
            return string.Empty;
        }

        /// <summary>
        /// Ratio against a reference range of 0.5, so a range of 0.75 gives 1.5.
        /// </summary>
        public float GetMeleeRangeRatio()
        {
            return (float)range / 0.5f;
        }

        /// <summary>
        /// Weight 1 gives speed 1, weight 2 gives 1 / 1.8, about 0.556, and weight 0.5 gives 1 /
        /// 0.6, about 1.667, so heavier weapons are slower.
        /// </summary>
        public float GetWeaponSpeed()
        {
            return 1 / (1 + ((float)weight - 1) * 0.8f);
        }

        public string ColorName()
        {
            // gradeColors is indexed directly by grade, so it needs an entry at every grade in
            // use.
            return ColorExtension.ConvertColorText(name, SceneSingleton<ResourceManager>.Instance.gradeColors[(int)grade]);
        }

        public string GetTypeName()
        {
            return GetTypeName(type);
        }

        public bool ContainsPointType(PointType pointType)
        {
            if (pointTypes[op1] == pointType || pointTypes[op2] == pointType || pointTypes[op3] == pointType || pointTypes[op4] == pointType)
            {
                return true;
            }
            return false;
        }

        public bool ContainsOption(string option)
        {
            if (op1 == option || op2 == option || op3 == option || op4 == option)
            {
                return true;
            }
            return false;
        }

        public string GetOptionKey(int index)
        {
            if (index == 0)
            {
                return op1;
            }
            else if (index == 1)
            {
                return op2;
            }
            else if (index == 2)
            {
                return op3;
            }
            else if (index == 3)
            {
                return op4;
            }
            return string.Empty;
        }

        /// <summary>
        /// The key argument does not affect the result. An index outside 0 to 3 also falls through
        /// to the default.
        /// </summary>
        public double GetOptionValue(int index, string key, double defaultValue)
        {
            double value = 0;
            if (index == 0)
            {
                value = v1;
            }
            if (index == 1)
            {
                value = v2;
            }
            if (index == 2)
            {
                value = v3;
            }
            if (index == 3)
            {
                value = v4;
            }
            if (value == 0)
            {
                return defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Builds a temporary Equip at the level-up table's maxLevel and rolls every option with
        /// GetOptionRangeMax to show best-case numbers. The loop always runs four slots and prints
        /// only those that the equip has both a key and a calculated value for. When passive is
        /// above 0, one header goes before slot 0 and a second before slot passive. For example,
        /// with passive 2, slots 0 and 1 fall under the first header and slots 2 and 3 under the
        /// second.
        /// </summary>
        public string GetDescription()
        {
            Equip equip = new Equip(this, (int)(double)levelUpUpgradeBase.maxLevel, int.MaxValue);
            for (int i = 0; i < equip.abilityKeys.Count; i++)
            {
                equip.abilityValues[i] = equip.ThrowDiceOptionValue(i, equip.abilityKeys[i], equip.GetOptionRangeMax());
            }
            equip.CalculateAbility();
            string resultDesc = string.Empty;
            for (int i = 0; i < 4; i++)
            {
                if ((int)passive > 0)
                {
                    if (i == 0)
                    {
                        resultDesc += string.Format("<size={0}><color=#{1}88>{2}\n</color></size>", 18, 
                            "E2B849",
                            Localization.Format("획득효과"));
                    }
                    if (i == (int)passive)
                    {
                        resultDesc += string.Format("<size={0}><color=#{1}88>\n{2}\n</color></size>", 18,
                            "E2B849",
                            Localization.Format("장착효과"));
                    }
                }
                if (i < equip.abilityKeys.Count && i < equip.calculatedAbilityValues.Count)
                {

                    if (equip.equipBase.GetOptionKey(i) == "rand")
                    {
                        resultDesc += Localization.Format("무작위 속성") + "*".ConvertColorText("#DD9900");
                    }
                    else
                    {
                        resultDesc += GetDisplayName(equip.abilityKeys[i]) + " " + GetDisplayValue(equip.abilityKeys[i], equip.calculatedAbilityValues[i], false, equip.equipBase.type == Type.Skin);
                    }
                    resultDesc += "\n";
                }
            }
            resultDesc += string.Format("{0}", Localization.Format("표시된 수치는 최상급, 최대 강화 기준입니다").ConvertColorText("#777777"));
            return resultDesc;
        }

        /// <summary>
        /// Concatenates the inherited stats and this template's type, group, line, range, weight,
        /// grade, material and option keys, then hashes the UTF-8 bytes. Name, passive and v1 to v4
        /// are not part of the input, so changing only those leaves the key unchanged.
        /// </summary>
        public override string GenerateKey()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(attack);
            sb.Append(skillAttack);
            sb.Append(hpMax);
            sb.Append(equipFind);
            sb.Append(goldFind);
            sb.Append(materialFind);
            sb.Append(criDmg);
            sb.Append(criRate);
            sb.Append(criHeal);
            sb.Append(phyicsRes);
            sb.Append(magicRes);
            sb.Append(specialRes);
            sb.Append(coolSpd);
            sb.Append(attackSpd);
            sb.Append(moveSpd);
            sb.Append(type);
            sb.Append(group);
            sb.Append(line);
            sb.Append(range);
            sb.Append(weight);
            sb.Append(grade);
            sb.Append(material);
            sb.Append(op1);
            sb.Append(op2);
            sb.Append(op3);
            sb.Append(op4);
            return ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
        }
    }
}
