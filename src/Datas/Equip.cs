/*
 * Models one owned equipment item: it resolves its definition from code, rolls up to four ability
 * options whose size depends on grade, a per-item hidden level and a random range, and scales
 * those rolls by item level into calculatedAbilityValues. Creation, grade-up and rerolls all go
 * through ThrowDiceWithBase, which resets code, level, hiddenLv and the option lists, fills slots
 * 0 to 3 through ThrowDiceOption, then calls CalculateAbility. LevelUp, EnchantOption and
 * ReMakeOptions change stored state inside VerifyAction, recompute, raise Player update events and
 * recompute the equipped hero when equipHeroId is nonzero. Static tables indexed by grade drive
 * hidden-level ranges, enchant costs and per-grade growth, while the comparers and GenerateKey
 * support sorting and hashing.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;

namespace Datas {
	[System.Serializable]
	public class Equip : Unit {
		/// <summary>
		/// Hidden-level bounds indexed by (int)grade. Grades 0 and 1 are pinned at 1, so their
		/// range is zero. New items draw hiddenLv between their grade's two entries, and
		/// ThrowDiceWithBase clamps to them.
		/// </summary>
		private static List<ObscuredInt> HiddenLvMins = new List<ObscuredInt>() { 1, 1, 1, 50, 100, 500, 1000 };
		private static List<ObscuredInt> HiddenLvMaxs = new List<ObscuredInt>() { 1, 1, 400, 700, 1100, 1700, 2400 };
		/// <summary>
		/// Scales hiddenLv into an addition to the roll range: hiddenLv 500 adds 0.05, turning 0.7
		/// to 1.0 into 0.75 to 1.05.
		/// </summary>
		private static ObscuredFloat HiddenLvDiv = 10000f;
		private static ObscuredFloat OptionMin = 0.7f;
		private static ObscuredFloat OptionMax = 1f;
		/// <summary>
		/// ThrowDiceWithBase stamps this into ver; an item deserialized without ver keeps 0 and
		/// reports isOldVersion.
		/// </summary>
		private static ObscuredInt CURRENT_VER = 1;
		
		/// <summary>
		/// Count of options per point type, rebuilt by CalculateAbility and not serialized.
		/// </summary>
		[JsonFx.Json.JsonIgnore]
		public Dictionary<Ability.PointType, ObscuredInt> abilityPointCounts = new Dictionary<Ability.PointType, ObscuredInt>();

		/// <summary>
		/// Cache behind the equipBase property; Init and ThrowDiceWithBase null it so the next read
		/// resolves code again.
		/// </summary>
		[JsonFx.Json.JsonIgnore]
		public EquipBase _equipBase;
		public ObscuredBool isOpen;
		public ObscuredInt hiddenLv = 1000;
		public ObscuredLong equipHeroId;
		public ObscuredString code;
		public ObscuredInt level;
		public ObscuredInt enchantCount;
		public ObscuredInt ver = 0;
		/// <summary>
		/// Slot last overwritten by EnchantOption; -1 means none, and GradeUp resets it.
		/// </summary>
		public ObscuredInt enchantIndex = -1;
		/// <summary>
		/// abilityKeys and abilityValues are parallel: slot i holds an ability member name and its
		/// rolled value before level scaling.
		/// </summary>
		public List<ObscuredString> abilityKeys = new List<ObscuredString>();
		public List<ObscuredDouble> abilityValues = new List<ObscuredDouble>();

		/// <summary>
		/// Level-scaled values parallel to abilityKeys, rebuilt by CalculateAbility from
		/// abilityValues and level.
		/// </summary>
		[JsonFx.Json.JsonIgnore]
		public List<ObscuredDouble> calculatedAbilityValues = new List<ObscuredDouble>();

		[JsonFx.Json.JsonIgnore]
		public ObscuredFloat wpnSpeed;
		public ObscuredString log = string.Empty;

		public Equip() { }

		/// <summary>
		/// A hiddenLv of 0 means roll one between the grade's min and max entries; for grades 0 and
		/// 1 both are 1, so the result is 1. Any other value is clamped to the grade range inside
		/// ThrowDiceWithBase.
		/// </summary>
		public Equip(EquipBase equipBase, int level, int hiddenLv = 0, string log = "", bool isOpen = false, Ability.PointType pointType = Ability.PointType.None) {
			this.log = log;
			this.isOpen = isOpen;
			Init();
			LockProperties();
			if(hiddenLv == 0) {
				ThrowDiceWithBase(equipBase, level, Random.Range(HiddenLvMins[(int)equipBase.grade], HiddenLvMaxs[(int)equipBase.grade]), pointType);
			} else {
				ThrowDiceWithBase(equipBase, level, hiddenLv, pointType);
			}
		}
		
		/// <summary>
		/// Position of hiddenLv inside the grade's range, clamped only at the top. Grade 3 spans 50
		/// to 700 (650 wide), so hiddenLv 375 gives 325 / 650 = 0.5.
		/// </summary>
		public static float GetRateOfHiddenLv(int grade, float hiddenLv) {
			float lvRange = HiddenLvMaxs[grade] - HiddenLvMins[grade];
			float lvOffset = hiddenLv - HiddenLvMins[grade];
			var rate = lvOffset / lvRange;
			if(rate > 1f) rate = 1f;
			return rate;
		}

		/// <summary>
		/// Splits the grade's range into indexCount equal bands and draws within band index; the
		/// int Random.Range excludes its upper bound. Grade 2 (1 to 400, width 399) with 4 bands:
		/// index 1 gives minLv 1 + 99 = 100 and maxLv 1 + 199 - 1 = 199, so 100 to 198; the last
		/// band keeps maxLv 400, so 300 to 399.
		/// </summary>
		public static int GetHiddenLvDice(int grade, int index, int indexCount) {
			float lvRange = HiddenLvMaxs[grade] - HiddenLvMins[grade];
			float minRate = (float)index / (float)indexCount;
			float maxRate = (float)(index + 1) / (float)indexCount;
			int minLv = HiddenLvMins[grade] + (int)(lvRange * minRate);
			int maxLv = HiddenLvMins[grade] + (int)(lvRange * maxRate);
			// Subtracting one keeps inner bands from reaching the next band's first value; the
			// last band keeps the grade max as its exclusive bound.
			if(index != indexCount - 1) maxLv -= 1;
			return Random.Range(minLv, maxLv);
		}

		/// <summary>
		/// With isGlobal the range spans the whole grade instead of this item's hiddenLv. Grade 4
		/// global: min 0.7 + 100 / 10000 = 0.71, max 1 + 1100 / 10000 = 1.11.
		/// </summary>
		public float GetOptionRangeMin(bool isGlobal = false) {
			return OptionMin + (isGlobal ? HiddenLvMins[(int)equipBase.grade] : hiddenLv) / HiddenLvDiv;
		}

		public float GetOptionRangeMax(bool isGlobal = false) {
			return OptionMax + (isGlobal ? HiddenLvMaxs[(int)equipBase.grade] : hiddenLv) / HiddenLvDiv;
		}

		public float GetOptionRangeDice(bool isGlobal) {
			return Random.Range(GetOptionRangeMin(isGlobal), GetOptionRangeMax(isGlobal));
		}

		/// <summary>
		/// Seven entries, one per grade: grades 0 and 1 hold 0, grades 2 to 6 hold the maxLevel of
		/// UpgradeBase "EquipLevelUp" plus the grade. Built on first access and cached for later
		/// calls, so the upgrade data must be loaded before the first read.
		/// </summary>
		private static List<ObscuredInt> _baseSeedByGrade = null;
		private static List<ObscuredInt> baseSeedByGrade {
			get {
				if(_baseSeedByGrade == null) {
					_baseSeedByGrade = new List<ObscuredInt>();
					for(int i = 0; i <= 6; i++) {
						if(i >= 2) {
							var upgradeBase = UpgradeBase.GetBase("EquipLevelUp" + i);
							_baseSeedByGrade.Add((int)upgradeBase.maxLevel);
						} else {
							_baseSeedByGrade.Add(0);
						}
					}
				}
				return _baseSeedByGrade;
			}
		}

		/// <summary>
		/// Maps a 0 to 1 rate onto the stacked level ranges of all grades and returns the level
		/// within the chosen grade. If the entries were 0, 0, 10, 20, 30, 40, 50 (sum 150), rate
		/// 0.3 gives seed 45; grades 0 and 1 subtract nothing, grade 2 leaves 35, grade 3 leaves
		/// 15, and 15 does not exceed 30, so grade 4, level 15.
		/// </summary>
		public static int LevelByRate(float rate, out int grade) {
			if(rate < 0f) rate = 0f;
			if(rate > 1f) rate = 1f;

			int maxSeed = 0;
			for(int i = 0; i < baseSeedByGrade.Count; i++) {
				maxSeed += baseSeedByGrade[i];
			}
			int seed = Mathf.RoundToInt(maxSeed * rate);
			grade = 0;
			for(int i = 0; i < baseSeedByGrade.Count; i++) {
				grade = i;
				// Zero entries are always skipped, and a seed equal to a grade's entry stays in
				// that grade at its top level; rate 0 therefore lands on grade 2, level 0.
				if(seed > baseSeedByGrade[i] || baseSeedByGrade[i] == 0) {
					seed -= baseSeedByGrade[i];
				} else {
					break;
				}
			}

			return seed;
		}

		/// <summary>
		/// Maps an ability member name to strings that, when found in equipBase.line, bar that
		/// ability from random slots; any other option gets a new empty list.
		/// </summary>
		private static Dictionary<ObscuredString, List<ObscuredString>> _incompatibleLines;
		public static List<ObscuredString> GetIncompatibleLines(string option) {
			if(_incompatibleLines == null) {
				_incompatibleLines = new Dictionary<ObscuredString, List<ObscuredString>> {
				{ StaticReflection.GetMemberName<Ability>(x => x.moveSpd), new List<ObscuredString>() { "Gloves", "Helm" } },
				{ StaticReflection.GetMemberName<Ability>(x => x.attackSpd), new List<ObscuredString>() { "Boots", "Body" } },
			};
			}

			if(_incompatibleLines.ContainsKey(option)) {
				return _incompatibleLines[option];
			}

			return new List<ObscuredString>();
		}

		/// <summary>
		/// Built once on first call. Each value encodes two numbers: the integer part is the seed
		/// and a nonzero fraction selects multiplicative growth with that fraction as rate, so
		/// 50.15 means seed 50 at about 0.15, and 15 means additive growth from seed 15. A type
		/// missing from the map makes the indexer throw.
		/// </summary>
		private static Dictionary<EquipBase.Type, Dictionary<ObscuredString, ObscuredFloat>> optionsByType;
		public static Dictionary<ObscuredString, ObscuredFloat> GetOptions(EquipBase.Type type) {
			if(optionsByType == null) {
				optionsByType = new Dictionary<EquipBase.Type, Dictionary<ObscuredString, ObscuredFloat>>() {
				{ EquipBase.Type.Wpn, new Dictionary<ObscuredString, ObscuredFloat>() {
					{ StaticReflection.GetMemberName<Ability>(x=>x.attack), 50.15f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.skillAttack), 15.10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.criDmg), 20.10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.criRate), 3f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.criHeal), 3f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.coolSpd), 10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.attackSpd), 10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.goldFind), 15f},
				}},
				{ EquipBase.Type.Arm, new Dictionary<ObscuredString, ObscuredFloat>() {
					{ StaticReflection.GetMemberName<Ability>(x=>x.attack), 40.10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.hpMax), 30.15f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.phyicsRes), 10000.10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.magicRes), 10000.10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.skillAttack), 15.10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.coolSpd), 10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.attackSpd), 10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.moveSpd), 15},
					{ StaticReflection.GetMemberName<Ability>(x=>x.equipFind), 10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.goldFind), 10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.materialFind), 10f},
				}},
				{ EquipBase.Type.Acc, new Dictionary<ObscuredString, ObscuredFloat>() {
					{ StaticReflection.GetMemberName<Ability>(x=>x.skillAttack), 15.10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.criDmg), 20.10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.criRate), 3f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.criHeal), 3f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.hpMax), 30.15f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.phyicsRes), 10000.10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.magicRes), 10000.10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.moveSpd), 10f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.equipFind), 15f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.goldFind), 15f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.materialFind), 15f},
				}},
				{ EquipBase.Type.Skin, new Dictionary<ObscuredString, ObscuredFloat>() {
					{ StaticReflection.GetMemberName<Ability>(x=>x.attack), 8.20f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.skillAttack), 15.20f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.criDmg), 15.20f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.criRate), 5.20f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.criHeal), 5.20f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.hpMax), 8.20f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.phyicsRes), 20.20f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.magicRes), 20.20f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.coolSpd), 10.20f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.attackSpd), 10.20f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.moveSpd), 10.20f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.equipFind), 10.20f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.goldFind), 10.20f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.materialFind), 10.20f},
				}},
				{ EquipBase.Type.Pet, new Dictionary<ObscuredString, ObscuredFloat>() {
					{ StaticReflection.GetMemberName<Ability>(x=>x.attack), 0f},
					{ StaticReflection.GetMemberName<Ability>(x=>x.skillAttack), 0},
					{ StaticReflection.GetMemberName<Ability>(x=>x.criDmg), 0},
					{ StaticReflection.GetMemberName<Ability>(x=>x.criRate), 0},
					{ StaticReflection.GetMemberName<Ability>(x=>x.criHeal), 0},
					{ StaticReflection.GetMemberName<Ability>(x=>x.hpMax), 0},
					{ StaticReflection.GetMemberName<Ability>(x=>x.phyicsRes), 0},
					{ StaticReflection.GetMemberName<Ability>(x=>x.magicRes), 0},
					{ StaticReflection.GetMemberName<Ability>(x=>x.coolSpd), 0},
					{ StaticReflection.GetMemberName<Ability>(x=>x.attackSpd), 0},
					{ StaticReflection.GetMemberName<Ability>(x=>x.moveSpd), 0},
					{ StaticReflection.GetMemberName<Ability>(x=>x.equipFind), 0},
					{ StaticReflection.GetMemberName<Ability>(x=>x.goldFind), 0},
					{ StaticReflection.GetMemberName<Ability>(x=>x.materialFind), 0},
				}},
			};
			}
			return optionsByType[type];
		}

		/// <summary>
		/// Table value for type and key, or 0 when the key is absent; callers pass it as the
		/// fallback to equipBase.GetOptionValue.
		/// </summary>
		private static float GetOptionValue(EquipBase.Type type, string key) {
			ObscuredFloat value = 0;
			var dic = GetOptions(type);
			if(dic.TryGetValue(key, out value))
				return value;
			return 0;
		}

		public EquipBase equipBase {
			get {
				if(_equipBase == null) {
					_equipBase = EquipBase.GetBase(code);
				}
				return _equipBase;
			}
		}

		/// <summary>
		/// Linear scan of Player.main.heroes for equipHeroId; null when no hero matches.
		/// </summary>
		public Creature equipHero {
			get {
				foreach(var hero in Player.main.heroes) {
					if(hero.id == equipHeroId) return hero;
				}
				return null;
			}
		}

		/// <summary>
		/// Enchant material cost per grade: enchantValues[grade] + enchantCount *
		/// enchantPlusValues[grade]; grade 6 after three enchants costs 5 + 3 = 8.
		/// </summary>
		private static ObscuredInt[] enchantValues = new ObscuredInt[] { 1, 1, 2, 2, 2, 2, 5 };
		private static ObscuredInt[] enchantPlusValues = new ObscuredInt[] { 1, 1, 1, 1, 1, 1, 1 };

		public void Init() {
			_equipBase = null;
		}

		public bool isOldVersion() {
			return ver < CURRENT_VER;
		}

		/// <summary>
		/// Rounds up to tenths: 1000 shows 100, 995 shows 100, 1 shows 1.
		/// </summary>
		public int GetDisplayHiddenLv() {
			return Mathf.CeilToInt(hiddenLv / 10f);
		}

		/// <summary>
		/// optionIndex must be 0 to 3. A fixed slot (not "rand") yields just its own key; a "rand"
		/// slot yields the type's keys minus every configured slot key, minus keys held by other
		/// slots, minus keys whose incompatible lines appear in equipBase.line.
		/// </summary>
		public List<ObscuredString> GetDiceOptionKeys(int optionIndex) {
			string[] options = new string[4] { equipBase.op1, equipBase.op2, equipBase.op3, equipBase.op4 };
			if(options[optionIndex] != "rand") return new List<ObscuredString>() {
				options[optionIndex]
			};

			var randOptions = new List<ObscuredString>(GetOptions(equipBase.type).Keys);
			foreach(var option in options) randOptions.Remove(option);
			for(int i = 0; i < abilityKeys.Count; i++) {
				// The slot's own current key is kept, so a reroll may land on the same option.
				if(i != optionIndex) randOptions.Remove(abilityKeys[i]);
			}
			// Removal happens on randOptions while iterating the copy, since removing from a list
			// during its own enumeration throws.
			var randOptionsCopy = new List<ObscuredString>(randOptions);
			foreach(var randOption in randOptionsCopy) {
				var incompatibleLines = GetIncompatibleLines(randOption);
				foreach(var incompatibleLine in incompatibleLines) {
					if(equipBase.line.Contains(incompatibleLine)) {
						randOptions.Remove(randOption);
					}
				}
			}
			return randOptions;
		}

		/// <summary>
		/// A zero value, as for an empty key, leaves the slot untouched. When optionIndex is past
		/// the end the key is appended, so if an earlier slot stayed empty during
		/// ThrowDiceWithBase, later keys sit at lower indices.
		/// </summary>
		public void ThrowDiceOption(int optionIndex, string optionKey, bool isGlobal = false) {
			var value = ThrowDiceOptionValue(optionIndex, optionKey, GetOptionRangeDice(isGlobal));
			if(value != 0)
				VerifyAction(() => {
					if(optionIndex < abilityKeys.Count) {
						abilityKeys[optionIndex] = optionKey;
						abilityValues[optionIndex] = value;
					} else {
						abilityKeys.Add(optionKey);
						abilityValues.Add(value);
					}
				});
		}

		/// <summary>
		/// With a pointType, candidates are narrowed to keys matching it per
		/// Ability.IsPointTypeOrNull; if none match, the unfiltered list is used. An empty list
		/// leaves the slot unrolled.
		/// </summary>
		public void ThrowDiceOption(int optionIndex, bool isGlobal, Ability.PointType pointType = Ability.PointType.None) {
			var randOptions = GetDiceOptionKeys(optionIndex);
			if(pointType != Ability.PointType.None) {
				var allRandOptions = new List<ObscuredString>(randOptions);
				randOptions.Clear();
				foreach(var option in allRandOptions) {
					if(Ability.IsPointTypeOrNull(option, pointType)) {
						randOptions.Add(option);
					}
				}
				if(randOptions.Count == 0)
					randOptions = allRandOptions;
			}

			if(randOptions.Count == 0) return;

			var baseOption = randOptions[Random.Range(0, randOptions.Count)];

			ThrowDiceOption(optionIndex, baseOption, isGlobal);
		}

		/// <summary>
		/// The definition cache is nulled right after code changes so the clamps below read the new
		/// base's grade: grade 4 clamps hiddenLv 1500 to 1100 and 60 to 100. Slots are then rolled
		/// with the item's own hiddenLv range (isGlobal false) and ability values recomputed.
		/// </summary>
		public void ThrowDiceWithBase(EquipBase newEquipBase, int initLevel, int initHiddenLv, Ability.PointType pointType = Ability.PointType.None) {
			VerifyAction(() => {
				code = newEquipBase.GetCode();
				_equipBase = null;
				if(initHiddenLv < HiddenLvMins[(int)equipBase.grade]) {
					initHiddenLv = HiddenLvMins[(int)equipBase.grade];
				}
				if(initHiddenLv > HiddenLvMaxs[(int)equipBase.grade]) {
					initHiddenLv = HiddenLvMaxs[(int)equipBase.grade];
				}
				level = initLevel;
				hiddenLv = initHiddenLv;
				abilityKeys.Clear();
				abilityValues.Clear();

				ver = CURRENT_VER;
			});
			for(int i = 0; i < 4; i++) {
				ThrowDiceOption(i, false, pointType);
			}
			CalculateAbility();
		}

		/// <summary>
		/// Returns the rolled, unleveled value for one slot. Weapons and pets ignore randRange. The
		/// seed grows with grade through CalculateMultipleBaseValue or CalculatePlusValue, armor
		/// applies weight, then the result is scaled by randRange and divided by 100. Example,
		/// grade 2 armor key with table value 30.15 and neither weight type: no growth loop runs,
		/// 30 * 0.9 = 27, /100 = 0.27.
		/// </summary>
		public double ThrowDiceOptionValue(int index, string key, float randRange) {
			if(string.IsNullOrEmpty(key)) {
				return 0;
			}

			if(equipBase.type == EquipBase.Type.Wpn || equipBase.type == EquipBase.Type.Pet) {
				randRange = 1f;
			}

			double baseValue = 0;
			double optionValue = equipBase.GetOptionValue(index, key, GetOptionValue(equipBase.type, key));
			int intSeed = (int)optionValue;
			double multipleValue = optionValue - intSeed;
			if(multipleValue > 0) {
				baseValue = CalculateMultipleBaseValue(intSeed, multipleValue, (int)equipBase.grade);
			} else {
				baseValue = CalculatePlusValue(intSeed, (int)equipBase.grade);
			}

			// Heavy armor keys are doubled when equipBase lists the key as an option and otherwise
			// multiplied by weight; light keys are divided by weight.
			if(equipBase.type == EquipBase.Type.Arm) {
				var weightType = Ability.GetArmWeightType(key);
				if(weightType == Ability.WeightType.Heavy) {
					if(equipBase.ContainsOption(key)) {
						baseValue *= 2;
					} else {
						baseValue *= equipBase.weight;
					}
				} else if(weightType == Ability.WeightType.Light) {
					baseValue *= (1.0f / equipBase.weight);
				}
			}

			baseValue *= randRange;

			// Multiplicative options round to 2 decimals, additive ones to 3.
			if(multipleValue > 0) {
				baseValue = System.Math.Round(baseValue / 100, 2);
			} else {
				baseValue = System.Math.Round(baseValue / 100, 3);
			}

			// A value that rounds to 0 is logged and returned as 0, which callers treat as no
			// option.
			if(baseValue == 0) {
				Debug.LogError("baseValue is Null(equipBase=" + equipBase.name + " key=" + key + ")");
				return 0;
			}
			return baseValue;
		}

		/// <summary>
		/// For armor, accessories and skins each grade from 2 up to grade - 1 multiplies by 1 +
		/// rate * (that grade's max level + 3). Grade 3, rate 0.15, grade-2 max level 10: 30 * (1 +
		/// 0.15 * 13) = 88.5. Grades 0 to 2 return the seed unchanged.
		/// </summary>
		public double CalculateMultipleBaseValue(int intSeed, double multipleValue, int grade) {
			double baseValue = intSeed;
			if(equipBase.type != EquipBase.Type.Wpn && equipBase.type != EquipBase.Type.Pet) {
				for(int lv = 2; lv < grade; lv++) {
					baseValue *= (1 + multipleValue * ((int)baseSeedByGrade[lv] + 3));
				}
			}
			return baseValue;
		}

		/// <summary>
		/// Additive counterpart: each grade from 2 to grade - 1 adds seed / 5 times (max level +
		/// 3). Seed 15, grade 3, grade-2 max level 10: 15 + 3 * 13 = 54.
		/// </summary>
		public double CalculatePlusValue(double seed, int grade) {
			if(equipBase.type != EquipBase.Type.Wpn && equipBase.type != EquipBase.Type.Pet) {
				var optRate = seed / 5.0;
				for(int lv = 2; lv < grade; lv++) {
					seed += optRate * ((int)baseSeedByGrade[lv] + 3);
				}
			}
			return seed;
		}

		public Material GetEnchantMaterial() {
			return new Material(equipBase.material.ToString("00"), (int)equipBase.grade, 1, "Ent");
		}
		
		public int GetEnchantMaterialCount() {
			int enchantMtrCount = enchantValues[(int)equipBase.grade];
			enchantMtrCount += (int)enchantCount * (int)enchantPlusValues[(int)equipBase.grade];
			return enchantMtrCount;
		}
		
		/// <summary>
		/// Base price at level 0, scaled for grade 5 and up by 1 + 2 * GetOptionValueRate (rate 0.5
		/// doubles it), plus each level-up price from 1 to level divided by divValue, truncated.
		/// Weapons yield 0.
		/// </summary>
		public int GetDisassemblyStoneCount(float divValue = 2) {
			if(equipBase.type == EquipBase.Type.Wpn) return 0;

			// Work happens on a clone with individualLevel set to this item's level.
			var upgradeBase = (UpgradeBase)equipBase.levelUpUpgradeBase.Clone();
			upgradeBase.individualLevel = (int)level;
			double countValue = upgradeBase.GetLvUpPrice(0, 1);
			if((int)equipBase.grade >= 5) {
				countValue *= 1 + 2 * GetOptionValueRate();
			}

			for(int i = 1; i <= level; i++) {
				countValue += upgradeBase.GetLvUpPrice(i, 1) / divValue;
			}

			return (int)countValue;
		}

		/// <summary>
		/// Like GetRateOfHiddenLv for this item but clamped to 0 to 1. Grade 5 spans 500 to 1700;
		/// hiddenLv 1100 gives 600 / 1200 = 0.5.
		/// </summary>
		public double GetOptionValueRate() {
			double subValue = hiddenLv - HiddenLvMins[(int)equipBase.grade];
			if(subValue < 0) subValue = 0;
			var optionRate = subValue / (HiddenLvMaxs[(int)equipBase.grade] - HiddenLvMins[(int)equipBase.grade]);
			if(optionRate > 1) optionRate = 1;
			return optionRate;
		}

		/// <summary>
		/// Weapons return the buy price plus level-up prices 1 to level, truncated and then
		/// integer-divided by 5 (23.9 becomes 23, then 4). Grade 5 and up returns the previous
		/// grade's grade-up price divided by 11 - 4 * rate, from /11 at rate 0 to /7 at rate 1.
		/// Everything else returns 0.
		/// </summary>
		public int GetDisassemblyUpgradeStoneCount() {
			if(equipBase.type == EquipBase.Type.Wpn) {
				var buyUpgradeBase = (UpgradeBase)equipBase.buyUpgradeBase.Clone();
				double countValue = buyUpgradeBase.GetLvUpPrice(-1, 1);

				var upgradeBase = (UpgradeBase)equipBase.levelUpUpgradeBase.Clone();
				upgradeBase.individualLevel = (int)level;
				for(int i = 1; i <= level; i++) {
					countValue += upgradeBase.GetLvUpPrice(i, 1);
				}
				return (int)countValue / 5;
			} else if((int)equipBase.grade >= 5) {
				var gradeUpgradeBase = UpgradeBase.GetBase("EquipGradeUp" + ((int)equipBase.grade - 1));
				double countValue = gradeUpgradeBase.GetLvUpPrice(-1, 1) / (11 - 4 * GetOptionValueRate());
				return (int)countValue;
			}
			return 0;
		}

		public void EnchantOption(int optionIndex, string key, double value) {
			if(optionIndex >= abilityKeys.Count
				&& optionIndex >= abilityValues.Count) return;

			// Logged before the overwrite so the event carries the old key and the new one.
			Singleton<GameManager>.Instance.LogEvent("EnchantEquip",
				equipBase.name,
				abilityKeys[optionIndex] + ">" + key);

			VerifyAction(() => {
				abilityKeys[optionIndex] = key;
				abilityValues[optionIndex] = value;
				enchantIndex = optionIndex;
			});
			CalculateAbility();
			Player.UpdatedEquipEvent.Invoke(this);
			SceneSingleton<ResourceManager>.Instance.PlayUISound("GradeUp");
			// The equipped hero is recomputed after this item so it reads the new calculated
			// values.
			if(equipHeroId != 0) {
				equipHero.CalculateAbility();
				Player.UpdatedHeroEvent.Invoke(equipHero);
			}
		}

		public void ChangeHeroId(long id) {
			VerifyAction(() => {
				equipHeroId = id;
			});
		}

		public void LevelUp() {
			if(IsMaxLevel()) return;

			VerifyAction(() => {
				level++;
			});
			CalculateAbility();
			Player.UpdatedEquipEvent.Invoke(this);
			SceneSingleton<ResourceManager>.Instance.PlayUISound("LevelUp");
			if(equipHeroId != 0) {
				equipHero.CalculateAbility();
				Player.UpdatedHeroEvent.Invoke(equipHero);
			}
		}

		/// <summary>
		/// The material cost is computed from enchantCount before the increment, so the first
		/// enchant at grade 6 costs 5, the next 6.
		/// </summary>
		public void EnchantCountUp() {
			int enchantMtrCount = GetEnchantMaterialCount();
			var material = GetEnchantMaterial();
			Player.main.AddMaterial(material.GetFullCode(), -enchantMtrCount, material.log);

			VerifyAction(() => {
				enchantCount += 1;
			});
		}

		/// <summary>
		/// Rerolls onto the next base at level 0 with the current hiddenLv, which ThrowDiceWithBase
		/// clamps to the new grade (grade 3 hiddenLv 60 becomes 100 at grade 4); enchant progress
		/// is reset afterwards.
		/// </summary>
		public void GradeUp() {
			if(IsMaxGrade()) return;

			var newEquipBase = equipBase.GetUpgradeEquipBase();
			if(newEquipBase != null) {
				ThrowDiceWithBase(newEquipBase, 0, hiddenLv);
				VerifyAction(() => {
					enchantCount = 0;
					enchantIndex = -1;
				});
			}
		}

		/// <summary>
		/// Rerolls every slot on the same base, level and hiddenLv, then notifies, plays a sound
		/// and saves.
		/// </summary>
		public void ReMakeOptions() {
			if(equipBase != null) {
				ThrowDiceWithBase(equipBase, level, hiddenLv);
				Player.UpdatedEquipEvent.Invoke(this);
				if(equipHeroId != 0) {
					equipHero.CalculateAbility();
					Player.UpdatedHeroEvent.Invoke(equipHero);
				}
				SceneSingleton<ResourceManager>.Instance.PlayUISound("GradeUp");
				Singleton<DataManager>.Instance.Save();
			}
		}

		public void Open() {
			VerifyAction(() => {
				isOpen = true;
			});
			Player.UpdatedEquipEvent.Invoke(this);
			SceneSingleton<ResourceManager>.Instance.PlayUISound("GradeUp");
		}

		public int GetMaxLevel() {
			return (int)equipBase.levelUpUpgradeBase.maxLevel;
		}

		public bool IsMaxLevel() {
			return level >= equipBase.levelUpUpgradeBase.maxLevel;
		}

		/// <summary>
		/// Weapons and pets never grade up; other types stop at Grade.Red or higher.
		/// </summary>
		public bool IsMaxGrade() {
			if(equipBase.type == EquipBase.Type.Wpn || equipBase.type == EquipBase.Type.Pet) return true;
			return equipBase.grade >= Grade.Red;
		}

		/// <summary>
		/// Builds two deep copies: one at max level with the current rolls, and one also at the
		/// grade's top hiddenLv with every slot rerolled at the global max range, so its values are
		/// the best possible. Each slot shows the first copy's value, a marker for random slots
		/// and, for armor, accessories and skins, the second copy's value in brackets, followed by
		/// a type-specific footer.
		/// </summary>
		public string GetDescription() {
			string resultString = string.Empty;

			Equip maxLvEquip = (Equip)DeepCopy();
			maxLvEquip.level = maxLvEquip.GetMaxLevel();
			maxLvEquip.CalculateAbility();

			Equip maxOptionEquip = (Equip)maxLvEquip.DeepCopy();
			maxOptionEquip.hiddenLv = HiddenLvMaxs[(int)equipBase.grade];
			for(int i = 0; i < maxOptionEquip.abilityKeys.Count; i++) {
				maxOptionEquip.abilityValues[i] = maxOptionEquip.ThrowDiceOptionValue(i, maxOptionEquip.abilityKeys[i], maxOptionEquip.GetOptionRangeMax(true));
			}
			maxOptionEquip.CalculateAbility();

            for (int i = 0; i < 4; i++)
            {
                // When passive is above 0, one header precedes slot 0 and another precedes slot
                // passive.
                if(maxOptionEquip.equipBase.passive > 0)
                {
                    if (i == 0)
                    {
                        resultString += string.Format(
                            "<size=18><color=#E2B84988>{0}\n</color></size>",
                            Localization.Format("획득효과"));
                    }
                    if (i == maxOptionEquip.equipBase.passive)
                    {
                        resultString += string.Format(
                            "<size=18><color=#E2B84988>\n{0}\n</color></size>",
                            Localization.Format("장착효과"));
                    }
                }
                // Keys come from this item while values come from the copies; the copies share its
                // keys and slot order, so indices line up.
                if (i < abilityKeys.Count
                    && i < calculatedAbilityValues.Count)
                {
                    resultString = resultString + Ability.GetDisplayName(abilityKeys[i].ToString())
                        + " " + Ability.GetDisplayValue(abilityKeys[i].ToString(), maxLvEquip.calculatedAbilityValues[i],
                            isStat: false, isValuePer: equipBase.type == EquipBase.Type.Skin);
                    if (equipBase.GetOptionKey(i) == "rand")
                    {
                        resultString += ColorExtension.ConvertColorText("*", "#DD9900");
                    }
                    if (equipBase.type != EquipBase.Type.Wpn && equipBase.type != EquipBase.Type.Pet)
                    {
                        resultString += ColorExtension.ConvertColorText(string.Format("[{0}]", Ability.GetDisplayValue(abilityKeys[i].ToString(),
                            maxOptionEquip.calculatedAbilityValues[i], isStat: false, isValuePer: false)), "#777777");
                    }
                    resultString += "\n";
                }
            }

			if(equipBase.type == EquipBase.Type.Wpn) {
				resultString += ColorExtension.ConvertColorText(Localization.Format("표시된 수치는 최대 강화 기준입니다"), "#777777");
				resultString += "\n" + ColorExtension.ConvertColorText("*", "#DD9900")
					+ ColorExtension.ConvertColorText(Localization.Format("표시는 무작위 속성을 의미합니다."), "#777777");
			} else if(equipBase.type == EquipBase.Type.Pet) {
				resultString += ColorExtension.ConvertColorText(Localization.Format("표시된 수치는 최대 강화 기준입니다"), "#777777");
				resultString += "\n" + ColorExtension.ConvertColorText(Localization.Format("'획득효과'는 획득시 영구적용됩니다."), "#777777");
			} else {
				resultString += ColorExtension.ConvertColorText(Localization.Format("표시된 수치는 최대 강화 기준이며 []표시는 최상급 수치입니다"), "#777777");
				resultString += "\n" + ColorExtension.ConvertColorText("*", "#DD9900")
					+ ColorExtension.ConvertColorText(Localization.Format("표시는 승급할 경우 변경되는 무작위 속성을 의미합니다."), "#777777");
			}

			return resultString;
		}

		/// <summary>
		/// Rebuilds the level-scaled value of every slot and the point-type counts. Multiplicative
		/// slots use value * (1 + rate * level): 0.27 at rate 0.15 and level 10 gives 0.675.
		/// Additive slots add seed / 5 * level / 100: seed 15, value 0.54, level 10 gives 0.84.
		/// Weapon attack is then multiplied by weight.
		/// </summary>
		public void CalculateAbility() {
			calculatedAbilityValues.Clear();
			abilityPointCounts[Ability.PointType.None] = 0;
			abilityPointCounts[Ability.PointType.Attack] = 0;
			abilityPointCounts[Ability.PointType.Defence] = 0;
			abilityPointCounts[Ability.PointType.Explore] = 0;

			for(int i=0;i<abilityKeys.Count;i++) {
                double calculateValue = 0;

                string key = abilityKeys[i];
				double optionValue = equipBase.GetOptionValue(i, key, GetOptionValue(equipBase.type, key));
				int intSeed = (int)optionValue;
				double multipleValue = optionValue - intSeed;
				if(multipleValue > 0) {
					calculateValue = (double)abilityValues[i] * (1 + multipleValue * (int)level);
                } else {
					double optRate = intSeed / 5.0;
					calculateValue = (double)abilityValues[i] + optRate * (int)level / 100.0;
				}

				if(equipBase.type == EquipBase.Type.Wpn && key == "attack") {
					calculateValue *= equipBase.weight;
				}
				calculatedAbilityValues.Add(calculateValue);
				abilityPointCounts[Ability.GetPointType(key)]++;
			}
		}

		/// <summary>
		/// false sorts before true, so closed items come first, then unequipped ones, then higher
		/// grade, higher level, type ascending and name ascending.
		/// </summary>
		public static int EquipManageCompare(Equip c1, Equip c2) {
			int result = c1.isOpen.CompareTo(c2.isOpen);
			if(result == 0) {
				result = (c1.equipHeroId != 0).CompareTo(c2.equipHeroId != 0);
				if(result == 0) {
					result = c2.equipBase.grade.CompareTo(c1.equipBase.grade);
					if(result == 0) {
						result = c2.level.CompareTo(c1.level);
						if(result == 0) {
							result = c1.equipBase.type.CompareTo(c2.equipBase.type);
							if(result == 0) {
								result = c1.equipBase.name.CompareTo(c2.equipBase.name);
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Unequipped first, then higher grade, higher level, type, name and finally id as the last
		/// tie-breaker.
		/// </summary>
		public static int SelectionCompare(Equip c1, Equip c2) {
			int result = (c1.equipHeroId != 0).CompareTo(c2.equipHeroId != 0);
			if(result == 0) {
				result = c2.equipBase.grade.CompareTo(c1.equipBase.grade);
				if(result == 0) {
					result = c2.level.CompareTo(c1.level);
					if(result == 0) {
						result = c1.equipBase.type.CompareTo(c2.equipBase.type);
						if(result == 0) {
							result = c1.equipBase.name.CompareTo(c2.equipBase.name);
							if(result == 0) {
								result = c1.id.CompareTo(c2.id);
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Same order as SelectionCompare without the equipped split.
		/// </summary>
		public static int GradeCompare(Equip c1, Equip c2) {
			int result = c2.equipBase.grade.CompareTo(c1.equipBase.grade);
			if(result == 0) {
				result = c2.level.CompareTo(c1.level);
				if(result == 0) {
					result = c1.equipBase.type.CompareTo(c2.equipBase.type);
					if(result == 0) {
						result = c1.equipBase.name.CompareTo(c2.equipBase.name);
						if(result == 0) {
							result = c1.id.CompareTo(c2.id);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Hashes the UTF-8 text of id, code, hero id, level, isOpen and every key and value;
		/// hiddenLv, enchantCount, enchantIndex, ver and log are not part of it, so changing them
		/// leaves the key the same.
		/// </summary>
		public override string GenerateKey() {
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(id);
			stringBuilder.Append(code);
			stringBuilder.Append(equipHeroId);
			stringBuilder.Append(level);
			stringBuilder.Append(isOpen);
			foreach(var abilityKey in abilityKeys) {
				stringBuilder.Append(abilityKey);
			}
			foreach(var abilityValue in abilityValues) {
				stringBuilder.Append(abilityValue);
			}

			byte[] data = Encoding.UTF8.GetBytes(stringBuilder.ToString());
			return ComputeHash(data);
		}
	}
}
