/*
 * Player's standing in one world boss event. Its point, battle, killRate and playerId drive
 * WorldBossInfo's reward, grade and finder checks.
 */
namespace Datas
{
    using CodeStage.AntiCheat.ObscuredTypes;
    using System;

    [Serializable]
    public class WorldBossRank : MFData
    {
        public ObscuredInt accountId;
        public ObscuredLong id;
        public ObscuredLong infoId;
        public ObscuredDecimal killRate;
        public ObscuredDecimal point;
        public ObscuredInt battle;
        public ObscuredInt playerId;
        public DateTime saveTime;
        public ObscuredString userName;
    }
}
