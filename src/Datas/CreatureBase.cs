/*
 * Loads creature definitions into the shared DataManager registry and answers lookups against it,
 * and supplies the JSON converter that turns the anti-cheat obscured types into plain JSON values.
 * SetBases must run first: it builds each creature's equip-group list, fills the code-keyed
 * dictionary and the monster list, then sorts monsters by appear level. Every query (GetBase,
 * GetCreatures, GetPets, FindMonsterBases, FindRandomMonsters) reads those two collections, and
 * FindMonsterBases depends on the monster list being sorted. CustomConverter maps each obscured
 * type to its primitive on read and write, and writes Vector3 as an object with x, y and z keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using MovementEffects;
using UniRx;
using UnityEngine;
using JsonFx.Json;

namespace Datas
{
    [Serializable]
    public class CreatureBase : Ability
    {
        public enum HandType
        {
            None,
            Right,
            Left,
            Both
        }

        public enum Gender
        {
            M
            ,F
        }

        public enum ClassType
        {
            Hero,
            Monster,
            Pet,
            Custom,
            Common
        }
        public CreatureBase.HandType handType;
        /// <summary>
        /// Comma-separated names of EquipBase.Group values, parsed into equipGroupList by InitBase.
        /// </summary>
        public ObscuredString equipGroups;
        [JsonIgnore]
        public List<EquipBase.Group> equipGroupList;
        public CreatureBase.Gender gender;
        public CreatureBase.ClassType classType;
        public ObscuredString id;
        public ObscuredString code;
        public ObscuredString name;
        /// <summary>
        /// Appearance level: the sort key for monsters and the threshold checked by GetPets and
        /// FindMonsterBases.
        /// </summary>
        public ObscuredInt appear;
        public ObscuredString activeSkillCode;
        public ObscuredString normalSkillCode;
        public ObscuredString buffSkillCode;
        public ObscuredFloat scale;

        /// <summary>
        /// Registers each base under its code, so a later base with the same code replaces the
        /// earlier dictionary entry. Only non-monster names are passed through Localization.Format.
        /// The sort runs once, after every monster has been added.
        /// </summary>
        static public void SetBases(CreatureBase[] bases)
        {
            foreach (CreatureBase b in bases)
            {
                b.InitBase();
                if (b.classType == CreatureBase.ClassType.Monster)
                {
                    Singleton<DataManager>.Instance.monsterBases.Add(b);
                }
                else
                {
                    b.name = Localization.Format(b.name);
                }
                Singleton<DataManager>.Instance.creatureBases[b.code] = b;
            }

            Singleton<DataManager>.Instance.monsterBases.Sort((x, y) => ((int)x.appear).CompareTo((int)y.appear));
        }

        private void InitBase()
        {
            // RemoveEmptyEntries turns an empty string or stray commas into no entries rather than
            // empty names.
            string[] groups = ((string)equipGroups).Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
            equipGroupList = new List<EquipBase.Group>();
            foreach (string g in groups)
            {
                // Enum.Parse throws if a name does not match an EquipBase.Group member.
                equipGroupList.Add((EquipBase.Group)System.Enum.Parse(typeof(EquipBase.Group), g));
            }
            if (classType == CreatureBase.ClassType.Hero)
            {
                // A hero also gets the group whose name equals its own code, so a matching group
                // member must exist for each hero code.
                equipGroupList.Add((EquipBase.Group)System.Enum.Parse(typeof(EquipBase.Group), code));
            }
        }
        
        /// <summary>
        /// Logs an error and returns null for an unknown code, so callers must check the result.
        /// </summary>
        static public CreatureBase GetBase(string code)
        {
            if (Singleton<DataManager>.Instance.creatureBases.ContainsKey(code))
                return Singleton<DataManager>.Instance.creatureBases[code];

            Debug.LogError("Not Found Code(" + code + ") In " + new System.Diagnostics.StackFrame().GetMethod().DeclaringType);
            return null;
        }

        static public List<CreatureBase> GetCreatures(ClassType classType)
        {
            List<CreatureBase> result = new List<CreatureBase>();
            foreach (CreatureBase creatureBase in Singleton<DataManager>.Instance.creatureBases.Values)
            {
                if (creatureBase.classType == classType)
                {
                    result.Add(creatureBase);
                }
            }
            return result;
        }
        /// <summary>
        /// Looks up each creature's normal skill through SkillBase.GetBase, which can return null
        /// for a missing skill code.
        /// </summary>
        static public List<CreatureBase> GetCreatures(ClassType classType, SkillBase.AttackType normalAttackType)
        {
            List<CreatureBase> result = new List<CreatureBase>();
            foreach (CreatureBase creatureBase in Singleton<DataManager>.Instance.creatureBases.Values)
            {
                if (creatureBase.classType == classType
                    && SkillBase.GetBase(creatureBase.normalSkillCode).attackType == normalAttackType)
                {
                    result.Add(creatureBase);
                }
            }
            return result;
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so the index falls in
        /// 0..Count-1; at least one creature must match.
        /// </summary>
        static public CreatureBase GetRandomCreature(ClassType classType, SkillBase.AttackType normalAttackType)
        {
            List<CreatureBase> creatures = GetCreatures(classType, normalAttackType);
            return creatures[UnityEngine.Random.Range(0, creatures.Count)];
        }

        /// <summary>
        /// Keeps pets whose appear level lies in the inclusive range [stageLevel - limitLevel,
        /// stageLevel]. For example, stageLevel 50 with limitLevel 10 keeps appear levels 40
        /// through 50; the default limit of 1000 keeps almost every level at or below the stage.
        /// </summary>
        static public List<CreatureBase> GetPets(int stageLevel, int limitLevel = 1000)
        {
            List<CreatureBase> result = new List<CreatureBase>();

            foreach (CreatureBase creatureBase in Singleton<DataManager>.Instance.creatureBases.Values)
            {
                if (creatureBase.classType == CreatureBase.ClassType.Pet
                    && creatureBase.appear <= stageLevel && creatureBase.appear >= stageLevel - limitLevel)
                {
                    result.Add(creatureBase);
                }
            }
            return result;
        }

        static public string MonsterCodeFromIntCode(int code)
        {
            // Pads to at least two digits: 7 gives "M07", 123 gives "M123".
            return "M" + code.ToString("00");
        }

        static public int IntCodeFromCode(string code)
        {
            // Takes the first run of digits, so "M07" gives 7. A code with no digits yields an
            // empty match, and int.Parse then throws a FormatException.
            code = Regex.Match(code, @"\d+").Value;
            return int.Parse(code);
        }
        
        /// <summary>
        /// Draws up to resultCount distinct monsters from those FindMonsterBases returns,
        /// optionally filtered by normal attack type. AttackType.None turns the filter off.
        /// </summary>
        static public List<CreatureBase> FindRandomMonsters(SkillBase.AttackType normalAttackType, int appearLvMax, int limitCount, int resultCount)
        {
            List<CreatureBase> foundMonsters = FindMonsterBases(appearLvMax, limitCount);
            List<CreatureBase> targetList = null;
            List<CreatureBase> result = new List<CreatureBase>();
            if (normalAttackType == SkillBase.AttackType.None)
            {
                // Aliases the list FindMonsterBases just built; removing from it below only
                // affects this fresh copy.
                targetList = foundMonsters;
            }
            else
            {
                targetList = new List<CreatureBase>();
                foreach (CreatureBase monsterBase in foundMonsters)
                {
                    if (SkillBase.GetBase(monsterBase.normalSkillCode).attackType == normalAttackType)
                    {
                        targetList.Add(monsterBase);
                    }
                }
            }
            if (targetList.Count == 0)
            {
                // With no monster of the requested type, every found monster is returned,
                // unshuffled and ignoring resultCount.
                return foundMonsters;
            }
            // Sampling without replacement, so the result holds min(resultCount, targetList.Count)
            // entries with no duplicates.
            for (int i = 0; i < resultCount; ++i)
            {
                int index = UnityEngine.Random.Range(0, targetList.Count);
                result.Add(targetList[index]);
                targetList.RemoveAt(index);
                if (targetList.Count == 0)
                    break;
            }
            return result;
        }

        /// <summary>
        /// Collects monsters whose appear level is at most appearLvMax, in the ascending appear
        /// order SetBases left.
        /// </summary>
        static public List<CreatureBase> FindMonsterBases(int appearLvMax, int limitCount = Int32.MaxValue)
        {
            List<CreatureBase> appearedMonsters = new List<CreatureBase>();
            foreach(CreatureBase monsterBase in Singleton<DataManager>.Instance.monsterBases)
            {
                if (appearLvMax >= monsterBase.appear)
                {
                    appearedMonsters.Add(monsterBase);
                }
            }
            if (appearedMonsters.Count > limitCount)
            {
                // Drops the lowest-level entries from the front so the highest limitCount remain.
                // For example, 8 matches with limitCount 5 removes the first 3.
                appearedMonsters.RemoveRange(0, appearedMonsters.Count - limitCount);
            }
            
            if (appearedMonsters.Count == 0)
            {
                // If no monster qualifies, a copy of the whole monster list is returned instead of
                // an empty one.
                return new List<CreatureBase>(Singleton<DataManager>.Instance.monsterBases);
            }

            return appearedMonsters;
        }

        static public string GetMonsterSpriteString(string code)
        {
            int intCode = CreatureBase.IntCodeFromCode(code);
            // Wraps the number into 1..30. For example, code "M45" gives 45, then ((45 - 1) % 30)
            // + 1 = 15, and so returns "M15"; "M30" stays 30.
            int remain = ((intCode - 1) % 30) + 1;
            return CreatureBase.MonsterCodeFromIntCode(remain);
        }

        public bool CanEquip(Equip equip)
        {
            return equipGroupList.Contains(equip.equipBase.group);
        }

        /// <summary>
        /// Appends the inherited stats and this class's fields with no separators, then hashes the
        /// UTF-8 text through the inherited ComputeHash. name and equipGroupList are not part of
        /// the key, so localizing the name in SetBases leaves the key unchanged.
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
            sb.Append(handType);
            sb.Append(equipGroups);
            sb.Append(gender);
            sb.Append(classType);
            sb.Append(id);
            sb.Append(code);
            sb.Append(appear);
            sb.Append(activeSkillCode);
            sb.Append(normalSkillCode);
            sb.Append(buffSkillCode);
            sb.Append(scale);
            return ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
        }
    }
}

/// <summary>
/// Registered with JsonFx to handle the obscured value types and Vector3, which the reader cannot
/// handle on its own.
/// </summary>
public class CustomConverter : JsonConverter
{
	public CustomConverter()
	{
	}

	public override bool CanConvert(System.Type type)
	{
		// Only Vector3 takes the object path through ReadJson and WriteJson; the obscured types
		// take the simple path.
		return (type == typeof(Vector3));
	}
    
	/// <summary>
	/// Gives the primitive JSON type for each obscured type, or null for any other type.
	/// </summary>
	public override System.Type GetSimpleType(System.Type t)
	{
	    if (t == typeof(ObscuredDecimal))
	    {
	        return typeof(decimal);
	    }
	    if (t == typeof(ObscuredDouble))
	    {
	        return typeof(double);
	    }
	    if (t == typeof(ObscuredInt))
	    {
	        return typeof(int);
	    }
	    if (t == typeof(ObscuredFloat))
	    {
	        return typeof(float);
	    }
	    if (t == typeof(ObscuredBool))
	    {
	        return typeof(bool);
	    }
	    if (t == typeof(ObscuredLong))
	    {
	        return typeof(long);
	    }
	    if (t == typeof(ObscuredString))
	    {
	        return typeof(string);
	    }
	    return null;
	}
    
	public override bool CanSimpleConvert(System.Type t)
	{
	    return (t == typeof(ObscuredDecimal))
            || (t == typeof(ObscuredDouble))
            || (t == typeof(ObscuredInt))
             || (t == typeof(ObscuredFloat))
            || (t == typeof(ObscuredBool))
             || (t == typeof(ObscuredLong))
	        || (t == typeof(ObscuredString));
	}
    
	/// <summary>
	/// Converts the parsed JSON value into the matching obscured type through its implicit
	/// conversion from the primitive. If a conversion throws, a warning is logged and null is
	/// returned, as it is for an unlisted type.
	/// </summary>
	public override object ReadSimpleJson(System.Type type, object value)
	{
		try
		{
		    if (type == typeof(ObscuredDecimal))
		    {
		        ObscuredDecimal t = Convert.ToDecimal(value);
		        return t;
		    }
		    if (type == typeof(ObscuredDouble))
		    {
		        ObscuredDouble t = Convert.ToDouble(value);
		        return t;
		    }
		    if (type == typeof(ObscuredInt))
		    {
		        ObscuredInt t = Convert.ToInt32(value);
		        return t;
		    }
		    if (type == typeof(ObscuredFloat))
		    {
		        // Goes through double because JSON numbers may arrive as double, then narrows to
		        // float.
		        ObscuredFloat t = (float)Convert.ToDouble(value);
		        return t;
		    }
		    if (type == typeof(ObscuredBool))
		    {
		        ObscuredBool t = Convert.ToBoolean(value);
		        return t;
		    }
		    if (type == typeof(ObscuredLong))
		    {
		        ObscuredLong t = Convert.ToInt64(value);
		        return t;
		    }
		    if (type == typeof(ObscuredString))
		    {
		        ObscuredString t = value.ToString();
		        return t;
		    }
		}
		catch (Exception)
		{
			Debug.LogWarning("ReadSimpleJson (Type " + type + ", object " + value + ")");
		}
		return null;
	}
    
	public override object ReadJson(System.Type type, System.Collections.Generic.Dictionary<string, object> values)
	{
		if (type == typeof(Vector3))
		{
			// Expects "x", "y" and "z" keys; a missing key makes the dictionary indexer throw.
			return new Vector3(CastFloat(values["x"]), CastFloat(values["y"]), CastFloat(values["z"]));
		}
		return null;
	}
    
	/// <summary>
	/// Unwraps the obscured value to its primitive before writing. An unlisted type writes nothing,
	/// and a failed cast only logs a warning.
	/// </summary>
	public override void WriteSimpleJson(JsonWriter writer, System.Type type, object value)
	{
        try
        {
            if (type == typeof(ObscuredDecimal))
            {
                writer.Write((decimal)(ObscuredDecimal)value);
            }
            else if (type == typeof(ObscuredDouble))
            {
                writer.Write((double)(ObscuredDouble)value);
            }
            else if (type == typeof(ObscuredInt))
            {
                writer.Write((int)(ObscuredInt)value);
            }
            else if (type == typeof(ObscuredFloat))
            {
                writer.Write((float)(ObscuredFloat)value);
            }
            else if (type == typeof(ObscuredBool))
            {
                writer.Write((bool)(ObscuredBool)value);
            }
            else if (type == typeof(ObscuredLong))
            {
                writer.Write((long)(ObscuredLong) value);
            }
            else if (type == typeof(ObscuredString))
            {
                writer.Write((string)(ObscuredString)value);
            }
        }
        catch (Exception)
        {
            Debug.LogWarning("WriteSimpleJson (Type " + type + ", object " + value + ")");
        }
    }
    
	public override System.Collections.Generic.Dictionary<string, object> WriteJson(System.Type type, object value)
	{
		if (type == typeof(Vector3))
		{
			Vector3 v3 = (Vector3)value;
			return new System.Collections.Generic.Dictionary<string, object>{
			{ "x",v3.x },
			{ "y",v3.y },
			{ "z",v3.z }
			};
		}
		return null;
	}
}
