/*
 * Base record for a granted reward, holding an amount and log text. Its virtual members return
 * neutral defaults (white, no sprite, empty strings) for subclasses to replace. GetColorTitle
 * colors whatever GetTitle returns with GetColor.
 */
namespace Datas
{
    using CodeStage.AntiCheat.ObscuredTypes;
    using System;
    using UnityEngine;

    [Serializable]
    public class Treasure : MFData
    {
        public ObscuredDouble count;
        public ObscuredString log = string.Empty;

        public virtual Color GetColor()
        {
            return Color.white;
        }

        public virtual Sprite GetIconSprite()
        {
            return null;
        }

        public virtual string GetName()
        {
            return string.Empty;
        }

        public virtual string GetColorTitle()
        {
            return this.GetTitle().ConvertColorText(this.GetColor());
        }

        public virtual string GetTitle()
        {
            return string.Empty;
        }
    }
}
