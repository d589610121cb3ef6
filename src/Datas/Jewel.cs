/*
 * Represents currency-like rewards (gold, scrolls, stones, diamonds, pet pieces and others) as a
 * Treasure made of a Type, an optional code and a count. The static helpers turn a Type into a
 * localized name, a description, a color and colored text. The instance overrides of Treasure call
 * into those helpers. Only PetPiece uses the code: the name, title, color and icon then look up
 * the pet base or pass the code along. Color comes from the ResourceManager scene singleton, so
 * the color and icon methods need that singleton to be loaded.
 */
namespace Datas
{
    using CodeStage.AntiCheat.ObscuredTypes;
    using System;
    using UnityEngine;

    [Serializable]
    public class Jewel : Treasure
    {
        public Type type;
        public ObscuredString code;

        /// <summary>
        /// The code is left empty here, so for a PetPiece this jewel shows the generic pet-piece
        /// name rather than a specific pet's name.
        /// </summary>
        public Jewel(Type type, double count, string log = "")
            : base()
        {
            this.type = type;
            this.code = string.Empty;
            this.count = count;
            this.log = log;
        }

        public Jewel(Type type, string code, double count, string log)
            : base()
        {
            this.type = type;
            this.code = code;
            this.count = count;
            this.log = log;
        }

        /// <summary>
        /// Maps an equipment slot to the stone used to upgrade it, with Pet mapping to SkyStone.
        /// Any type not listed here falls back to WpnStone rather than failing.
        /// </summary>
        public static Type TreasureTypeFromEquipType(EquipBase.Type type)
        {
            if (type == EquipBase.Type.Wpn)
                return Type.WpnStone;
            else if (type == EquipBase.Type.Arm)
                return Type.ArmStone;
            else if (type == EquipBase.Type.Acc)
                return Type.AccStone;
            else if (type == EquipBase.Type.Pet)
                return Type.SkyStone;
            return Type.WpnStone;
        }

        /// <summary>
        /// The code only matters for PetPiece. A non-empty code formats in that pet's name, and an
        /// empty code gives the generic pet-piece name. None, and any type not listed, returns an
        /// empty string.
        /// </summary>
        public static string GetName(Type type, string code = "")
        {
            if (type == Type.Gold)
            {
                return Localization.Format("골드");
            }
            else if (type == Type.HeroScroll)
            {
                return Localization.Format("강화스크롤");
            }
            else if (type == Type.HeroBook)
            {
                return Localization.Format("용사승급서");
            }
            else if (type == Type.Diamond)
            {
                return Localization.Format("크리스탈");
            }
            else if (type == Type.Money)
            {
                return Localization.Format("원");
            }
            else if (type == Type.EquipPiece)
            {
                return Localization.Format("장비 강화석");
            }
            else if (type == Type.WpnStone)
            {
                return Localization.Format("무기 승급석");
            }
            else if (type == Type.ArmStone)
            {
                return Localization.Format("방어구 승급석");
            }
            else if (type == Type.AccStone)
            {
                return Localization.Format("장신구 승급석");
            }
            else if (type == Type.SkyStone)
            {
                return Localization.Format("천공의돌");
            }
            else if (type == Type.PetPiece)
            {
                if (code != string.Empty)
                {
                    return Localization.Format("{0} 조각", EquipBase.GetPetBase(code).name);
                }
                return Localization.Format("펫조각");
            }
            return string.Empty;
        }

        /// <summary>
        /// The color depends on the type alone, so a PetPiece gets the shared jewel color here,
        /// unlike the instance GetColor, which uses the pet's grade.
        /// </summary>
        public static Color GetColor(Type type)
        {
            return SceneSingleton<ResourceManager>.Instance.GetJewelColor(type);
        }

        /// <summary>
        /// Calls GetName without a code, so a PetPiece always gets the generic name wrapped in the
        /// type color.
        /// </summary>
        public static string GetColorName(Type type)
        {
            return GetName(type).ConvertColorText(GetColor(type));
        }

        /// <summary>
        /// PetPiece and None have no description and fall through to an empty string.
        /// </summary>
        public static string GetTypeDescription(Type treasureType)
        {
            if (treasureType == Type.Gold)
            {
                return Localization.Format("용사의 공격력과 체력을 올릴 수 있습니다. 몬스터를 처치하면 얻을 수 있습니다.");
            }
            else if (treasureType == Type.HeroScroll)
            {
                return Localization.Format("용사 강화에 사용됩니다. 마을로 귀환하면 얻을 수 있습니다.");
            }
            else if (treasureType == Type.HeroBook)
            {
                return Localization.Format("용사 고용, 승급에 사용됩니다. 요일던전, PvP, 퀘스트에서 얻을 수 있습니다");
            }
            else if (treasureType == Type.Diamond)
            {
                return Localization.Format("용사, 장비, 아이템 등을 구입하거나 요일던전 재입장에 사용됩니다. 퀘스트에서 얻거나 상점에서 구입할 수 있습니다.");
            }
            else if (treasureType == Type.Money)
            {
                return Localization.Format("화폐");
            }
            else if (treasureType == Type.EquipPiece)
            {
                return Localization.Format("장비 강화에 사용됩니다. 필요없는 장비를 분해하면 얻을 수 있습니다.");
            }
            else if (treasureType == Type.WpnStone)
            {
                return Localization.Format("무기 구매, 승급에 사용됩니다. 영웅등급 이상의 무기를 분해하거나 요일던전, PvP, 퀘스트에서 얻을 수 있습니다.");
            }
            else if (treasureType == Type.ArmStone)
            {
                return Localization.Format("방어구 구매, 승급에 사용됩니다. 영웅등급 이상의 방어구를 분해하거나 요일던전, PvP, 퀘스트에서 얻을 수 있습니다.");
            }
            else if (treasureType == Type.AccStone)
            {
                return Localization.Format("장신구 구매, 승급에 사용됩니다. 영웅등급 이상의 장신구를 분해하거나 요일던전, PvP, 퀘스트에서 얻을 수 있습니다.");
            }
            else if (treasureType == Type.SkyStone)
            {
                return Localization.Format("스킨 구매에 사용됩니다. 천공의탑에서 얻을 수 있습니다.");
            }

            return string.Empty;
        }

        #region implemented abstract members of Treasure

        /// <summary>
        /// Only the type is passed, so a PetPiece's name ignores its code. GetTitle passes the code
        /// and so does show the specific pet.
        /// </summary>
        public override string GetName()
        {
            return GetName(this.type);
        }

        public override Color GetColor()
        {
            // Pet pieces are colored by the pet's grade, which is cast to int and used as an index
            // into gradeColors.
            if (this.type == Type.PetPiece)
            {
                EquipBase petBase = EquipBase.GetPetBase(this.code);
                return SceneSingleton<ResourceManager>.Instance.gradeColors[(int)petBase.grade];
            }
            return SceneSingleton<ResourceManager>.Instance.GetJewelColor(this.type);
        }

        /// <summary>
        /// For PetPiece the localized format puts the name before the count. Every other type
        /// builds the count first, then the name, for example the formatted count followed by the
        /// gold name.
        /// </summary>
        public override string GetTitle()
        {
            if (this.type == Type.PetPiece)
            {
                return Localization.Format("{0} {1}개",
                    GetName(this.type, this.code),
                    this.count.ToExtensionCurrencyString());
            }
            return string.Format("{0} {1}", this.count.ToExtensionCurrencyString(), GetName(this.type, this.code));
        }

        public override string GetColorTitle()
        {
            return GetTitle().ConvertColorText(GetColor());
        }

        /// <summary>
        /// Both type and code are passed to the sprite lookup, so a pet piece can get its own pet's
        /// icon.
        /// </summary>
        public override Sprite GetIconSprite()
        {
            return SceneSingleton<ResourceManager>.Instance.GetJewelSprite(this.type, this.code);
        }

        #endregion

        /// <summary>
        /// Members get implicit integer values from 0 in declaration order, for example Gold is 0
        /// and Diamond is 8. Inserting a member or moving one changes the value of every member
        /// after it.
        /// </summary>
        public enum Type
        {
            Gold, //주의 이 순서를 고쳐선 안됌. 강화석 삭제 처리 남겨놓기 위함.
            HeroScroll,
            HeroBook,
            EquipPiece,
            WpnStone,
            ArmStone,
            AccStone,
            SkyStone,
            Diamond,
            Money,
            PetPiece,
            None,
        }
    }
}
