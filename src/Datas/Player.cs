/*
 * Holds one player's saved game state as anti-cheat obscured fields: currencies, stage progress,
 * heroes, equipment, store stock, quests, hidden dungeons and a log list. It also provides the
 * operations that change that state, and most of those writes run inside VerifyAction. Init must
 * run after the data is loaded or reset. It initializes equips and heroes, repairs duplicate
 * passive skills, migrates saves by comparing dataVersion, stamps the current build version and
 * then fires PlayerLoadCompletedEvent. ResetDatas rebuilds state for a new game, a return run or a
 * merge, and finishes by calling Init. The static Action fields act as a shared event hub for
 * other systems, and GenerateKey folds the key values into one hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using JsonFx.Json;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Datas
{
	/// <summary>
	/// Serializable as a whole, but stages is JsonIgnore, so stage objects are rebuilt at runtime
	/// by CheckBossStages and GetStage instead of being saved.
	/// </summary>
	[Serializable]
	public class Player: MFData
	{
		/// <summary>
		/// Selects what ResetDatas wipes. AllReplace rebuilds a fresh game. Return keeps heroes and
		/// equips but resets gold, stage and gold-priced upgrade codes ending in "Stat", and
		/// increments fellowshipCount. Merge only adds upgrade levels and quest values whose keys
		/// are missing.
		/// </summary>
		public enum ResetBaseType
		{
			AllReplace,
			Return,
			Merge
		}
		
		/// <summary>
		/// AddJewel floors heroScroll, heroBook and diamond when adding, truncates the stone counts
		/// to int, and adds to gold unchanged.
		/// </summary>
		public ObscuredDouble gold;
		public ObscuredDouble heroScroll;
		public ObscuredDouble heroBook;
		public ObscuredDouble diamond;
		public ObscuredDouble equipPiece;
		public ObscuredDouble wpnStone;
		public ObscuredDouble armStone;
		public ObscuredDouble accStone;
		public ObscuredDouble skyStone;
		
		public ObscuredInt money;
		
		public ObscuredInt fellowshipCount;
		/// <summary>
		/// stage is the level being played. currentTopClearStage is the best clear of the current
		/// run and is reset by Return. topClearStage is the all-time best and is only cleared by
		/// AllReplace. stackedStageCount grows once per new run-best clear.
		/// </summary>
		public ObscuredInt stage;
		public ObscuredInt currentTopClearStage;
		public ObscuredInt stackedStageCount;
		public ObscuredInt topClearStage;
		
		/// <summary>
		/// Both clocks advance together in AddElapsedTime. Return zeroes only virtualElapsedTime,
		/// while AllReplace zeroes both.
		/// </summary>
		public ObscuredDouble virtualElapsedTime;
		public ObscuredDouble realElapsedTime;
		
		public DateTime dailyPackStart = MFHttpManager.ServerNow;
		/// <summary>
		/// Starts one month before the server time at construction, and ResetDatas and the Init
		/// migration restore that same offset.
		/// </summary>
		public DateTime packageInitTime = MFHttpManager.ServerNow.AddMonths(-1);
		public ObscuredInt dailyPackReward = 0;
		
		public DateTime questDateTime = MFHttpManager.ServerNow;
		
		/// <summary>
		/// These four fields are reset together by CheckForResetWeekDungeon on the first call that
		/// falls on a new local date, which sets weekDungeonTry back to -1.
		/// </summary>
		public DayOfWeek weekDungeonSelectedDayOfWeek = MFHttpManager.ServerNow.ToLocalTime().DayOfWeek;
		public DateTime weekDungeonDateTime = MFHttpManager.ServerNow;
		public List<DayOfWeek> weekDungeonRewards = new List<DayOfWeek>();
		public ObscuredInt weekDungeonTry = -1;
		
		public ObscuredInt equipMax;
		
		public ObscuredLong lastCreatedId;
		/// <summary>
		/// Set by RemoveLog to the id up to which logs were trimmed.
		/// </summary>
		public ObscuredLong remoteCreatedId;
		
		public ObscuredFloat powerUpRate;
		public ObscuredFloat speedUpRate;
		public ObscuredDouble superPotionRemainTime;

		public DateTime previousDateTime = MFHttpManager.ServerNow;
		
		public ObscuredInt overwrite;
		public ObscuredInt isIgnoreRank;
		public ObscuredString hackLogs = string.Empty;
		public ObscuredInt detectedHack;
		public ObscuredInt invalidPoint;
		public ObscuredInt invalidBot;
		public ObscuredInt invalidCheck;
		
		public List<MFLog> logs = new List<MFLog>();
		
		/// <summary>
		/// Init compares this as a string against migration thresholds and then overwrites it with
		/// the build version, so each migration block runs once per save.
		/// </summary>
		public ObscuredString dataVersion;

		public DateTime deviceDateTime = DateTime.UtcNow;

		/// <summary>
		/// Six counters, one per entry; AllReplace restores them to six zeros.
		/// </summary>
		public List<ObscuredInt> gradeBoxFailCounts = new List<ObscuredInt>() { 0, 0, 0, 0, 0, 0 };
		
		[JsonIgnore]
		public Dictionary<string, Stage> stages = new Dictionary<string, Stage>();
		
		/// <summary>
		/// Both dictionaries are keyed by upgrade base code. AddQuestValue and IsNeedRewardQuest
		/// read questValues with the indexer, so a quest key must already be present, which
		/// ResetDatas and the daily reset ensure.
		/// </summary>
		public Dictionary<string, ObscuredDouble> upgradeLevels = new Dictionary<string, ObscuredDouble>();
		public Dictionary<string, ObscuredDouble> questValues = new Dictionary<string, ObscuredDouble>();
		/// <summary>
		/// The last character of a material code is read as its grade by AddMaterial, for example
		/// "07_G5" gives "5".
		/// </summary>
		public Dictionary<string, ObscuredInt> materials = new Dictionary<string, ObscuredInt>();
		public Dictionary<string, ObscuredInt> petPieces = new Dictionary<string, ObscuredInt>();
		
		public List<ObscuredString> notiRewardedKeys = new List<ObscuredString>();
		public List<ObscuredLong> mailRewardedKeys = new List<ObscuredLong>();
		public List<ObscuredLong> worldBossRewardedKeys = new List<ObscuredLong>();

		/// <summary>
		/// heroes are owned and heroesInStore are for sale; GetAllHeros joins the two lists for
		/// initialization and verification.
		/// </summary>
		public List<Creature> heroes = new List<Creature>();
		public List<Creature> heroesInStore = new List<Creature>();

		/// <summary>
		/// Owned equips include skins and pets, but GetEquipCount leaves those two types out of the
		/// inventory limit. GetAllEquips joins all four lists.
		/// </summary>
		public List<Equip> equips = new List<Equip>();
		public List<Equip> equipsInStore = new List<Equip>();
		public List<Equip> skinsInStore = new List<Equip>();
		public List<Equip> petsInStore = new List<Equip>();
		public ObscuredString userName;
		public ObscuredInt isUserNameInput;
		public ObscuredDouble offensive;
		public ObscuredDouble defence;
		public ObscuredDouble explore;
		
		public ObscuredDouble equipFind;
		public ObscuredDouble materialFind;
		public ObscuredDouble goldFind;

		public ObscuredLong recommender;

		public List<Dungeon> hiddenDungeons = new List<Dungeon>();

		/// <summary>
		/// Used by CanMoveHero: at most HeroBattleMax heroes in Battle and at most HeroMax across
		/// Battle plus Rest.
		/// </summary>
		public static readonly ObscuredInt HeroBattleMax = 4;
		public static readonly ObscuredInt HeroMax = 10;
		public static readonly ObscuredInt ReturnMinStage = 50;

		/// <summary>
		/// Three saved loadouts, each mapping an equip id string to a hero id string. Init pads the
		/// list back to three entries so SaveEquipState can write any index from 0 to 2.
		/// </summary>
		public List<Dictionary<string, string>> equipStates = new List<Dictionary<string, string>>() {
			new Dictionary<string, string>(),
			new Dictionary<string, string>(),
			new Dictionary<string, string>()
		};
		/// <summary>
		/// Selects which loadout SaveEquipState overwrites.
		/// </summary>
		public ObscuredInt equipStateIndex = 0;

		/// <summary>
		/// Read through GetPvpEquipStateIndex, which returns 0 for unknown keys.
		/// </summary>
		public Dictionary<string, ObscuredInt> equipPvpStateIndexes = new Dictionary<string, ObscuredInt>();

		public ObscuredInt levelUpGap = 1;

		public ObscuredString lastMiniBossCode;
		public ObscuredString lastLoginTime;

		/// <summary>
		/// LockProperties records the state that VerifyProperties is later checked against, as
		/// AddVerifyLog pairs them, so a new instance starts out consistent.
		/// </summary>
		public Player()
		{
			LockProperties();
		}

		/// <summary>
		/// Many methods below go through main instead of this, so they act on the global player
		/// even when called on another Player instance.
		/// </summary>
		public static Player main {
			get {
				return DataManager.Instance.player;
			}
		}

		~Player()
		{
		}

		/// <summary>
		/// Replaces every static event with an empty lambda. This drops all subscribers, which
		/// otherwise outlive any Player instance, and keeps Invoke calls from ever seeing null.
		/// </summary>
		public void ResetActions()
		{
			AddedJewelEvent = (Jewel.Type a, string b, double c) => {};
			ArrivedStageEvent = (Stage a) => {};
			AddedStageEvent = (Stage a) => {};
			VictoryStageEvent = (Stage a) => {};
			DefeatStageEvent = (Stage a) => {};
			RewardedStageEvent = (Stage a) => {};
			UpdatedEquipEvent = (Equip a) => {};
			AddedEquipEvent = (Equip a) => {};
			RemovedEquipEvent = (Equip a) => {};
			UpdatedMaterialEvent = (string a, double b) => {};
			UpdatedUpgardeLevelEvent = (string a, double b) => {};
			UpdatedHeroEvent = (Creature a) => {};
			UpdatedHeroEquipEvent = (Creature a) => {};
			UpdatedHeroPlaceEvent = (Creature a) => {};
			UpdatedHeroLevelEvent = (Creature a) => {};
			AddedCreatureEvent = (CreatureSprite a) => {};
			DieOrLiveCreatureEvent = (CreatureSprite a) => {};
			WakeUpCreatureEvent = (CreatureSprite a) => {};
			PlayerLoadCompletedEvent = () => {};
			UpdatedQuestEvent = (string a) => {};
			UpdatedDungeonEvent = () => {};
			UpdatedRankEvent = () => {};
			UpdatedMailEvent = () => {};
			UpdatedWorldBossEvent = () => {};
			UpdatedLevelUpGapEvent = (int a) => {};
			UpdatedPassiveAbility = () => {};
		}

		public void Init()
		{
			// Equips are initialized first so that VerifyEquipStates and hero setup see ready
			// equip objects.
			foreach(var equip in GetAllEquips()) {
				equip.Init();
				equip.CalculateAbility();
			}

			VerifyEquipStates();

			// Checks every pair of passive skills on each owned or store hero. When two codes
			// match, the earlier slot i is replaced with a random passive chosen from the current
			// code list and class, and the change is logged under a title that tells owned heroes
			// from store heroes. If no replacement is returned, the duplicate stays.
			foreach(var hero in GetAllHeros()) {
				hero.Init();
				for(int i = 0; i < hero.passiveSkillCodes.Count - 1; i++) {
					for(int j = i + 1; j < hero.passiveSkillCodes.Count; j++) {
						if(hero.passiveSkillCodes[i] == hero.passiveSkillCodes[j]) {
							var newSkillBase = SkillBase.GetRandomPassiveSkillBase(hero.passiveSkillCodes.ConvertAll(x => (string) x), hero.creatureBase.classType);
							if(newSkillBase != null) {
								if(heroes.Contains(hero)) {
									AddLog("HeroSBugFix", (int) hero.grade, hero.id + "." + (string) hero.passiveSkillCodes[i] + "." + newSkillBase.code, false);
								} else {
									AddLog("HeroSStoreBugFix", (int) hero.grade, hero.id + "." + (string) hero.passiveSkillCodes[i] + "." + newSkillBase.code, false);
								}
								hero.passiveSkillCodes[i] = newSkillBase.code;
							}
						}
					}
				}
			}

			// A second Init and CalculateAbility pass so that hero abilities reflect any passives
			// repaired above.
			foreach(var hero in GetAllHeros()) {
				hero.Init();
				hero.CalculateAbility();
			}

			// Only owned heroes re-attach equipment, and only from the owned equips list.
			foreach(var hero in heroes) {
				hero.ResetEquipsFromBag(equips);
			}
			while(equipStates.Count < 3) {
				equipStates.Add(new Dictionary<string, string>());
			}
			
			// String CompareTo returning -1 means the saved version sorts before the threshold. A
			// null dataVersion takes every migration branch.
			if(dataVersion == null || ((string) dataVersion).CompareTo("1.5.0") == -1) {
				RefreshHiddenDungeons();
				packageInitTime = MFHttpManager.ServerNow.AddMonths(-1);
			}
			
			// Drops quest and upgrade entries whose codes no longer exist in upgradeBases, so
			// later loops over these dictionaries only meet known codes.
			if(dataVersion == null || ((string) dataVersion).CompareTo("1.5.4") == -1) {
				var questValueKeys = new List<string>(questValues.Keys.ToArray());

				foreach(var questValueKey in questValueKeys) {
					if(!DataManager.Instance.upgradeBases.ContainsKey(questValueKey)) {
						questValues.Remove(questValueKey);
						upgradeLevels.Remove(questValueKey);
					}
				}
			}

			// Grants an accessory to players with topClearStage of 1500 or more, then relocks
			// every equip, hero and the player so the verification baseline includes the new data.
			if(dataVersion == null || ((string) dataVersion).CompareTo("1.7.0") == -1) {
				if(topClearStage >= 1500) {
					var equip = new Equip(EquipBase.GetRandomEquipBase(6, EquipBase.Type.Acc), 0, 1500, "StgB_1500", false);
					equips.Add(equip);
				}

				foreach(var equip in GetAllEquips()) {
					equip.LockProperties();
				}
				foreach(var hero in GetAllHeros()) {
					hero.LockProperties();
				}

				LockProperties();
			}

			if(dataVersion == null || ((string) dataVersion).CompareTo("1.8.7") == -1) {
				// Saves with a null or very old version already got pet dungeons in the first
				// migration block, because RefreshHiddenDungeons calls AddPetDungeons. Only newer
				// saves get them here, which avoids adding them twice.
				if(dataVersion != null && ((string) dataVersion).CompareTo("1.5.0") != -1) {
					AddPetDungeons();
				}
				// Sorts hidden dungeons by apearLv, highest first, matching the order
				// RefreshHiddenDungeons produces.
				hiddenDungeons.Sort((x, y) => y.apearLv.CompareTo(x.apearLv));
				RefreshPetStore();
				RefreshSkinStore();
			}
			
			dataVersion = GameManager.Instance.buildInfo.versionName;
			lastLoginTime = AccountManager.Instance.account.lastLoginTime;
			PlayerLoadCompletedEvent();
		}

		/// <summary>
		/// Returns a new list, so callers can count or change it without touching heroes.
		/// </summary>
		public List<Creature> GetHeroes(Creature.Type type)
		{
			List<Creature> ret = new List<Creature>();
			foreach(var hero in heroes) {
				if(hero.type == type) {
					ret.Add(hero);
				}
			}
			return ret;
		}

		/// <summary>
		/// Static events are shared by all Player instances. Subscribers stay attached across
		/// reloads until ResetActions is called.
		/// </summary>
		public static System.Action<Jewel.Type, string, double> AddedJewelEvent = (Jewel.Type a, string b, double c) => {};

		public static System.Action<Equip> UpdatedEquipEvent = (Equip a) => {};
		public static System.Action<Equip> RemovedEquipEvent = (Equip a) => {};
		public static System.Action<Equip> AddedEquipEvent = (Equip a) => {};

		public static System.Action<Stage> ArrivedStageEvent = (Stage a) => {};
		public static System.Action<Stage> AddedStageEvent = (Stage a) => {};
		public static System.Action<Stage> VictoryStageEvent = (Stage a) => {};
		public static System.Action<Stage> DefeatStageEvent = (Stage a) => {};
		public static System.Action<Stage> RewardedStageEvent = (Stage a) => {};
		
		public static System.Action<Creature> UpdatedHeroEvent = (Creature a) => {};
		public static System.Action<Creature> UpdatedHeroEquipEvent = (Creature a) => {};
		public static System.Action<Creature> UpdatedHeroLevelEvent = (Creature a) => {};
		public static System.Action<Creature> UpdatedHeroPlaceEvent = (Creature a) => {};

		public static System.Action<CreatureSprite> AddedCreatureEvent = (CreatureSprite a) => {};
		public static System.Action<CreatureSprite> DieOrLiveCreatureEvent = (CreatureSprite a) => {};
		public static System.Action<CreatureSprite> WakeUpCreatureEvent = (CreatureSprite a) => {};
		
		public static System.Action PlayerLoadCompletedEvent = () => {};
		
		public static System.Action<string, double> UpdatedMaterialEvent = (string a, double b) => {};
		public static System.Action<string, double> UpdatedUpgardeLevelEvent = (string a, double b) => {};
		public static System.Action<string> UpdatedQuestEvent = (string a) => {};
		public static System.Action UpdatedDungeonEvent = () => {};
		public static System.Action UpdatedRankEvent = () => {};
		public static System.Action UpdatedMailEvent = () => {};
		public static System.Action UpdatedWorldBossEvent = () => {};
		public static System.Action<int> UpdatedLevelUpGapEvent = (int a) => {};
		public static System.Action UpdatedPassiveAbility = () => {};

		public int GetPvpEquipStateIndex(string key)
		{
			ObscuredInt index;
			if(equipPvpStateIndexes.TryGetValue(key, out index)) {
				return index;
			}
			return 0;
		}

		/// <summary>
		/// Rebuilds each loadout and keeps only the pairs whose equip and hero are both still
		/// owned. For example, after hero 42 is sold, every entry whose value is "42" is dropped.
		/// long.Parse throws if a stored id is not numeric.
		/// </summary>
		public void VerifyEquipStates()
		{
			for(int i = 0 ; i < equipStates.Count; i++) {
				var newDic = new Dictionary<string, string>();
				foreach(var keyvalue in equipStates[i]) {
					long equipId = long.Parse(keyvalue.Key);
					long heroId = long.Parse(keyvalue.Value);
					if(equips.Exists(x => (long) x.id == equipId) && heroes.Exists(x => (long) x.id == heroId)) {
						newDic.Add(keyvalue.Key, keyvalue.Value);
					}
				}
				equipStates[i] = newDic;
			}
		}

		/// <summary>
		/// True if the equip's id is a key in any of the loadouts.
		/// </summary>
		public bool ExistsEquipStates(Equip equip)
		{
			string id = equip.id.ToString();
			for(int i = 0 ; i < equipStates.Count; i++) {
				if(equipStates[i].ContainsKey(id)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Snapshots every owned equip that has a nonzero equipHeroId into slot equipStateIndex and
		/// replaces whatever that slot held.
		/// </summary>
		public void SaveEquipState()
		{
			var newDic = new Dictionary<string, string>();
			foreach(var equip in equips) {
				if(equip.equipHeroId != 0) {
					newDic.Add(equip.id.ToString(), equip.equipHeroId.ToString());
				}
			}
			equipStates[(int) equipStateIndex] = newDic;
		}

		/// <summary>
		/// The mini-boss stages 5 and 30 are created only while topClearStage is below them. Boss
		/// stages then fill every multiple of 50 up to 250 levels past the current level, rounded
		/// up to 50. For example, 120 gives ceil(2.4)*50+250 = 400, so bosses exist at 50 through
		/// 400. Existing keys are never replaced.
		/// </summary>
		public void CheckBossStages(int currentStageLevel)
		{
			if(main.topClearStage < 5 && !main.stages.ContainsKey("5")) {
				var stage = Stage.CreateStageMiniBoss(5, new Jewel(Jewel.Type.HeroBook, 15, "MiniB.5"));
				main.stages["5"] = stage;
				AddedStageEvent.Invoke(stage);
			}

			if(main.topClearStage < 30 && !main.stages.ContainsKey("30")) {
				var stage = Stage.CreateStageMiniBoss(30, new EquipDice(EquipDice.Type.Random, 3, 1, 30, "MiniB.30", false));
				main.stages["30"] = stage;
				AddedStageEvent.Invoke(stage);
			}
			
			int end = Mathf.CeilToInt(currentStageLevel / 50f) * 50 + 250;
			for(int i = 50; i <= end; i += 50) {
				if(!main.stages.ContainsKey(i.ToString())) {
					var stage = Stage.CreateStageBoss(i);
					main.stages[i.ToString()] = stage;
					AddedStageEvent.Invoke(stage);
				}
			}
		}

		/// <summary>
		/// Levels below 1 are clamped to 1 and boss stages are ensured first. A stored stage is
		/// returned if present. Otherwise a new, unstored stage is built on every call: a mini-boss
		/// for multiples of 10 and a normal stage for the rest. Multiples of 50 are already stored
		/// as bosses, so 70 gives a mini-boss and 100 gives the stored boss.
		/// </summary>
		public Stage GetStage(int lv)
		{
			if(lv < 1) {
				lv = 1;
			}
			CheckBossStages(lv);
			
			Stage stage = null;
			if(stages.ContainsKey(lv.ToString())) {
				stage = stages[lv.ToString()];
			} else {
				if(lv % 10 == 0) {
					stage = Stage.CreateStageMiniBoss(lv);
				} else {
					stage = Stage.CreateNormalStage(lv);
				}
			}
			return stage;
		}

		/// <summary>
		/// A new run-best level updates stackedStageCount, the stack leaderboard and the weekly and
		/// daily stage quests. A new all-time best separately updates the achievement and top-stage
		/// leaderboard.
		/// </summary>
		public void ClearStage(int level)
		{
			VerifyAction(() => {
				stage = level;
				if(currentTopClearStage < stage) {
					currentTopClearStage = stage;
					stackedStageCount++;
					WorldManager.Instance.UpdateStackStageLeaderboard();
					AddQuestValue("QuestWeekTotalStage", 1);
					AddQuestValue("QuestDayTotalStage", 1);
				}
				if(topClearStage < stage) {
					topClearStage = stage;
					WorldManager.Instance.UpdateTopStageArchivement();
					WorldManager.Instance.UpdateTopStageLeaderboard();
				}
			});
		}

		public void MoveStage(int level)
		{
			VerifyAction(() => {
				stage = level;
			});
		}

		/// <summary>
		/// Four grade tiers, each holding two hero codes; draws for higher slots reach into higher
		/// tiers.
		/// </summary>
		public void RefreshHeroStore()
		{
			heroesInStore.Clear();
			var gradePoolList = new List<List<string>>()
			{
				new List<string>() {Creature.HeroCode.Hunter.ToString(), Creature.HeroCode.Healer.ToString()},
				new List<string>() {Creature.HeroCode.Crusader.ToString(), Creature.HeroCode.Berserker.ToString()},
				new List<string>() {Creature.HeroCode.Wizard.ToString(), Creature.HeroCode.Thief.ToString()},
				new List<string>() {Creature.HeroCode.Knight.ToString(), Creature.HeroCode.Shaman.ToString()}
			};

			var upgradeBase = UpgradeBase.GetBase("HeroBuyRefresh");
			
			// Below level 5 of HeroBuyRefresh, owned hero codes are taken out of the pools, but
			// only while a pool holds more than one code, so this step never empties a pool.
			if(upgradeBase.currentLevel < 5) {
				foreach(var hero in heroes) {
					foreach(var list in gradePoolList) {
						if(list.Count > 1) {
							list.Remove(hero.creatureBase.code);
						}
					}
				}
			}
			
			// Slot i draws from tiers 0 to i+1: slot 0 uses tiers 0 and 1, and slot 2 and slot 3
			// use all four. Slot 0 is forced to Hunter at refresh level 0. Each picked code is
			// removed from every pool so no code repeats. Heroes are grade i+2 with i+1 random
			// passives, and a slot with an empty pool is skipped.
			for(int i = 0; i < gradePoolList.Count; i++) {
				var poolList = new List<string>();
				for(int j = 0; j <= i + 1 && j < gradePoolList.Count; j++) {
					poolList.AddRange(gradePoolList[j]);
				}
				if(poolList.Count == 0) {
					continue;
				}
				if(i == 0 && UpgradeBase.GetBase("HeroBuyRefresh").currentLevel == 0) {
					poolList = new List<string>() { Creature.HeroCode.Hunter.ToString() };
				}
				var code = poolList[UnityEngine.Random.Range(0, poolList.Count)];
				var hero = new Creature(code, Creature.Side.Left, Creature.Type.Rest, 0, i + 2, Creature.Status.Idle);
				hero.AddRandomPassiveSkill(i + 1);
				heroesInStore.Add(hero);
				foreach(var list in gradePoolList) {
					list.Remove(code);
				}
			}
			// Sorted by GradeCompare and then reversed.
			heroesInStore.Sort(Creature.GradeCompare);
			heroesInStore.Reverse();
		}

		/// <summary>
		/// One random base for each grade from 2 to 5 and each equip type except Skin and Pet.
		/// </summary>
		public void RefreshEquipStore()
		{
			equipsInStore.Clear();
			for(int i = 2; i <= 5; i++) {
				foreach(EquipBase.Type type in Enum.GetValues(typeof(EquipBase.Type))) {
					if(type == EquipBase.Type.Skin || type == EquipBase.Type.Pet) {
						continue;
					}
					var equipBase = EquipBase.GetRandomEquipBase(i, type);
					equipsInStore.Add(new Equip(equipBase, 0, 0, "Store"));
				}
			}
			equipsInStore.Sort(Equip.GradeCompare);
			equipsInStore.Reverse();
		}

		/// <summary>
		/// Picks four distinct hero codes by removing each pick from the list, then adds one
		/// grade-6 skin for each. HeroCode has at least the eight codes used in RefreshHeroStore,
		/// so four draws never run out.
		/// </summary>
		public void RefreshSkinStore()
		{
			skinsInStore.Clear();
			var list = Enum.GetValues(typeof(Creature.HeroCode)).Cast<Creature.HeroCode>().ToList();
			for(int i = 0; i < 4; i++) {
				var code = list[UnityEngine.Random.Range(0, list.Count)];
				list.Remove(code);
				var skinBase = EquipBase.GetRandomEquipBase(6, EquipBase.Type.Skin, code.ToString());
				skinsInStore.Add(new Equip(skinBase, 0, 0, "Store"));
			}
		}

		/// <summary>
		/// Grades 4, 5 and 6 plus one extra grade from the integer Random.Range(4, 6), which
		/// excludes 6 and so gives 4 or 5. That makes four pets, each a random base of its grade.
		/// </summary>
		public void RefreshPetStore()
		{
			petsInStore.Clear();
			var gradeList = new List<int>() { 4, 5, 6 };
			gradeList.Add(UnityEngine.Random.Range(4, 6));
			foreach(var grade in gradeList) {
				var petBases = EquipBase.Find(EquipBase.Type.Pet, grade);
				petsInStore.Add(new Equip(petBases[UnityEngine.Random.Range(0, petBases.Count)], 0, 0, "Store"));
			}
			petsInStore.Sort(Equip.GradeCompare);
			petsInStore.Reverse();
		}

		/// <summary>
		/// apearLv is the level scaled by a random factor from 1.0 to 1.3 and truncated, so level
		/// 200 appears between 200 and 260. The integer Random.Range(1, 6) gives dice types 1 to 5.
		/// </summary>
		public Dungeon MakeTreasureDungeon(int grade, int index, int indexCount)
		{
			int level = Equip.GetHiddenLvDice(grade, index, indexCount);
			int apearLv = (int) (level * UnityEngine.Random.Range(1.0f, 1.3f));
			int diceType = UnityEngine.Random.Range(1, 6);
			return Dungeon.CreateTreasureDungeon(level, apearLv, grade, (EquipDice.Type) diceType);
		}

		/// <summary>
		/// Seven attempts, with level 500+300i plus 0 to 499, so i=0 gives 500 to 999 and i=6 gives
		/// 2300 to 2799. An attempt with no matching pet adds nothing.
		/// </summary>
		public void AddPetDungeons()
		{
			for(int i = 0; i < 7; i++) {
				int level = 500 + i * 300 + UnityEngine.Random.Range(0, 500);
				var pets = CreatureBase.GetPets(level, 1000);
				if(pets.Count > 0) {
					var petDungeon = Dungeon.CreatePetDungeon(level, pets[UnityEngine.Random.Range(0, pets.Count)].code);
					hiddenDungeons.Add(petDungeon);
				}
			}
		}

		/// <summary>
		/// Two grade-3 and grade-4 dungeons appear at a third of their level. Grades 3, 4 and 5
		/// then add 5, 6 and 7 indexed dungeons, for 20 treasure dungeons in total. Pet dungeons
		/// are added last, and the list is sorted by apearLv, highest first.
		/// </summary>
		public void RefreshHiddenDungeons()
		{
			hiddenDungeons.Clear();
			for(int i = 3; i <= 4; i++) {
				var dungeon = MakeTreasureDungeon(i, 0, int.MaxValue);
				dungeon.apearLv = dungeon.level / 3;
				hiddenDungeons.Add(dungeon);
			}

			for(int i = 3; i <= 5; i++) {
				int count = i + 2;
				for(int j = 0; j < count; j++) {
					hiddenDungeons.Add(MakeTreasureDungeon(i, j, count));
				}
			}
			
			AddPetDungeons();

			hiddenDungeons.Sort((x, y) => y.apearLv.CompareTo(x.apearLv));
		}
		
		/// <summary>
		/// The last Battle hero can never be moved, even to Battle. Moving into Battle needs fewer
		/// than HeroBattleMax there. Moving to Rest is always allowed from Battle; otherwise Battle
		/// plus Rest must be below HeroMax. For example, with 3 in Battle, a move to Battle is
		/// allowed.
		/// </summary>
		public bool CanMoveHero(Creature creature, Creature.Type targetType)
		{
			int battleCount = main.GetHeroes(Creature.Type.Battle).Count;
			if(creature.type == Creature.Type.Battle && battleCount == 1) {
				return false;
			}
			if(targetType == Creature.Type.Battle) {
				if(battleCount < HeroBattleMax) {
					return true;
				}
			} else if(targetType == Creature.Type.Rest) {
				if(creature.type == Creature.Type.Battle) {
					return true;
				}
				int restCount = main.GetHeroes(Creature.Type.Rest).Count;
				if(battleCount + restCount < HeroMax) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Every slot is unequipped first so the items stay in the bag. Hero scrolls and any hero
		/// books are refunded, then VerifyEquipStates drops loadout entries that point to the sold
		/// hero.
		/// </summary>
		public void SellHero(Creature creature)
		{
			foreach(EquipBase.Type type in Enum.GetValues(typeof(EquipBase.Type))) {
				creature.EquipChange(null, type);
			}
			AddJewel((double) creature.stackedHeroScroll, Jewel.Type.HeroScroll, string.Empty, "SellH_" + creature.grade);
			var sellHeroBookCount = creature.GetSellHeroBookCount();
			if(sellHeroBookCount > 0) {
				AddJewel(sellHeroBookCount, Jewel.Type.HeroBook, string.Empty, "SellH_" + creature.grade);
			}
			heroes.Remove(creature);
			VerifyEquipStates();
			UpdatedHeroEvent.Invoke(creature);
			UpdatedHeroPlaceEvent.Invoke(creature);
		}
		
		/// <summary>
		/// The type is changed inside the creature's own VerifyAction, heroes is re-sorted, and the
		/// analytics value is 1 for Battle and -1 otherwise.
		/// </summary>
		public void MoveHero(Creature creature, Creature.Type targetType)
		{
			creature.VerifyAction(() => {
				creature.type = targetType;
			});
			heroes.Sort(Creature.NormalCompare);
			UpdatedHeroEvent.Invoke(creature);
			UpdatedHeroPlaceEvent.Invoke(creature);
			GameManager.Instance.LogEvent("HeroMove", (string) creature.creatureBase.code, creature.grade.ToString(), targetType == Creature.Type.Battle ? 1 : -1);
		}
		
		/// <summary>
		/// The hero is added to heroes before the check, so it counts toward the limits. Battle is
		/// tried first and Rest is the fallback.
		/// </summary>
		public void BuyHero(Creature creature)
		{
			heroesInStore.Remove(creature);
			heroes.Add(creature);
			if(CanMoveHero(creature, Creature.Type.Battle)) {
				MoveHero(creature, Creature.Type.Battle);
			} else {
				MoveHero(creature, Creature.Type.Rest);
			}
			GameManager.Instance.LogEvent("HeroBuy", (string) creature.creatureBase.code, creature.grade.ToString(), 1);
			WorldManager.Instance.UpdateHeroGradeCountArchivement();
		}

		/// <summary>
		/// Passes the name codes of owned heroes so NameBase.GetBase can choose from them.
		/// </summary>
		public NameBase MakeName(CreatureBase.Gender gender)
		{
			var nameCodeList = new List<int>();
			foreach(var hero in main.heroes) {
				nameCodeList.Add(hero.userNameCode);
			}
			return NameBase.GetBase(gender, nameCodeList);
		}

		/// <summary>
		/// An equip already in the list is not added again. isSaveOnly skips events and
		/// achievements. Grade 5 and above logs a non-empty equip log and requests a delayed server
		/// save.
		/// </summary>
		public void AddEquip(Equip equip, bool isSaveOnly = false)
		{
			if(!equips.Contains(equip)) {
				equips.Add(equip);
			}
			if(isSaveOnly) {
				return;
			}
			AddedEquipEvent.Invoke(equip);
			WorldManager.Instance.UpdateEquipGradeCountArchivement();
			int grade = equip.equipBase.grade;
			if(grade >= 5) {
				if(equip.log != null && (string) equip.log != string.Empty) {
					AddLog("Equip" + equip.equipBase.grade, 1, equip.log, false);
				}
				DataManager.Instance.SaveWithServerDelay(true);
			}
		}
		
		/// <summary>
		/// An existing key is adjusted by count, which may be negative. A new key is only created
		/// for a positive count. The grade-5 log is summed with the previous entry, and the event
		/// fires even when nothing was stored.
		/// </summary>
		public void AddMaterial(string materialCode, int count, string log)
		{
			if(materials.ContainsKey(materialCode)) {
				VerifyAction(() => {
					materials[materialCode] = (int) materials[materialCode] + count;
				});
			} else {
				if(count > 0) {
					VerifyAction(() => {
						materials.Add(materialCode, count);
					});
				}
			}
			string gradeStr = materialCode.Substring(materialCode.Length - 1);
			if(gradeStr == "5") {
				AddLog("Mat" + gradeStr, count, log, true);
			}
			UpdatedMaterialEvent.Invoke(materialCode, count);
		}

		public int GetMaterial(string materialCode)
		{
			if(materials.ContainsKey(materialCode)) {
				return (int) materials[materialCode];
			}
			return 0;
		}

		public int GetPetPiece(string code)
		{
			if(petPieces.ContainsKey(code)) {
				return (int) petPieces[code];
			}
			return 0;
		}

		/// <summary>
		/// The equip is taken off its hero first, then removed and refunded as equip pieces divided
		/// by divValue, plus any upgrade stones of the matching treasure type.
		/// </summary>
		public void DisassemblyEquip(Equip equip, float divValue = 2)
		{
			if(equip.equipHeroId != 0) {
				equip.equipHero.EquipChange(null, equip.equipBase.type);
			}
			equips.Remove(equip);
			AddJewel(equip.GetDisassemblyStoneCount(divValue), Jewel.Type.EquipPiece, string.Empty, "DisE_" + equip.equipBase.grade);
			var upgradeStoneCount = equip.GetDisassemblyUpgradeStoneCount();
			if(upgradeStoneCount > 0) {
				AddJewel(upgradeStoneCount, Jewel.TreasureTypeFromEquipType(equip.equipBase.type), string.Empty, "DisE_" + equip.equipBase.grade);
			}
			RemovedEquipEvent.Invoke(equip);
			
			main.AddQuestValue("QuestDayDisassemblyEquip", 1);
		}

		public int GetEquipCount()
		{
			int count = 0;
			foreach(var equip in equips) {
				if(equip.equipBase.type != EquipBase.Type.Skin && equip.equipBase.type != EquipBase.Type.Pet) {
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// equipMax plus the bonus value of a specific upgrade base, counted only once that base is
		/// at max level.
		/// </summary>
		public int GetEquipMaxCount()
		{
			var isAdsRemoved = UpgradeBase.GetBase("com.raldara.infinity.noads");
			return equipMax + (isAdsRemoved.isMaxLevel() ? (int) isAdsRemoved.GetValue() : 0);
		}

		/// <summary>
		/// With 19 equips and a limit of 20, one more fits (20 &lt;= 20) but two do not.
		/// </summary>
		public bool IsEquipSpace(int space = 1)
		{
			return GetEquipCount() + space <= GetEquipMaxCount();
		}

		/// <summary>
		/// Compares local calendar dates, so the reset happens once on the first call of each new
		/// local day.
		/// </summary>
		void CheckForResetWeekDungeon()
		{
			if(MFHttpManager.ServerNow.ToLocalTime().Date > weekDungeonDateTime.ToLocalTime().Date) {
				weekDungeonDateTime = MFHttpManager.ServerNow;
				weekDungeonSelectedDayOfWeek = weekDungeonDateTime.ToLocalTime().DayOfWeek;
				weekDungeonRewards.Clear();
				weekDungeonTry = -1;
			}
		}
		/// <summary>
		/// Counts occurrences of day from start to end, both inclusive: whole weeks plus one if the
		/// remaining days reach back to that weekday. For example, a span of 3 days ending on
		/// Wednesday with day Sunday gives 0 weeks, remainder 3, before 3, so 1.
		/// </summary>
		private static int CountDays(DayOfWeek day, DateTime start, DateTime end)
		{
			var timeSpan = end - start;
			int addCount = (int) Math.Floor(timeSpan.TotalDays / 7);
			int remainDays = (int) (timeSpan.TotalDays % 7);
			int before = (int) end.DayOfWeek - (int) day;
			if(before < 0) { //is after
				before += 7;
			}
			if(remainDays >= before) {
				addCount += 1;
			}
			return addCount;
		}

		/// <summary>
		/// Runs once per new local date. It zeroes StoreFreeDiamond and every QuestDay entry.
		/// QuestWeek entries are reset only when a Sunday falls between the last reset date and
		/// yesterday, so after a Saturday reset, Sunday keeps the weekly values and Monday clears
		/// them.
		/// </summary>
		void CheckForResetQuestValues()
		{
			if(MFHttpManager.ServerNow.ToLocalTime().Date > questDateTime.ToLocalTime().Date) {
				VerifyAction(() => {
					upgradeLevels["StoreFreeDiamond"] = 0;

					bool weekReset = false;
					if(CountDays(DayOfWeek.Sunday, questDateTime.ToLocalTime().Date, MFHttpManager.ServerNow.ToLocalTime().AddDays(-1).Date) > 0) {
						weekReset = true;
					}

					foreach(var upgradeBase in DataManager.Instance.upgradeBases.Values) {
						if(upgradeBase.code.StartsWith("QuestDay")) {
							questValues[upgradeBase.code] = 0;
							upgradeLevels[upgradeBase.code] = 0;
						}
						
						if(weekReset && upgradeBase.code.StartsWith("QuestWeek")) {
							questValues[upgradeBase.code] = 0;
							upgradeLevels[upgradeBase.code] = 0;
						}
					}
					
					questDateTime = MFHttpManager.ServerNow;
				});
			}
		}

		public void CheckForResetTimeContents() {
			CheckForResetQuestValues();
			CheckForResetWeekDungeon();
		}

		/// <summary>
		/// ProgressMax upgrades are reset to their max level and the others to 0, under the rule
		/// for each mode. Quest values are zeroed for AllReplace, and for Merge only where missing.
		/// </summary>
		public void ResetDatas(ResetBaseType resetBaseType)
		{
			VerifyAction(() => {
				foreach(var upgradeBase in DataManager.Instance.upgradeBases.Values) {
					string code = upgradeBase.code;
					if(resetBaseType == ResetBaseType.AllReplace ||
						resetBaseType == ResetBaseType.Merge && !upgradeLevels.ContainsKey(code) ||
						resetBaseType == ResetBaseType.Return && upgradeBase.jewelType == Jewel.Type.Gold && upgradeBase.code.EndsWith("Stat")) {
							if(upgradeBase.type == UpgradeBase.Type.ProgressMax) {
								upgradeLevels[code] = upgradeBase.maxLevel;
							} else {
								upgradeLevels[code] = 0;
							}
					}
					
					if(upgradeBase.code.StartsWith("Quest")) {
						if(resetBaseType == ResetBaseType.AllReplace || resetBaseType == ResetBaseType.Merge && !questValues.ContainsKey(code)) {
							questValues[upgradeBase.code] = 0;
						}
					}
				}
				
				if(resetBaseType == ResetBaseType.AllReplace) {
					lastLoginTime = string.Empty;
					realElapsedTime = 0;
					virtualElapsedTime = 0;
					userName = AccountManager.Instance.account.name;
					isUserNameInput = 0;
					previousDateTime = MFHttpManager.ServerNow;
					offensive = 0;
					defence = 0;
					explore = 0;
					equipFind = 0;
					materialFind = 0;
					goldFind = 0;
					recommender = 0;
					
					superPotionRemainTime = 0;
					powerUpRate = 0;
					speedUpRate = 0;
					
					heroScroll = 0;
					heroBook = 0;
					diamond = 0;
					skyStone = 0;
					equipPiece = 0;
					wpnStone = 0;
					armStone = 0;
					accStone = 0;
					
					dailyPackStart = MFHttpManager.ServerNow;
					packageInitTime = MFHttpManager.ServerNow.AddMonths(-1);
					dailyPackReward = 0;
					
					logs.Clear();
					
					fellowshipCount = 1;
					stackedStageCount = 0;
					topClearStage = 0;

					equipMax = 20;
					
					heroes.Clear();
					heroesInStore.Clear();
					equips.Clear();
					equipsInStore.Clear();
					skinsInStore.Clear();
					petsInStore.Clear();
					materials.Clear();
					petPieces.Clear();
					
					mailRewardedKeys.Clear();
					worldBossRewardedKeys.Clear();

					foreach(var dic in equipStates) {
						dic.Clear();
					}
					equipStateIndex = 0;
					equipPvpStateIndexes.Clear();

					levelUpGap = 1;
					
					var heroBerserker = new Creature(Creature.HeroCode.Berserker.ToString(), Creature.Side.Left, Creature.Type.Battle, 0, 3, Creature.Status.Idle);
					heroBerserker.AddPassiveSkills(new List<string>() { "HpMax", "PhyicsRes" });
					heroBerserker.CalculateAbility();
					heroes.Add(heroBerserker);
					
					var heroHealer = new Creature(Creature.HeroCode.Healer.ToString(), Creature.Side.Left, Creature.Type.Battle, 0, 2, Creature.Status.Idle);
					heroHealer.AddPassiveSkills(new List<string>() { "CoolSpd" });
					heroHealer.CalculateAbility();
					heroes.Add(heroHealer);
					
					RefreshHeroStore();
					RefreshEquipStore();
					RefreshSkinStore();
					RefreshHiddenDungeons();
					
					// MinValue makes the following date check always pass, forcing the quest and
					// week-dungeon resets right away.
					questDateTime = DateTime.MinValue;
					CheckForResetQuestValues();

					weekDungeonDateTime = DateTime.MinValue;
					weekDungeonSelectedDayOfWeek = weekDungeonDateTime.ToLocalTime().DayOfWeek;
					CheckForResetWeekDungeon();

					gradeBoxFailCounts = new List<ObscuredInt>() { 0, 0, 0, 0, 0, 0 };
				}
				
				// A return run increments fellowshipCount.
				if(resetBaseType == ResetBaseType.Return) {
					fellowshipCount++;
				}
				
				// Both modes clear run progress. Stages are rebuilt lazily by GetStage, and hidden
				// dungeons are regenerated.
				if(resetBaseType == ResetBaseType.Return || resetBaseType == ResetBaseType.AllReplace) {
					gold = 0;
					stage = 1;
					currentTopClearStage = 0;
					virtualElapsedTime = 0;
					lastMiniBossCode = string.Empty;
					stages.Clear();
					RefreshHiddenDungeons();
					foreach(var hero in heroes) {
						hero.ResetStat();
					}
				}
				// Init re-runs equip and hero setup and fires PlayerLoadCompletedEvent.
				// dataVersion is not cleared, so its migration blocks are skipped for an
				// up-to-date save.
				Init();
			});
		}
		
		/// <summary>
		/// With canSum set, the value is merged into the last log when title and desc match and the
		/// signs agree, where zero matches either sign. For example, +5 then +3 gives 8, while +5
		/// then -2 adds a new entry.
		/// </summary>
		public void AddLog(string title, long value, string desc, bool canSum)
		{
			if(canSum && logs.Count > 0) {
				var lastLog = logs.Last();
				if(lastLog.title == title && lastLog.desc == desc && lastLog.value * value >= 0) {
					lastLog.value = lastLog.value + value;
					return;
				}
			}
			logs.Add(new MFLog(title, value, desc));
		}

		/// <summary>
		/// Drops every log up to and including the first one whose id is at least remoteCreatedId,
		/// or drops all logs if none qualifies. For example, ids 1 to 5 with remote 3 leave 4 and
		/// 5.
		/// </summary>
		public void RemoveLog(long remoteCreatedId)
		{
			int index = logs.FindIndex(x => (long) x.id >= remoteCreatedId);
			if(index < 0) {
				index = logs.Count - 1;
			}
			logs.RemoveRange(0, index + 1);
			this.remoteCreatedId = remoteCreatedId;
		}

		/// <summary>
		/// After a failed check the object is relocked, so the same mismatch is logged only once.
		/// </summary>
		public void AddVerifyLog(MFData aObject, string title, long id, string log)
		{
			if(!aObject.VerifyProperties()) {
				AddLog(title, id, log, false);
				aObject.LockProperties();
			}
		}

		public List<Equip> GetAllEquips()
		{
			var allEquips = new List<Equip>();
			allEquips.AddRange(equips);
			allEquips.AddRange(equipsInStore);
			allEquips.AddRange(skinsInStore);
			allEquips.AddRange(petsInStore);
			return allEquips;
		}

		public List<Creature> GetAllHeros()
		{
			var allHeroes = new List<Creature>();
			allHeroes.AddRange(heroes);
			allHeroes.AddRange(heroesInStore);
			return allHeroes;
		}

		/// <summary>
		/// Verifies the player, every equip and hero, and every base table. A trailing Save marker
		/// is removed before a new one is added, so consecutive saves leave a single marker.
		/// </summary>
		public void SendSaveLog()
		{
			AddVerifyLog(this, "VerifyP", 1, string.Empty);
			foreach(var equip in GetAllEquips()) {
				AddVerifyLog(equip, "VerifyE", equip.id, equip.log);
			}
			foreach(var hero in GetAllHeros()) {
				AddVerifyLog(hero, "VerifyH", hero.id, hero.grade + "_" + hero.level);
			}
			foreach(var equipBase in DataManager.Instance.equipBases.Values) {
				AddVerifyLog(equipBase, "VerifyEB", 1, equipBase.GetCode());
			}
			foreach(var upgradeBase in DataManager.Instance.upgradeBases.Values) {
				AddVerifyLog(upgradeBase, "VerifyUB", 1, upgradeBase.code);
			}
			foreach(var creatureBase in DataManager.Instance.creatureBases.Values) {
				AddVerifyLog(creatureBase, "VerifyCB", 1, creatureBase.code);
			}
			foreach(var skillBase in DataManager.Instance.skillBases.Values) {
				AddVerifyLog(skillBase, "VerifySB", 1, skillBase.code);
			}

			if(logs.Count > 0 && logs[logs.Count - 1].title == "Save") {
				logs.RemoveAt(logs.Count - 1);
			}
			AddLog("Save", 0, string.Empty, false);
		}

		/// <summary>
		/// Sets every currency to count. Materials cover 45 codes of the form "01_G3" to "15_G5",
		/// and pet pieces cover 27 codes from Pet + i(1-3) + j(0-2) + k(1-3). An event fires for
		/// each jewel type.
		/// </summary>
		public void ResetJewel(double count)
		{
			VerifyAction(() => {
				gold = count;
				heroScroll = Math.Floor(count);
				heroBook = Math.Floor(count);
				diamond = Math.Floor(count);
				
				money = (int) count;
				equipPiece = (int) count;
				wpnStone = (int) count;
				armStone = (int) count;
				accStone = (int) count;
				skyStone = (int) count;
				for(int i = 1; i <= 15; i++) {
					for(int j = 3; j <= 5; j++) {
						materials[i.ToString("00") + "_G" + j] = (int) count;
					}
				}
				for(int i = 1; i <= 3; i++) {
					for(int j = 0; j <= 2; j++) {
						for(int k = 1; k <= 3; k++) {
							petPieces[string.Format("Pet{0}{1}{2}", i, j, k)] = (int) count;
						}
					}
				}

				foreach(Jewel.Type jewelType in Enum.GetValues(typeof(Jewel.Type))) {
					AddedJewelEvent.Invoke(jewelType, string.Empty, count);
				}
			});
		}

		public void AddJewel(double count, Jewel.Type jewelType, string jewelCode = "", string log = "", bool withEvent = true)
		{
			// A zero count returns before any event, log or save.
			if(count == 0) {
				return;
			}
			VerifyAction(() => {
				if(jewelType == Jewel.Type.Gold) {
					gold += count;
				} else if(jewelType == Jewel.Type.HeroScroll) {
					heroScroll += Math.Floor(count);
				} else if(jewelType == Jewel.Type.HeroBook) {
					heroBook += Math.Floor(count);
				} else if(jewelType == Jewel.Type.Diamond) {
					diamond += Math.Floor(count);
				} else if(jewelType == Jewel.Type.Money) {
					money += (int) count;
				} else if(jewelType == Jewel.Type.EquipPiece) {
					equipPiece += (int) count;
				} else if(jewelType == Jewel.Type.WpnStone) {
					wpnStone += (int) count;
				} else if(jewelType == Jewel.Type.ArmStone) {
					armStone += (int) count;
				} else if(jewelType == Jewel.Type.AccStone) {
					accStone += (int) count;
				} else if(jewelType == Jewel.Type.SkyStone) {
					skyStone += (int) count;
				} else if(jewelType == Jewel.Type.PetPiece) {
					if(petPieces.ContainsKey(jewelCode)) {
						petPieces[jewelCode] = (int) petPieces[jewelCode] + (int) count;
					} else {
						if(count > 0) {
							petPieces.Add(jewelCode, (int) count);
						}
					}
				}
			});
			if(withEvent) {
				AddedJewelEvent.Invoke(jewelType, jewelCode, count);
			}
			// Gold is never logged. Gold, equip pieces and hero scrolls also skip the delayed
			// server save that other types request.
			if(jewelType != Jewel.Type.Gold) {
				AddLog(jewelType.ToString(), (long) count, log, true);
			}
			if(jewelType != Jewel.Type.Gold && jewelType != Jewel.Type.EquipPiece && jewelType != Jewel.Type.HeroScroll) {
				DataManager.Instance.SaveWithServerDelay(true);
			}
		}

		/// <summary>
		/// Returns 0 for a pet code that is not stored and for any type not listed.
		/// </summary>
		public double GetJewel(Jewel.Type jewelType, string jewelCode = "")
		{
			if(jewelType == Jewel.Type.Gold) {
				return gold;
			} else if(jewelType == Jewel.Type.HeroScroll) {
				return heroScroll;
			} else if(jewelType == Jewel.Type.HeroBook) {
				return heroBook;
			} else if(jewelType == Jewel.Type.Diamond) {
				return diamond;
			} else if(jewelType == Jewel.Type.Money) {
				return money;
			} else if(jewelType == Jewel.Type.EquipPiece) {
				return equipPiece;
			} else if(jewelType == Jewel.Type.WpnStone) {
				return wpnStone;
			} else if(jewelType == Jewel.Type.ArmStone) {
				return armStone;
			} else if(jewelType == Jewel.Type.AccStone) {
				return accStone;
			} else if(jewelType == Jewel.Type.SkyStone) {
				return skyStone;
			} else if(jewelType == Jewel.Type.PetPiece) {
				if(petPieces.ContainsKey(jewelCode)) {
					return (int) petPieces[jewelCode];
				}
			}
			return 0;
		}

		public string GetJewelString(Jewel.Type jewelType)
		{
			return GetJewelString(jewelType, GetJewel(jewelType));
		}

		/// <summary>
		/// Diamonds use ToCurrency, while every other type uses the extended currency format.
		/// </summary>
		public string GetJewelString(Jewel.Type jewelType, double value)
		{
			if(jewelType != Jewel.Type.Diamond) {
				return CurrencyConverter.ToExtensionCurrencyString(value);
			} else {
				return CurrencyConverter.ToCurrency(value);
			}
		}

		public string GetJewelColorString(Jewel.Type jewelType, double value, bool isTitle = false)
		{
			string str;
			if(isTitle) {
				str = string.Format("{0} {1}", GetJewelString(jewelType, value), Jewel.GetName(jewelType));
			} else {
				str = GetJewelString(jewelType, value);
			}
			return str.ConvertColorText(ResourceManager.Instance.GetJewelColor(jewelType));
		}

		/// <summary>
		/// money is divided by 50000, made absolute, truncated and capped at 5. For example, 120000
		/// gives 2.4, so 2 points and a rate of 0.2 from GetVipRate.
		/// </summary>
		public int GetVipPoint()
		{
			int point = (int) Mathf.Abs((int) main.money / 50000f);
			if(point > 5) {
				point = 5;
			}
			return point;
		}

		public float GetVipRate()
		{
			return GetVipPoint() * 0.1f;
		}

		/// <summary>
		/// A quest can be rewarded when it is not at max level and its value has reached the
		/// upgrade base's target value.
		/// </summary>
		public bool IsNeedRewardQuest(string questKey)
		{
			var upgradeBase = UpgradeBase.GetBase(questKey);
			if(upgradeBase.isMaxLevel() == false) {
				return questValues[questKey] >= upgradeBase.GetValue();
			}
			return false;
		}
		
		public void SetUpgradeValue(string key, double value)
		{
			VerifyAction(() => {
				upgradeLevels[key] = value;
			});
		}
		
		public void AddQuestValue(string questKey, double addValue = 1)
		{
			// The daily reset runs first, so progress made on a new day lands on counters that
			// have already been zeroed. Quests at max level are skipped.
			CheckForResetQuestValues();
			var upgradeBase = UpgradeBase.GetBase(questKey);
			
			if(upgradeBase.isMaxLevel() == false) {
				VerifyAction(() => {
					questValues[questKey] = questValues[questKey] + addValue;
				});
				UpdatedQuestEvent.Invoke(questKey);
			}
			
		}
		
		/// <summary>
		/// The reward is the level-up price. Daily quests are multiplied by the QuestEvent mail
		/// event when one exists. The quest then levels up, and a daily reward advances all six
		/// weekly daily-quest counters.
		/// </summary>
		public void RewardQuest(string questKey)
		{
			if(IsNeedRewardQuest(questKey)) {
				var upgradeBase = UpgradeBase.GetBase(questKey);
				var jewelValue = upgradeBase.GetLvUpPrice(-1, 1);
				MailData mailData;
				if(questKey.StartsWith("QuestDay") && DataManager.Instance.mailEvents.TryGetValue("QuestEvent", out mailData)) {
					jewelValue *= mailData.rewardValue;
				}
				AddJewel(jewelValue, upgradeBase.jewelType, upgradeBase.jewelCode, questKey);
				upgradeBase.LevelUp(1, true);
				if(questKey.StartsWith("QuestDay")) {
					main.AddQuestValue("QuestWeekDayQ10", 1);
					main.AddQuestValue("QuestWeekDayQ20", 1);
					main.AddQuestValue("QuestWeekDayQ30", 1);
					main.AddQuestValue("QuestWeekDayQ40", 1);
					main.AddQuestValue("QuestWeekDayQ50", 1);
					main.AddQuestValue("QuestWeekDayQ60", 1);
				}
				UpdatedQuestEvent.Invoke(questKey);
			}
		}

		public void AddElapsedTime(float time)
		{
			virtualElapsedTime = virtualElapsedTime + time;
			realElapsedTime = realElapsedTime + time;
		}
		
		/// <summary>
		/// Values are appended without separators. Collections add only their sums, and upgrade and
		/// quest values are truncated to int before summing. Fields left out here do not affect the
		/// key, which ComputeHash derives from the UTF-8 bytes.
		/// </summary>
		public override string GenerateKey()
		{
			var builder = new StringBuilder();
			builder.Append((double) gold);
			builder.Append((double) heroScroll);
			builder.Append((double) heroBook);
			builder.Append((double) diamond);
			builder.Append((double) equipPiece);
			builder.Append((double) wpnStone);
			builder.Append((double) armStone);
			builder.Append((double) accStone);
			builder.Append((double) skyStone);
			builder.Append((int) money);
			builder.Append((int) stage);
			builder.Append((int) currentTopClearStage);
			builder.Append((int) topClearStage);
			builder.Append((double) superPotionRemainTime);
			builder.Append((float) powerUpRate);
			builder.Append((float) speedUpRate);
			
			long sum = 0;
			foreach(ObscuredInt count in materials.Values) {
				sum += count;
			}
			builder.Append(sum);
			
			long petSum = 0;
			foreach(ObscuredInt count in petPieces.Values) {
				petSum += count;
			}
			builder.Append(petSum);
			
			long upgradeSum = 0;
			foreach(ObscuredDouble level in upgradeLevels.Values) {
				upgradeSum += (int) level;
			}
			builder.Append(upgradeSum);
			
			long questSum = 0;
			foreach(ObscuredDouble val in questValues.Values) {
				questSum += (int) val;
			}
			builder.Append(questSum);
			
			return ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()));
		}
	}
}
