using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Datas
{
    /// <summary>
    /// 능력치
    /// 용사/몬스터의 기본값(CreatureBase), 장비의 기본값(EquipBase), 장비 옵션/지속효과의 합산(Creature.calAbility, BattleField.passiveAbility)에 쓰인다.
    /// 옵션 키는 필드 이름 그대로이며("attack", "hpMax" ...), 필드가 없는 키(예: autoDisEquip3)는 특수능력(specials)에 모인다.
    /// </summary>
    [Serializable]
    public class Ability : MFData
    {
        public enum PointType
        {
            None,
            Attack,
            Defence,
            Explore
        }

        /// <summary>
        /// 방어구 무게에 따라 값이 커지는(Heavy) 옵션과 작아지는(Light) 옵션
        /// </summary>
        public enum WeightType
        {
            None,
            Heavy,
            Light
        }

        public ObscuredDouble attack;
        public ObscuredDouble skillAttack;
        public ObscuredDouble hpMax;
        public ObscuredDouble equipFind;
        public ObscuredDouble goldFind;
        public ObscuredDouble materialFind;
        public ObscuredDouble criDmg;
        public ObscuredDouble criRate;
        public ObscuredDouble criHeal;
        public ObscuredDouble phyicsRes;
        public ObscuredDouble magicRes;
        public ObscuredDouble specialRes;
        public ObscuredDouble coolSpd;
        public ObscuredDouble attackSpd;
        public ObscuredDouble moveSpd;

        /// <summary>
        /// 특수능력 (펫 옵션 autoDisEquip{등급} = 그 등급 장비 자동분해 등)
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public Dictionary<string, ObscuredDouble> specials = new Dictionary<string, ObscuredDouble>();

        /// <summary>
        /// 자동분해 특수능력 키 (뒤에 장비 등급)
        /// </summary>
        public const string AutoDisEquip = "autoDisEquip";

        /// <summary>
        /// 저항 수치가 이만큼이면 피해 50% 감소
        /// </summary>
        private const double ResHalf = 1000;

        /// <summary>
        /// 옵션 키별 팀파워 분류 (빈 옵션과 무작위 옵션은 None)
        /// </summary>
        public static readonly Dictionary<string, PointType> pointTypes = new Dictionary<string, PointType>()
        {
            { string.Empty, PointType.None },
            { "rand", PointType.None },
            { nameof(attack), PointType.Attack },
            { nameof(skillAttack), PointType.Attack },
            { nameof(criDmg), PointType.Attack },
            { nameof(criRate), PointType.Attack },
            { nameof(coolSpd), PointType.Attack },
            { nameof(attackSpd), PointType.Attack },
            { nameof(hpMax), PointType.Defence },
            { nameof(phyicsRes), PointType.Defence },
            { nameof(magicRes), PointType.Defence },
            { nameof(criHeal), PointType.Defence },
            { nameof(specialRes), PointType.Defence },
            { nameof(moveSpd), PointType.Explore },
            { nameof(equipFind), PointType.Explore },
            { nameof(goldFind), PointType.Explore },
            { nameof(materialFind), PointType.Explore },
        };

        private static readonly Dictionary<string, string> displayNames = new Dictionary<string, string>()
        {
            { nameof(attack), "공격력" },
            { nameof(skillAttack), "스킬 공격력" },
            { nameof(hpMax), "체력" },
            { nameof(equipFind), "장비 획득" },
            { nameof(goldFind), "골드 획득" },
            { nameof(materialFind), "재료 획득" },
            { nameof(criDmg), "치명타 피해" },
            { nameof(criRate), "치명타 확률" },
            { nameof(criHeal), "치명타 흡혈" },
            { nameof(phyicsRes), "물리 저항" },
            { nameof(magicRes), "마법 저항" },
            { nameof(specialRes), "상태이상 저항" },
            { nameof(coolSpd), "쿨타임 속도" },
            { nameof(attackSpd), "공격 속도" },
            { nameof(moveSpd), "이동 속도" },
        };

        /// <summary>
        /// 장비 옵션 중 비율로 곱해지는 키 (나머지는 더해진다)
        /// </summary>
        private static readonly List<string> equipRateKeys = new List<string>() { nameof(attack), nameof(hpMax) };

        /// <summary>
        /// 지속효과/스킨 옵션 중 비율로 곱해지는 키 (나머지는 더해진다)
        /// </summary>
        private static readonly List<string> rateKeys = new List<string>() { nameof(attack), nameof(hpMax), nameof(phyicsRes), nameof(magicRes) };

        private static Dictionary<string, FieldInfo> _fields;
        private static Dictionary<string, FieldInfo> fields
        {
            get
            {
                if (_fields == null)
                {
                    _fields = new Dictionary<string, FieldInfo>();
                    foreach (var fieldInfo in typeof(Ability).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        if (fieldInfo.FieldType == typeof(ObscuredDouble))
                            _fields[fieldInfo.Name] = fieldInfo;
                    }
                }
                return _fields;
            }
        }

        public double Get(string key)
        {
            FieldInfo field;
            if (key != null && fields.TryGetValue(key, out field))
                return (ObscuredDouble)field.GetValue(this);

            ObscuredDouble value;
            if (key != null && specials.TryGetValue(key, out value))
                return value;
            return 0;
        }

        public void Set(string key, double value)
        {
            if (string.IsNullOrEmpty(key))
                return;

            FieldInfo field;
            if (fields.TryGetValue(key, out field))
                field.SetValue(this, (ObscuredDouble)value);
            else
                specials[key] = value;
        }

        /// <summary>
        /// 키에 값을 더한다 (장비 옵션, 지속효과 합산)
        /// </summary>
        public void Add(string key, double value)
        {
            Set(key, Get(key) + value);
        }

        /// <summary>
        /// 능력치만 복사 (CreatureBase에서 계산용 Ability를 만들 때)
        /// </summary>
        public Ability Copy()
        {
            var copy = new Ability();
            foreach (var field in fields.Values)
                field.SetValue(copy, field.GetValue(this));
            foreach (var pair in specials)
                copy.specials[pair.Key] = pair.Value;
            return copy;
        }

        /// <summary>
        /// 장착 장비 옵션 적용 (공격력/체력은 비율, 나머지는 수치로 더함)
        /// </summary>
        public void EquipEffect(Ability equipAbility)
        {
            Apply(equipAbility, equipRateKeys);
        }

        /// <summary>
        /// 지속효과 적용 (공격력/체력/저항은 비율, 나머지는 수치로 더함)
        /// </summary>
        public void PassiveEffect(Ability passiveAbility)
        {
            Apply(passiveAbility, rateKeys);
        }

        /// <summary>
        /// 스킨 옵션 적용 (지속효과와 같이 %로 적용)
        /// </summary>
        public void SkinEffect(Ability skinAbility)
        {
            Apply(skinAbility, rateKeys);
        }

        private void Apply(Ability other, List<string> multiplyKeys)
        {
            foreach (var key in fields.Keys)
            {
                double value = other.Get(key);
                if (value == 0)
                    continue;
                if (multiplyKeys.Contains(key))
                    Set(key, Get(key) * (1 + value));
                else
                    Set(key, Get(key) + value);
            }
            foreach (var pair in other.specials)
                Add(pair.Key, pair.Value);
        }

        /// <summary>
        /// 물리 피해 감소율 (otherRes: 저항을 깎는 효과의 배율)
        /// </summary>
        public double GetPhyicsResPercent(double otherRes = 1)
        {
            return GetResPercent(phyicsRes * otherRes);
        }

        /// <summary>
        /// 마법 피해 감소율 (otherRes: 저항을 깎는 효과의 배율)
        /// </summary>
        public double GetMagicResPercent(double otherRes = 1)
        {
            return GetResPercent(magicRes * otherRes);
        }

        private static double GetResPercent(double res)
        {
            if (res <= 0)
                return 0;
            return res / (res + ResHalf);
        }

        /// <summary>
        /// 상태이상 시간 감소율 (rate: 상태이상에 걸릴수록 커지는 배율, 처음엔 1)
        /// </summary>
        public double GetSpecialResPercent(double rate = 1)
        {
            return 1 - 1 / (rate * (1 + specialRes));
        }

        /// <summary>
        /// 스킬 시전 속도 (쿨타임 속도를 따른다)
        /// </summary>
        public double GetCastSpeed()
        {
            return coolSpd;
        }

        public static PointType GetPointType(string key)
        {
            PointType pointType;
            if (key != null && pointTypes.TryGetValue(key, out pointType))
                return pointType;
            return PointType.None;
        }

        /// <summary>
        /// 옵션이 비었거나(무작위 포함) 해당 분류인지
        /// </summary>
        public static bool IsPointTypeOrNull(string key, PointType pointType)
        {
            var keyPointType = GetPointType(key);
            return keyPointType == PointType.None || keyPointType == pointType;
        }

        public static WeightType GetArmWeightType(string key)
        {
            if (key == nameof(hpMax) || key == nameof(phyicsRes) || key == nameof(magicRes))
                return WeightType.Heavy;
            if (key == nameof(moveSpd) || key == nameof(attackSpd))
                return WeightType.Light;
            return WeightType.None;
        }

        public static string GetDisplayName(string key)
        {
            if (string.IsNullOrEmpty(key))
                return string.Empty;

            string name;
            if (displayNames.TryGetValue(key, out name))
                return Localization.Format(name);

            int grade;
            if (key.StartsWith(AutoDisEquip) && int.TryParse(key.Substring(AutoDisEquip.Length), out grade))
                return Localization.Format("{0} 장비 자동분해", EquipBase.GetGradeTitle(grade));

            return Localization.Format(key);
        }

        /// <summary>
        /// 표시할 값
        /// isStat: 용사 능력치 표시(공격력/체력/저항은 수치), 아니면 옵션 표시(+, 공격력/체력은 %)
        /// isValuePer: 모두 %로 표시 (스킨 옵션)
        /// </summary>
        public static string GetDisplayValue(string key, double value, bool isStat = true, bool isValuePer = false)
        {
            if (key != null && key.StartsWith(AutoDisEquip))
                return string.Empty;

            string sign = isStat ? string.Empty : "+";
            if (!isValuePer)
            {
                if (key == nameof(phyicsRes) || key == nameof(magicRes) || (isStat && (key == nameof(attack) || key == nameof(hpMax))))
                    return sign + value.ToExtensionCurrencyString();
                if (isStat && key == nameof(attackSpd))
                    return value.ToString("0.00");
            }
            return sign + value.ToString("0.#%");
        }

        public static string GetDisplayText(string key, double value, bool isStat = true, bool isValuePer = false)
        {
            string valueText = GetDisplayValue(key, value, isStat, isValuePer);
            if (valueText.Length == 0)
                return GetDisplayName(key);
            return GetDisplayName(key) + " " + valueText;
        }

        public static string GetDisplayText(Expression<Func<Ability, object>> member, double value, bool isStat = true, bool isValuePer = false)
        {
            return GetDisplayText(StaticReflection.GetMemberName(member), value, isStat, isValuePer);
        }
    }
}
