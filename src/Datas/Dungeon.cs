/*
 * Describes a treasure or pet dungeon that is built by one of two factory methods and turned into
 * a playable Stage by CreateStage. Each factory fills every field except isOpen and isFound, and
 * CreateStage chooses the stage builder by type.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using MovementEffects;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace Datas
{
    [System.Serializable]
    public class Dungeon : Unit
    {
        public enum Type
        {
            Treasure, //< 보물 던전
            Pet //< 펫 던전
        }

        public Type type;
        public ObscuredInt level;
        public ObscuredInt apearLv;
        public ObscuredInt grade;
        public ObscuredString code;
        public EquipDice.Type equipType;
        public ObscuredBool isOpen;
        public ObscuredBool isFound;

        static public Dungeon CreateTreasureDungeon(int level, int apearLv, int grade, EquipDice.Type equipType)
        {
            Dungeon d = new Dungeon();
            d.type = Dungeon.Type.Treasure;
            d.level = level;
            d.apearLv = apearLv;
            d.grade = grade;
            // Treasure dungeons have no code; only pet dungeons use it.
            d.code = string.Empty;
            d.equipType = equipType;
            return d;
        }

        static public Dungeon CreatePetDungeon(int apearLv, string code)
        {
            Dungeon d = new Dungeon();
            d.type = Dungeon.Type.Pet;
            // A pet dungeon's level always equals its appear level, with a fixed grade of 6 and a
            // random equip type.
            d.level = apearLv;
            d.apearLv = apearLv;
            d.grade = 6;
            d.code = code;
            d.equipType = EquipDice.Type.Random;
            return d;
        }

        public Stage CreateStage()
        {
            if (this.type == Type.Treasure)
            {
                return Stage.CreateTreasureDungeonStage(level, grade, equipType);
            }
            // Any type other than Treasure builds a pet dungeon stage from level and code.
            return Stage.CreatePetDungeonStage(level, code);
        }
    }
}
