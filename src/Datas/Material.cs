/*
 * Describes a crafting material reward. A material is identified by a two-digit code from "01" to
 * "15" and a grade from 3 to 5, and the two are combined into a full code such as "07_G4" that is
 * used for the icon lookup. FixedCode materials keep their code. Random materials draw a new code
 * on each GetFullCode call. A grade of 0 survives VerifyGrade and is rolled by DiceRandomGrade,
 * using the stage and a material-find bonus, the first time GetFullCode runs.
 */
namespace Datas
{
    using CodeStage.AntiCheat.ObscuredTypes;
    using System;

    using UnityEngine;

    [Serializable]
    public class Material : Treasure
    {
        public enum Type
        {
            FixedCode,
            Random
        }

        public Type type;
        public ObscuredString code;
        public ObscuredInt grade;
        public ObscuredInt stage;

        /// <summary>
        /// The count is always 1, and the grade is clamped by VerifyGrade.
        /// </summary>
        public Material(string code, int grade, int stage, string log)
            : base()
        {
            this.type = Type.FixedCode;
            this.code = code;
            this.grade = grade;
            this.count = 1;
            this.stage = stage;
            this.log = log;

            VerifyGrade();
        }

        public Material(int grade, int stage, string log)
            : base()
        {
            this.type = Type.Random;
            this.code = string.Empty;
            this.grade = grade;
            this.count = 1;
            this.stage = stage;
            this.log = log;

            VerifyGrade();
        }

        /// <summary>
        /// Parses a full code such as "07_G4" into code "07" and grade 4. The stage is fixed at 1
        /// here.
        /// </summary>
        public Material(string fullCode, string log = "")
            : base()
        {
            this.type = Type.FixedCode;
            this.code = GetCodeFromFullCode(fullCode);
            this.grade = GetGradeFromFullCode(fullCode);
            this.count = 1;
            this.stage = 1;
            this.log = log;

            VerifyGrade();
        }

        /// <summary>
        /// 0 is kept to mean "roll later", above 5 becomes 5, and everything else below 3 becomes
        /// 3. For example 7 becomes 5, 2 becomes 3 and -1 becomes 3.
        /// </summary>
        void VerifyGrade()
        {
            if (this.grade == 0)
                return;
            else if (this.grade > 5)
                this.grade = 5;
            else if (this.grade < 3)
                this.grade = 3;
        }

        public static string GetCodeFromCreatureCode(string creatureCode)
        {
            // Wraps any creature number into 1 to 15 and zero-pads it. For example creature 17
            // gives (16 % 15) + 1 = 2, so "02", and creature 15 gives "15".
            return (((CreatureBase.IntCodeFromCode(creatureCode) - 1) % 15) + 1).ToString("00");
        }

        public static string GetFullCode(string code, int grade)
        {
            // The code is a string, so the "00" format has no effect and the code is inserted as
            // is. For example "07" with grade 4 gives "07_G4".
            return string.Format("{0:00}_G{1}", code, grade);
        }

        public static string GetCodeFromFullCode(string fullCode)
        {
            string[] split = fullCode.Split('_');
            return split[0];
        }

        public static int GetGradeFromFullCode(string fullCode)
        {
            // Reads only the last character, so this works only while grades are single digits.
            // For example "07_G4" gives 4.
            return int.Parse(fullCode.Substring(fullCode.Length - 1, 1));
        }

        /// <summary>
        /// Any code outside "01" to "15", including one without zero-padding such as "7", returns
        /// an empty string.
        /// </summary>
        public static string GetName(string code)
        {
            if (code == "01")
                return Localization.Format("동물가죽");
            else if (code == "02")
                return Localization.Format("나무조각");
            else if (code == "03")
                return Localization.Format("기생체");
            else if (code == "04")
                return Localization.Format("기계부품");
            else if (code == "05")
                return Localization.Format("꽃");
            else if (code == "06")
                return Localization.Format("광석");
            else if (code == "07")
                return Localization.Format("잠금장치");
            else if (code == "08")
                return Localization.Format("못");
            else if (code == "09")
                return Localization.Format("실타래");
            else if (code == "10")
                return Localization.Format("광물괴");
            else if (code == "11")
                return Localization.Format("물약");
            else if (code == "12")
                return Localization.Format("열매");
            else if (code == "13")
                return Localization.Format("석조");
            else if (code == "14")
                return Localization.Format("마법조각");
            else if (code == "15")
                return Localization.Format("주문서");
            return string.Empty;
        }

        #region implemented abstract members of Treasure

        public override string GetName()
        {
            if (this.type == Type.Random)
            {
                return Localization.Format("무작위 재료");
            }
            else if (this.type == Type.FixedCode)
            {
                return GetName(this.code);
            }
            return string.Empty;
        }

        public override Color GetColor()
        {
            // The grade is used directly as an index into gradeColors, so a grade of 0 that has
            // not been rolled yet uses entry 0.
            return SceneSingleton<ResourceManager>.Instance.gradeColors[this.grade];
        }

        public override string GetTitle()
        {
            // Any grade other than 3, 4 or 5, such as 0 before it is rolled, gives an empty title.
            if (this.grade == 3)
            {
                return Localization.Format("일반 {0}", this.GetName());
            }
            else if (this.grade == 4)
            {
                return Localization.Format("상급 {0}", this.GetName());
            }
            else if (this.grade == 5)
            {
                return Localization.Format("최상급 {0}", this.GetName());
            }
            return string.Empty;
        }

        public override Sprite GetIconSprite()
        {
            // A Random material has no fixed code, so it has no icon and returns null.
            if (this.type == Type.FixedCode)
            {
                return SceneSingleton<ResourceManager>.Instance.GetMaterialSprite(this.GetFullCode());
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Has side effects. A grade of 2 or less, which after VerifyGrade can only be 0, is rolled
        /// and stored, so later calls keep that grade.
        /// </summary>
        public string GetFullCode()
        {
            if (this.grade <= 2)
            {
                DiceRandomGrade();
            }

            string materialCode = this.code;
            if (this.type == Type.Random)
            {
                // The upper bound of the integer Range is exclusive, so this gives codes "01" to
                // "15", matching GetName. A new code is drawn on every call.
                materialCode = UnityEngine.Random.Range(1, 16).ToString("00");
            }
            return GetFullCode(materialCode, this.grade);
        }

        public void DiceRandomGrade(double magicChance = -1)
        {
            // A negative value, the default, means the bonus is read from the current BattleField.
            if (magicChance < 0)
                magicChance = SceneSingleton<BattleField>.Instance.GetBattleMaterialFind(null);

            this.grade = 3;
            // For example, stage 100 with a bonus of 0 gives 0.0005 × 100 = 0.05, so a 5% chance
            // of grade 4.
            double seed = 0.0005 * this.stage * (1 + magicChance * 0.5);
            GameManager.DebugLog("GetRandomMaterialGrade G4 seed:" + seed);
            if (UnityEngine.Random.value <= seed)
            {
                this.grade = 4;
                // Only grade-4 results get this second roll. At stage 100 with a bonus of 0 it is
                // 0.003, so a 0.3% chance of grade 5.
                seed = 0.00003 * this.stage * (1 + magicChance * 0.15f);
                GameManager.DebugLog("GetRandomMaterialGrade G5 seed:" + seed);
                if (UnityEngine.Random.value <= seed)
                {
                    this.grade = 5;
                }
            }
        }
    }
}
