using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace Datas
{
    /// <summary>
    /// 스테이지 (원정, 던전, PvP, 천공의탑, 차원의 습격)
    /// 전장(BattleField)이 읽는 몬스터 구성과 보상, 승리 후 처리(RewardStage)를 가진다.
    /// </summary>
    [Serializable]
    public class Stage : MFData
    {
        /// <summary>
        /// 순서 주의: Fellowship ~ StageBoss 는 원정, WorldBoss 까지는 보스가 왕보스 (BattleField 에서 크기 비교)
        /// </summary>
        public enum StageType
        {
            Fellowship,
            MiniBoss,
            StageBoss,
            PetDungeon,
            TreasureDungeon,
            WeekDungeon,
            WorldBoss,
            PvP,
            Sky
        }

        /// <summary>
        /// 요일던전 난이도(등급 2~6)별 레벨
        /// </summary>
        private static readonly int[] weekDungeonLevels = new int[] { 0, 0, 10, 40, 100, 200, 400 };

        public StageType stageType;
        public ObscuredInt level;
        public ObscuredInt grade;

        public List<string> servantCodes = new List<string>();
        public List<string> bossCodes = new List<string>();
        public List<string> bossSkillCodes = new List<string>();
        public ObscuredInt bossGrade = 1;
        public ObscuredFloat bossHugeRate = 1.5f;

        /// <summary>
        /// 몬스터 무리 수 (마지막 무리 자리는 보스, 천공의탑은 무리마다 보스)
        /// </summary>
        public ObscuredInt servantGroupCount;

        /// <summary>
        /// 무리당 몬스터 수
        /// </summary>
        public ObscuredFloat density;

        /// <summary>
        /// 제한시간 (0이면 없음)
        /// </summary>
        public ObscuredFloat limitTime;
        public ObscuredFloat currentTime;
        public bool isEndStage;

        public List<Treasure> rewardTreasures = new List<Treasure>();

        /// <summary>
        /// 입장에 필요한 재료 (숨겨진 던전, 승리하면 소모)
        /// </summary>
        public List<string> needMaterialCodes = new List<string>();
        public ObscuredInt needMaterialCount;

        public Rank playerRank;
        public Rank pvpEnemyRank;
        public Jewel.Type weekRewardType;

        static Stage CreateFellowship(StageType stageType, int level)
        {
            Stage stage = new Stage();
            stage.stageType = stageType;
            stage.level = level;
            stage.grade = 0;
            stage.servantGroupCount = 4;
            stage.density = 2;
            stage.servantCodes = FindMonsterCodes(level, 5, 3);
            return stage;
        }

        static Stage CreateDungeon(StageType stageType, int level, int grade)
        {
            Stage stage = new Stage();
            stage.stageType = stageType;
            stage.level = level;
            stage.grade = grade;
            stage.servantGroupCount = 5;
            stage.density = 3;
            stage.servantCodes = FindMonsterCodes(level, 5, 3);
            stage.bossCodes = FindMonsterCodes(level, 3, 1);
            stage.AddBossSkills(2);
            return stage;
        }

        static List<string> FindMonsterCodes(int level, int limitCount, int resultCount)
        {
            return CreatureBase.FindRandomMonsters(SkillBase.AttackType.None, level, limitCount, resultCount).ConvertAll(x => (string)x.code);
        }

        void AddBossSkills(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var skillBase = SkillBase.GetRandomPassiveSkillBase(bossSkillCodes, CreatureBase.ClassType.Monster);
                if (skillBase != null)
                    bossSkillCodes.Add(skillBase.code);
            }
        }

        /// <summary>
        /// 일반 원정 스테이지
        /// </summary>
        public static Stage CreateNormalStage(int level)
        {
            return CreateFellowship(StageType.Fellowship, level);
        }

        /// <summary>
        /// 10층마다 나오는 미니보스 (reward: 처음 한번만 주는 보상, 없으면 무작위 장비)
        /// </summary>
        public static Stage CreateStageMiniBoss(int level, Treasure reward = null)
        {
            Stage stage = CreateFellowship(StageType.MiniBoss, level);
            var candidates = CreatureBase.FindMonsterBases(level, 3).ConvertAll(x => (string)x.code);
            if (candidates.Count > 1)
                candidates.Remove(Player.main.lastMiniBossCode);
            stage.bossCodes.Add(candidates[UnityEngine.Random.Range(0, candidates.Count)]);
            stage.AddBossSkills(1);
            stage.rewardTreasures.Add(reward ?? new EquipDice(EquipDice.Type.Random, 0, 1f, level, "MiniB." + level));
            return stage;
        }

        /// <summary>
        /// 50층마다 나오는 스테이지 보스 (최고 기록을 넘을 때만 보상 장비, 500층마다 등급이 오른다)
        /// </summary>
        public static Stage CreateStageBoss(int level)
        {
            Stage stage = CreateFellowship(StageType.StageBoss, level);
            stage.bossCodes.Add(CreatureBase.FindMonsterBases(level, 1)[0].code);
            stage.bossHugeRate = 2f;
            stage.AddBossSkills(2);
            if (level > Player.main.topClearStage)
            {
                int rewardGrade = Math.Min(3 + level / 500, 6);
                stage.rewardTreasures.Add(new EquipDice(EquipDice.Type.Random, rewardGrade, 1f, level, "StgB_" + level));
            }
            return stage;
        }

        /// <summary>
        /// 숨겨진 던전 (level 은 보상 장비의 품질, 재료는 던전마다 정해져 있다)
        /// </summary>
        public static Stage CreateTreasureDungeonStage(int level, int grade, EquipDice.Type equipType)
        {
            Stage stage = CreateDungeon(StageType.TreasureDungeon, level, grade);
            var random = new System.Random(level * 10 + grade);
            var monsters = CreatureBase.FindMonsterBases(level, 5);
            int materialGrade = Math.Min(Math.Max(grade - 1, 3), 5);
            while (stage.needMaterialCodes.Count < 2 && stage.needMaterialCodes.Count < monsters.Count)
            {
                var code = Material.GetFullCode(Material.GetCodeFromCreatureCode(monsters[random.Next(monsters.Count)].code), materialGrade);
                if (!stage.needMaterialCodes.Contains(code))
                    stage.needMaterialCodes.Add(code);
            }
            stage.needMaterialCount = 3 * (grade - 2);
            stage.rewardTreasures.Add(new EquipDice(equipType, grade, 1f, level, "HiddenD_" + grade));
            return stage;
        }

        /// <summary>
        /// 펫 던전 (보스는 펫, 보상은 펫 조각)
        /// </summary>
        public static Stage CreatePetDungeonStage(int level, string code)
        {
            Stage stage = CreateDungeon(StageType.PetDungeon, level, 6);
            stage.bossCodes = new List<string>() { code };
            var count = UpgradeBase.GetBase("EquipPetGet").GetLvUpPrice(-1, 1);
            stage.rewardTreasures.Add(new Jewel(Jewel.Type.PetPiece, code, count, "PetD_" + code));
            return stage;
        }

        /// <summary>
        /// 요일던전 (난이도 = 등급 2~6)
        /// </summary>
        public static Stage CreateWeekDungeonStage(int grade, Jewel.Type rewardType)
        {
            Stage stage = CreateDungeon(StageType.WeekDungeon, weekDungeonLevels[grade], grade);
            stage.weekRewardType = rewardType;
            stage.rewardTreasures.Add(new Jewel(rewardType, 5 * Math.Pow(2, grade - 2), "WeekD_" + grade));
            return stage;
        }

        /// <summary>
        /// 차원의 습격 (제한시간 안에 처치한 수가 결과)
        /// </summary>
        public static Stage CreateWorldBossStage(int level, int equipGrade, int bossGrade, string code)
        {
            Stage stage = CreateDungeon(StageType.WorldBoss, level, equipGrade);
            stage.bossCodes = new List<string>() { code };
            stage.bossGrade = 2 + bossGrade;
            stage.bossHugeRate = 2f;
            stage.limitTime = 60;
            return stage;
        }

        public static Stage CreatePvpStage(Rank rank, Rank enemyRank, int diaCount, int stoneCount)
        {
            Stage stage = new Stage();
            stage.stageType = StageType.PvP;
            stage.playerRank = rank;
            stage.pvpEnemyRank = enemyRank;
            stage.limitTime = 90;
            if (diaCount > 0)
                stage.rewardTreasures.Add(new Jewel(Jewel.Type.Diamond, diaCount, "Pvp_" + rank.battle));
            if (stoneCount > 0)
                stage.rewardTreasures.Add(new Jewel((Jewel.Type)UnityEngine.Random.Range((int)Jewel.Type.WpnStone, (int)Jewel.Type.AccStone + 1), stoneCount, "Pvp_" + rank.battle));
            return stage;
        }

        /// <summary>
        /// 천공의탑 (층이 높을수록 강하고 보스가 많다)
        /// </summary>
        public static Stage CreateSkyStage(Rank rank, int stoneCount)
        {
            int floor = Math.Max(1, rank.floor);
            Stage stage = CreateDungeon(StageType.Sky, 100 * floor, 0);
            stage.playerRank = rank;
            stage.servantGroupCount = 3;
            stage.bossCodes = FindMonsterCodes(stage.level, 3, Math.Min(1 + floor / 10, 3));
            stage.limitTime = 120;
            stage.rewardTreasures.Add(new Jewel(Jewel.Type.SkyStone, stoneCount, "Sky_" + floor));
            stage.rewardTreasures.Add(new EquipDice(EquipDice.Type.Random, 0, 1f, stage.level, "Sky_" + floor));
            return stage;
        }

        /// <summary>
        /// 원정 스테이지인지 (원정 보스 포함)
        /// </summary>
        public bool IsFellowshipStage()
        {
            return stageType <= StageType.StageBoss;
        }

        public Creature CreateServant()
        {
            string code = servantCodes[UnityEngine.Random.Range(0, servantCodes.Count)];
            return new Creature(code, Creature.Side.Right, Creature.Type.Enemy, level);
        }

        public List<Creature> CreateBosses()
        {
            var bosses = new List<Creature>();
            foreach (var code in bossCodes)
            {
                var boss = new Creature(code, Creature.Side.Right, Creature.Type.Enemy, level, bossGrade);
                boss.hugeRate = bossHugeRate;
                boss.AddPassiveSkills(bossSkillCodes);
                boss.CalculateAbility();
                bosses.Add(boss);
            }
            return bosses;
        }

        public Treasure GetFirstTreasure()
        {
            if (rewardTreasures.Count > 0)
                return rewardTreasures[0];
            return null;
        }

        public int GetDisplayLevel()
        {
            return level;
        }

        /// <summary>
        /// 난이도 이름 (등급 이름)
        /// </summary>
        public string GetDifficultString()
        {
            return EquipBase.GetGradeTitle(grade);
        }

        public string GetTitle()
        {
            switch (stageType)
            {
                case StageType.MiniBoss:
                    return Localization.Format("미니보스");
                case StageType.StageBoss:
                    return Localization.Format("스테이지 보스");
                case StageType.PetDungeon:
                    return Localization.Format("펫 던전");
                case StageType.TreasureDungeon:
                    return Localization.Format("숨겨진 던전");
                case StageType.WeekDungeon:
                    return Localization.Format("{0} 던전", Jewel.GetName(weekRewardType));
                case StageType.WorldBoss:
                    return Localization.Format("차원의 습격");
                case StageType.PvP:
                    return RankInfo.GetName(playerRank.type);
                case StageType.Sky:
                    return RankInfo.GetName(playerRank.type) + " " + Localization.Format("{0}층", Math.Max(1, playerRank.floor));
            }
            return Localization.Format("STAGE {0}", level);
        }

        public string GetFullTitle()
        {
            switch (stageType)
            {
                case StageType.Fellowship:
                case StageType.PvP:
                case StageType.Sky:
                    return GetTitle();
                case StageType.MiniBoss:
                case StageType.StageBoss:
                    return Localization.Format("STAGE {0}", level) + " " + GetTitle();
                case StageType.TreasureDungeon:
                case StageType.WeekDungeon:
                    return GetDifficultString() + " " + GetTitle() + " Lv." + GetDisplayLevel();
            }
            return GetTitle() + " Lv." + GetDisplayLevel();
        }

        /// <summary>
        /// 보스 체력바 제목
        /// </summary>
        public string GetBossTitle()
        {
            if (bossCodes.Count > 0)
                return CreatureBase.GetBase(bossCodes[0]).name + " Lv." + level;
            return GetFullTitle();
        }

        /// <summary>
        /// 결과 점수 (PvP: 대전점수 증감, 천공의탑: 시즌점수, 차원의 습격: 처치 수), notices 에 결과창 문구를 더한다
        /// </summary>
        public decimal GetResultPoint(bool isWin = true, List<string> notices = null)
        {
            var battleField = SceneSingleton<BattleField>.Instance;
            if (notices == null)
                notices = new List<string>();

            decimal point = 0;
            if (stageType == StageType.PvP)
            {
                // 점수 차이에 따른 예상 승률만큼 덜 얻고 더 잃는다
                double expected = 1 / (1 + Math.Pow(10, ((int)pvpEnemyRank.point - (int)playerRank.point) / 400.0));
                point = (decimal)Math.Round(30 * ((isWin ? 1 : 0) - expected));
                if (isWin && point < 1)
                    point = 1;
                notices.Add(Localization.Format("점수 : {0}점", point.ToString("+0;-0;0")));
            }
            else if (stageType == StageType.Sky)
            {
                // 남은 시간이 많을수록, 골드획득이 높을수록 많이 얻는다
                if (isWin)
                {
                    double timeRate = limitTime > 0 ? currentTime / limitTime : 0;
                    point = (decimal)Math.Round(100 * Math.Max(1, playerRank.floor) * (1 + timeRate) * (1 + battleField.GetBattleGoldFind()));
                }
                notices.Add(Localization.Format("점수 : {0}점", point.ToString("+0;-0;0")));
            }
            else if (stageType == StageType.WorldBoss)
            {
                // 처치한 수 + 살아있는 보스에게 준 피해 비율
                point = battleField.GetAllEnemyCount() - battleField.GetAllLiveEnemyCount();
                foreach (var bossSprite in battleField.bossSprites)
                {
                    if (bossSprite.creature.IsLive())
                        point += (decimal)(1 - bossSprite.creature.GetHpRate());
                }
                point = Math.Round(point, 2);
                notices.Add(Localization.Format("{0}마리 처치", point));
            }
            else if (isWin)
            {
                foreach (var treasure in rewardTreasures)
                    notices.Add(treasure.GetColorTitle());
            }
            return point;
        }

        /// <summary>
        /// 승리한 스테이지의 보상 처리 (보상상자를 연 뒤, 워프로 건너뛴 스테이지, 부재중 원정)
        /// 보물은 보상상자와 부재중 원정이 지급하고, 여기서는 클리어를 기록한다. 처음 한번만 주는 보상은 비운다.
        /// </summary>
        public void RewardStage()
        {
            var player = Player.main;
            if (IsFellowshipStage())
            {
                player.ClearStage(level);
            }
            else if (stageType == StageType.TreasureDungeon || stageType == StageType.PetDungeon)
            {
                player.AddQuestValue("QuestDayTreasureDungeon", 1);
            }
            else if (stageType == StageType.WeekDungeon)
            {
                player.weekDungeonRewards.Add(player.weekDungeonSelectedDayOfWeek);
                player.weekDungeonTry = -1;
                player.AddQuestValue("QuestDayWeekDungeon", 1);
            }

            rewardTreasures.Clear();
            Player.RewardedStageEvent.Invoke(this);
        }
    }
}
