/*
 * Describes an equipment drop as a Treasure that holds a requested category, a grade, a stage and
 * a first-roll chance, and turns it into a concrete EquipBase on demand. A grade of 1 or below
 * means the grade has not been rolled yet. GetEquipBase then calls DiceRandomGrade, which feeds
 * stage, randomDice and isServant into EquipBase.GetRandomGrade. The category then chooses which
 * EquipBase.GetRandomEquipBase overload runs. For weapon categories, a hero with a matching attack
 * type is chosen first. Name, title, color and icon come from the category and grade for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Datas;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Datas
{
    [Serializable]
    public class EquipDice : Treasure
    {
        /// <summary>
        /// Categories of drop; the three weapon kinds map onto SkillBase.AttackType Melee, Range
        /// and Magic in GetEquipBase.
        /// </summary>
        public enum Type
        {
            Random, Arm, Acc, MeleeWpn, RangeWpn, MagicWpn
        }
        public Type type;
        /// <summary>
        /// Passed to GetRandomGrade as firstChance, the probability that the roll yields any
        /// equipment at all.
        /// </summary>
        public ObscuredFloat randomDice;
        public ObscuredBool isServant;
        public ObscuredString code;
        public ObscuredInt grade;
        public ObscuredInt stage;

        public EquipDice(Type type, int grade, float randomDice, int stage, string log, bool isServant = false)
        {
            this.type = type;
            this.grade = grade;
            this.stage = stage;
            this.randomDice = randomDice;
            this.isServant = isServant;
            count = 1;
            this.log = log;
        }

        public static string GetName(Type type)
        {
            if (type == Type.MeleeWpn)
            {
                return Localization.Format("근접 무기");
            }
            else if (type == Type.RangeWpn)
            {
                return Localization.Format("원거리 무기");
            }
            else if (type == Type.MagicWpn)
            {
                return Localization.Format("마법 무기");
            }
            else if (type == Type.Arm)
            {
                return Localization.Format("방어구");
            }
            else if (type == Type.Acc)
            {
                return Localization.Format("장신구");
            }
            if (type == Type.Random)
            {
                return Localization.Format("장비");
            }
            return string.Empty;
        }

        public override string GetName()
        {
            return GetName(type);
        }

        public override Color GetColor()
        {
            return SceneSingleton<ResourceManager>.Instance.gradeColors[(int)grade];
        }

        /// <summary>
        /// Grades 3 to 6 get their grade title. Any other grade, including 2 and an unrolled 0 or
        /// 1, is labelled as random.
        /// </summary>
        public override string GetTitle()
        {
            string title = string.Empty;
            if ((int)grade >= 3 && (int)grade <= 6)
            {
                title = EquipBase.GetGradeTitle(grade);
            }
            else
            {
                title = Localization.Format("무작위");
            }
            title += " " + GetName(type);
            return title;
        }

        public override Sprite GetIconSprite()
        {
            return SceneSingleton<ResourceManager>.Instance.gradeBoxSprites[(int)grade];
        }

        /// <summary>
        /// A negative magicChance means "use the current battle's material find", so the default
        /// argument reads it from BattleField.
        /// </summary>
        public void DiceRandomGrade(double magicChance = -1)
        {
            if (magicChance < 0)
            {
                magicChance = SceneSingleton<BattleField>.Instance.GetBattleMaterialFind();
            }
            grade = EquipBase.GetRandomGrade(stage, magicChance, randomDice, isServant);
        }

        /// <summary>
        /// The grade is rolled lazily here, and the roll can return 0. The GetRandomEquipBase
        /// overloads then return null for that grade, so callers must handle a null result.
        /// </summary>
        public EquipBase GetEquipBase()
        {
            EquipBase equipBase = null;
            if ((int)grade <= 1)
            {
                DiceRandomGrade();
            }
            if (type == Type.Random)
            {
                equipBase = EquipBase.GetRandomEquipBase(grade, new List<EquipBase.Type> { EquipBase.Type.Wpn, EquipBase.Type.Arm, EquipBase.Type.Acc });
            }
            else if (type == Type.Arm)
            {
                equipBase = EquipBase.GetRandomEquipBase(grade, EquipBase.Type.Arm);
            }
            else if (type == Type.Acc)
            {
                equipBase = EquipBase.GetRandomEquipBase(grade, EquipBase.Type.Acc);
            }
            else if (type == Type.MeleeWpn || type == Type.RangeWpn || type == Type.MagicWpn)
            {
                SkillBase.AttackType weaponType = SkillBase.AttackType.Melee;
                if (type == Type.MeleeWpn)
                {
                    weaponType = SkillBase.AttackType.Melee;
                }
                else if (type == Type.RangeWpn)
                {
                    weaponType = SkillBase.AttackType.Range;
                }
                else if (type == Type.MagicWpn)
                {
                    weaponType = SkillBase.AttackType.Magic;
                }
                // Prefers the player's own heroes whose normal skill has the requested attack
                // type, so weapon drops tend to suit the current party.
                List<Creature> heroes = Player.main.heroes.FindAll(hero => hero.normalSkill.attackType == weaponType);
                if (heroes.Count > 0)
                {
                    Creature newHero = heroes[UnityEngine.Random.Range(0, heroes.Count)];
                    equipBase = EquipBase.GetRandomEquipBase(grade, EquipBase.Type.Wpn, newHero.creatureBase.code);
                }
                else //일치하는 직업의 영웅이 없는 경우
                {
                    // If no owned hero matches, a random hero-class creature with that attack type
                    // supplies the equippable groups.
                    CreatureBase creatureBase = CreatureBase.GetRandomCreature(CreatureBase.ClassType.Hero, weaponType);
                    equipBase = EquipBase.GetRandomEquipBase(grade, EquipBase.Type.Wpn, creatureBase.code);
                }
            }
            return equipBase;
        }
    }
}
