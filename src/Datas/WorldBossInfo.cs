/*
 * Holds one world boss event and the player's rank entry in it. Whether the event has ended, and
 * the 5-minute window after the end, are judged against MFHttpManager.ServerNow. IsNeedReward
 * combines those checks with claimed keys and earned points. The boss grade, jewel reward and
 * texts are derived from this record together with worldBossRank.
 */
namespace Datas
{
    using CodeStage.AntiCheat.ObscuredTypes;
    using JsonFx.Json;
    using System;
    using System.Linq;
    using UnityEngine;

    [Serializable]
    public class WorldBossInfo : MFData
    {
        public ObscuredInt finder;
        public ObscuredString finderName;
        public ObscuredInt ownerId;
        public ObscuredInt equipGrade;
        public ObscuredInt equipLevel;
        public ObscuredLong id;
        public ObscuredInt level;
        public ObscuredDecimal killRate;
        public ObscuredString server;
        public ObscuredString code;
        public ObscuredBool isCompleted;
        public ObscuredDecimal pointRate;
        public ObscuredInt userCount;
        public Jewel.Type jewelType;
        public ObscuredInt winnerId;
        public ObscuredDecimal jewelRate;
        public DateTime completedTime;
        public DateTime endTime;
        public DateTime startTime;
        public ObscuredDecimal total;
        /// <summary>
        /// Not serialized. It starts as an empty rank so the methods reading it have an object to
        /// use.
        /// </summary>
        [JsonIgnore]
        public WorldBossRank worldBossRank=new WorldBossRank();

        /// <summary>
        /// Requires at least one hero. With a top hero at level 150 and the boss at 90, 60 / 30
        /// gives 2. A killRate of 5 in 7 battles gives 5 − 2 = 3, so the grade is 5. The kill bonus
        /// and the total are each floored at 0.
        /// </summary>
        public int GetBossGrade()
        {
            Creature topHero = Player.main.heroes.OrderByDescending<Creature, int>(x=> x.level).First();
            int levelBonus = ((int)topHero.level - this.level)/30;
            int killBonus = (int) (this.worldBossRank.killRate - (this.worldBossRank.battle - this.worldBossRank.killRate));
            if (killBonus < 0)
            {
                killBonus = 0;
            }
            int bonusIndex = levelBonus + killBonus;
            if (bonusIndex < 0)
            {
                bonusIndex = 0;
            }
            return bonusIndex;
        }

        public Stage MakeStage()
        {
            return Stage.CreateWorldBossStage(this.level, this.equipGrade, this.GetBossGrade(), this.code);
        }

        public Jewel GetJewel()
        {
            // A point of 100 at rate 0.2 gives 20, multiplied by 1.5 to 30 when completed. The
            // amount is rounded up.
            decimal amount = this.jewelRate*this.worldBossRank.point;
            if (this.isCompleted)
            {
                amount *= (decimal)1.5;
            }
            return new Jewel(this.jewelType, (double) Math.Ceiling(amount), "WorldB_" + this.id);
        }

        public EquipDice GetEquipDice()
        {
            return new EquipDice(EquipDice.Type.Random, this.equipGrade, 1f,this.equipLevel, "WorldB_" + this.id, false);
        }

        /// <summary>
        /// Shows days plus hours, or hours plus minutes, dropping a zero second part. Under one
        /// minute it shows a closing-soon message.
        /// </summary>
        public string GetRemainTimeText()
        {
            if (this.IsEnd())
            {
                return Localization.Format("닫힘").ConvertColorText(Color.gray);
            }
            TimeSpan span = this.endTime - MFHttpManager.ServerNow;
            if (span.Days > 0)
            {
                if (span.Hours > 0)
                {
                    return Localization.Format("{0}일 {1}시간 후 종료", span.Days, span.Hours);
                }
                return Localization.Format("{0}일 후 종료", span.Days);
            }
            if (span.Hours <= 0)
            {
                return ((span.Minutes <= 0) ? Localization.Format("곧 닫힙니다") : Localization.Format("{0}분 후 종료", span.Minutes));
            }
            if (span.Minutes > 0)
            {
                return Localization.Format("{0}시간 {1}분 후 종료", span.Hours, span.Minutes);
            }
            return Localization.Format("{0}시간 후 종료", span.Hours);
        }

        public string GetProgressText()
        {
            if (this.IsEnd())
            {
                string text;
                if (this.IsEndDelayTime())
                {
                    text = Localization.Format("결과 집계중...");
                }
                else if (this.isCompleted)
                {
                    text = Localization.Format("섬멸 완료");
                }
                else
                {
                    // The remaining count uses this event's total and killRate, not the player's
                    // rank.
                    text = Localization.Format("섬멸 실패 ({0}마리 남음)", this.total - this.killRate);
                }
                return text.ConvertColorText(Color.gray);
            }
            return Localization.Format("섬멸까지 {0}마리 남음", this.total - this.killRate);
        }

        public string GetFinderText()
        {
            return (Localization.Format("발견자") + " : " + this.finderName);
        }

        public bool IsEnd()
        {
            return (this.isCompleted || (this.endTime <= MFHttpManager.ServerNow));
        }

        /// <summary>
        /// True during the 5 minutes after completion or after the end time, while results are
        /// still shown as being tallied.
        /// </summary>
        public bool IsEndDelayTime()
        {
            return ((this.isCompleted && (this.completedTime.AddMinutes(5.0) > MFHttpManager.ServerNow)) || ((this.endTime <= MFHttpManager.ServerNow) && (this.endTime.AddMinutes(5.0) > MFHttpManager.ServerNow)));
        }

        public bool IsRewarded()
        {
            return Player.main.worldBossRewardedKeys.Contains(this.id);
        }

        /// <summary>
        /// A reward is owed after the end and its 5-minute window, when not yet claimed and the
        /// player earned points.
        /// </summary>
        public bool IsNeedReward()
        {
            return ((this.IsEnd() && !this.IsEndDelayTime()) && (!this.IsRewarded() && (this.worldBossRank.point > (decimal) 0)));
        }

        public bool IsFinder()
        {
            return ((int) this.finder == (int) this.worldBossRank.playerId);
        }
    }
}
