/*
 * Defines a skill loaded from data. SetBases registers each skill by code in
 * DataManager.Instance.skillBases, and GetBase reads it back. CloneBaseByCreature works on a clone
 * of a registered base and adjusts its calculated ranges, or its buff level and value, for one
 * creature. ConvertString fills placeholders in the localized name and description for display.
 * GenerateKey hashes the data-defined fields and leaves out the level, name, description and
 * calculated ranges.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using System.Text;

namespace Datas
{
	[System.Serializable]
	public class SkillBase : MFData
	{
		public enum Type { Normal, Active, Passive, Buff };
		public enum AttackType { None, Melee, Range, Magic };
		public enum TargetType { None, Specify, SpecifyRand, AreaAll, AreaDist, AreaRand };
		public enum BuffType { None, Stun, Knockback, ShieldUp, HealAll, Float, Judgment, Confuse, Revenge, Wound, Concentration, GraceOfGod, ElectricShock, MirrorOfDeath };
		public enum BuffCycle { None, NormalAttack, ActiveAttack, Damaged };
		public enum EffectType { None, Throw, Floor, Mid, DropFloor, DropMid, Attach, AttachFloor };

		/// <summary>
		/// level and the Calcurated fields are JsonIgnore runtime values that CloneBaseByCreature
		/// sets.
		/// </summary>
		[JsonFx.Json.JsonIgnore]
		public ObscuredInt level = 1;
		public ObscuredString code;
		public ObscuredString rsCode;
		public ObscuredString name;
		public ObscuredString description;
		public ObscuredFloat coolTime;

		public Type type;
		public CreatureBase.ClassType owner;
		public ObscuredFloat range;
		[JsonFx.Json.JsonIgnore]
		public ObscuredFloat rangeCalcurated;
		public AttackType attackType;
		public TargetType targetType;
		public BuffType buffType;
		public BuffCycle buffCycle;
		public ObscuredBool buffSelf;
		public ObscuredFloat buffValue;
		public ObscuredFloat buffTime;
		public EffectType effectType;
		public ObscuredFloat effectTime;
		public ObscuredInt effectCount;
		public ObscuredFloat effectRange;
		[JsonFx.Json.JsonIgnore]
		public ObscuredFloat effectRangeCalcurated;
		public ObscuredString abilityName;
		public ObscuredFloat abilityRate;

		public SkillBase()
		{
		}

		/// <summary>
		/// Names and descriptions are localized in place before registration, and empty ones are
		/// skipped. A later base with the same code replaces the earlier one.
		/// </summary>
		public static void SetBases(SkillBase[] bases)
		{
			foreach (SkillBase skillBase in bases)
			{
				if (((string)skillBase.name).Length > 0)
					skillBase.name = Localization.Format(skillBase.name);
				if (((string)skillBase.description).Length > 0)
					skillBase.description = Localization.Format(skillBase.description);
				DataManager.Instance.skillBases[skillBase.code] = skillBase;
			}
		}

		/// <summary>
		/// An unknown code logs an error and returns null.
		/// </summary>
		public static SkillBase GetBase(string code)
		{
			if (DataManager.Instance.skillBases.ContainsKey(code))
				return DataManager.Instance.skillBases[code];
			Debug.LogError("Not Found Code(" + code + ") In " + new System.Diagnostics.StackFrame().GetMethod().DeclaringType);
			return null;
		}

		/// <summary>
		/// Candidates must be Passive, belong to the given owner class and not appear in
		/// withoutSkillCodes. Random.Range with ints excludes the upper bound, so any candidate can
		/// be picked. Returns null when none remain.
		/// </summary>
		public static SkillBase GetRandomPassiveSkillBase(List<string> withoutSkillCodes, CreatureBase.ClassType owner)
		{
			List<SkillBase> passiveSkillBases = new List<SkillBase>();
			foreach (SkillBase skillBase  in DataManager.Instance.skillBases.Values)
				if (skillBase.type == Type.Passive && skillBase.owner == owner && !withoutSkillCodes.Contains(skillBase.code))
					passiveSkillBases.Add(skillBase);
			if (passiveSkillBases.Count > 0)
				return passiveSkillBases[Random.Range(0, passiveSkillBases.Count)];
			return null;
		}

		/// <summary>
		/// Returns null when no Active monster skill is registered.
		/// </summary>
		public static SkillBase GetRandomMonsterActiveSkillBase()
		{
			List<SkillBase> skillBases = new List<SkillBase>();
			foreach (SkillBase skillBase in DataManager.Instance.skillBases.Values)
				if (skillBase.type == Type.Active && skillBase.owner == CreatureBase.ClassType.Monster)
					skillBases.Add(skillBase);
			if (skillBases.Count > 0)
				return skillBases[Random.Range(0, skillBases.Count)];
			return null;
		}

		/// <summary>
		/// [c] becomes effectCount and [SR] becomes buffValue as a percent. [R] is the absolute
		/// abilityRate as a percent, and [r] is that rate minus 1. For abilityRate -1.25, [R] gives
		/// "125%" and [r] gives "25%". [n] becomes the ability's display name.
		/// </summary>
		public string ConvertString(string text)
		{
			string newText = text.Replace("[c]", this.effectCount.ToString());
			float abilityRate = Mathf.Abs(this.abilityRate);
			newText = newText.Replace("[SR]", this.buffValue.ToString("0%"));
			newText = newText.Replace("[R]", abilityRate.ToString("0%"));
			newText = newText.Replace("[r]", (abilityRate - 1).ToString("0%"));
			newText = newText.Replace("[n]", Ability.GetDisplayName(this.abilityName));
			return newText;
		}

		public string GetDescription()
		{
			return ConvertString(this.description);
		}

		/// <summary>
		/// Buff skills with a positive level get the level appended, e.g. a level 3 buff reads
		/// "name 3".
		/// </summary>
		public string GetName()
		{
			string newText = ConvertString(this.name);
			if (this.type == Type.Buff && this.level > 0)
				newText += " " + this.level;
			return newText;
		}

		public string GetTypeString()
		{
			if (this.type == Type.Active)
				return Localization.Format("스킬");
			else if (this.type == Type.Buff)
				return Localization.Format("보조효과");
			else if (this.type == Type.Passive)
				return Localization.Format("지속효과");
			return string.Empty;
		}

		/// <summary>
		/// The copied HeroSkillLv upgrade base carries this skill's level as its individualLevel.
		/// </summary>
		public UpgradeBase CloneUpgradeBase()
		{
			UpgradeBase upgradeBase = UpgradeBase.GetBase("HeroSkillLv").DeepCopy() as UpgradeBase;
			upgradeBase.individualLevel = (int)this.level;
			return upgradeBase;
		}

		/// <summary>
		/// A null or empty code returns a blank SkillBase.
		/// </summary>
		public static SkillBase CloneBaseByCreature(string code, Creature target, int plusBuffLevel = 0)
		{
			if (code == null || code == string.Empty)
				return new SkillBase();

			SkillBase skillBase = GetBase(code).Clone() as SkillBase;
			if (skillBase.type == SkillBase.Type.Normal || skillBase.type == SkillBase.Type.Active)
			{
				skillBase.rangeCalcurated = skillBase.range;
				skillBase.effectRangeCalcurated = skillBase.effectRange;
				// When the creature has a weapon and the skill is melee, a Normal skill takes the
				// weapon's range, and the effect range is scaled by the weapon's melee ratio.
				if (target.currentWpnEquipBase != null && skillBase.attackType == SkillBase.AttackType.Melee)
				{
					if (skillBase.type == SkillBase.Type.Normal)
						skillBase.rangeCalcurated = target.currentWpnEquipBase.range;
					skillBase.effectRangeCalcurated = skillBase.effectRangeCalcurated * target.currentWpnEquipBase.GetMeleeRangeRatio();
				}
				// The effect range is then scaled by hugeRate for every effect type except Mid and
				// DropMid.
				if (skillBase.effectType != SkillBase.EffectType.Mid && skillBase.effectType != SkillBase.EffectType.DropMid)
					skillBase.effectRangeCalcurated = skillBase.effectRangeCalcurated * target.hugeRate;
			}
			else if (skillBase.type == SkillBase.Type.Buff)
			{
				// A buff keeps its default level of 1 unless the creature has a stored level, and
				// then plusBuffLevel is added. Each level above 1 adds abilityRate to buffValue,
				// e.g. 0.1 + (3-1)*0.05 = 0.2 at level 3. A level of 0 or below zeroes the value.
				if (target.skillLevels.ContainsKey(skillBase.code))
					skillBase.level = target.skillLevels[skillBase.code];
				skillBase.level = skillBase.level + plusBuffLevel;
				if (skillBase.level <= 0)
					skillBase.buffValue = 0f;
				else
					skillBase.buffValue = skillBase.buffValue + (skillBase.level - 1) * skillBase.abilityRate;
			}
			return skillBase;
		}

		/// <summary>
		/// Fields are appended in a fixed order with no separator and the UTF-8 bytes are hashed,
		/// so adding, removing or reordering fields changes every key.
		/// </summary>
		public override string GenerateKey()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(this.code);
			builder.Append(this.rsCode);
			builder.Append(this.coolTime);
			builder.Append(this.type);
			builder.Append(this.owner);
			builder.Append(this.range);
			builder.Append(this.attackType);
			builder.Append(this.targetType);
			builder.Append(this.buffType);
			builder.Append(this.buffCycle);
			builder.Append(this.buffSelf);
			builder.Append(this.buffValue);
			builder.Append(this.buffTime);
			builder.Append(this.effectType);
			builder.Append(this.effectTime);
			builder.Append(this.effectCount);
			builder.Append(this.effectRange);
			builder.Append(this.abilityName);
			builder.Append(this.abilityRate);
			return base.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()));
		}
	}
}
