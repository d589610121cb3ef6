/*
 * Represents an equipment box Treasure with a grade capped at 4, plus its display name, title,
 * color and icon. The color is taken one grade above the box's own grade, and the icon sprite is
 * looked up by a name built from the grade.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Datas;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Datas
{
    [Serializable]
    public class GradeBox : Treasure
    {
        public ObscuredInt grade;

        /// <summary>
        /// Grades above 4 are clamped to 4. Lower values are kept as given, and GetName returns an
        /// empty string for anything but 2, 3 or 4.
        /// </summary>
        public GradeBox(int grade)
        {
            if (grade > 4)
            {
                grade = 4;
            }
            this.grade = grade;
            count = 1;
        }

        public override string GetName()
        {
            if ((int)grade == 2)
            {
                return Localization.Format("평범한 장비상자");
            }
            else if ((int)grade == 3)
            {
                return Localization.Format("특별한 장비상자");
            }
            else if ((int)grade == 4)
            {
                return Localization.Format("신비한 장비상자");
            }
            return string.Empty;
        }

        public override Color GetColor()
        {
            // The palette is shifted up one step, so a grade 2 box uses the grade 3 color.
            return SceneSingleton<ResourceManager>.Instance.gradeColors[(int)grade + 1];
        }

        public override string GetTitle()
        {
            return GetName();
        }

        public override Sprite GetIconSprite()
        {
            // For example, grade 3 looks up the sprite "Store_Grade3Box".
            return SceneSingleton<ResourceManager>.Instance.menuIcons.GetSprite("Store_Grade" + grade + "Box");
        }
    }
}
