/*
 * Holds one mail message as received from the server, with its reward encoded as the rewardType
 * string plus rewardValue and subValue. The treasure property turns that encoding into a Treasure
 * object and caches it. ReceiveReward hands the reward to Player.main. CompleteReward records the
 * mail id in mailRewardedKeys, which is the set IsReward checks. IsLive and IsEvent are
 * independent checks on the time window and on the reward-type suffix.
 */
namespace Datas
{
    using CodeStage.AntiCheat.ObscuredTypes;
    using JsonFx.Json;
    using System;
    using UnityEngine;

    [Serializable]
    public class MailData : MFData
    {
        public ObscuredLong id;
        public ObscuredLong playerId;
        public ObscuredString title;
        public ObscuredString description;
        public ObscuredString rewardType;
        public ObscuredDouble rewardValue;
        public ObscuredDouble subValue;
        public ObscuredInt isNotice;
        public DateTime createdTime;
        public DateTime endTime;

        /// <summary>
        /// JsonIgnore keeps the built reward cache out of the serialized mail data.
        /// </summary>
        [JsonIgnore]
        private Treasure _treasure;

        public MailData()
            : base()
        {
        }

        [JsonIgnore]
        public Treasure treasure
        {
            // The checks run in order: "Notice", then Jewel type names with value at least 1, then
            // EquipDice type names with value at least 2, then "GradeBox". If nothing matches, an
            // error is logged and the cache stays null, so the next access tries again and logs
            // again.
            get
            {
                if (this._treasure == null)
                {
                    if (this.rewardType == "Notice")
                    {
                        this._treasure = new Treasure();
                    }
                    else if (Enum.IsDefined(typeof(Jewel.Type), (string)this.rewardType) && this.rewardValue >= 1)
                    {
                        // The log tag carries the mail id, for example id 42 gives "Mail_42".
                        this._treasure = new Jewel(((string)this.rewardType).ToEnum<Jewel.Type>(), this.rewardValue, "Mail_" + this.id);
                    }
                    else if (Enum.IsDefined(typeof(EquipDice.Type), (string)this.rewardType) && this.rewardValue >= 2)
                    {
                        // rewardValue and subValue are truncated to int before they are passed to
                        // the EquipDice constructor.
                        this._treasure = new EquipDice(((string)this.rewardType).ToEnum<EquipDice.Type>(), (int)this.rewardValue, 1, (int)this.subValue, "Mail_" + this.id, false);
                    }
                    else if (this.rewardType == "GradeBox")
                    {
                        this._treasure = new GradeBox((int)this.rewardValue);
                    }
                    else
                    {
                        Debug.LogError("Unknown Treasure:" + this.rewardType + " value:" + this.rewardValue);
                    }
                }
                return this._treasure;
            }
        }

        public bool IsLive()
        {
            // The mail is live from createdTime inclusive until endTime exclusive, measured
            // against server time rather than the device clock.
            return this.createdTime <= MFHttpManager.ServerNow
                && this.endTime > MFHttpManager.ServerNow;
        }

        public bool IsEvent()
        {
            return ((string)this.rewardType).EndsWith("Event");
        }

        public bool IsReward()
        {
            return Player.main.mailRewardedKeys.Contains(this.id);
        }

        /// <summary>
        /// The id is added first, so IsReward returns true before the analytics event and the
        /// mail-update event fire.
        /// </summary>
        void CompleteReward()
        {
            Player.main.mailRewardedKeys.Add(this.id);
            GameManager.Instance.LogEvent("NotiReward", this.title);
            Player.UpdatedMailEvent();
        }

        public void ReceiveReward()
        {
            if (IsReward() && this.playerId != AccountManager.Instance.account.playerId)
            {
                //다른 계정 키인경우 받지않음
                return;
            }

            if (this.treasure is Jewel)
            {
                Jewel jewel = this.treasure as Jewel;
                // For jewels the mail is marked complete before the jewels are added.
                CompleteReward();
                Player.main.AddJewel(jewel.count, jewel.type, jewel.code, jewel.log, true);
            }
            else if (this.treasure is EquipDice)
            {
                EquipDice equipDice = this.treasure as EquipDice;
                EquipBase equipBase = equipDice.GetEquipBase();
                // If no equip base is found, nothing is granted and the mail stays unrewarded.
                if (equipBase != null)
                {
                    // When there is no free equipment slot, the message box is shown and the mail
                    // is left unrewarded so the player can claim it again later.
                    if (Player.main.IsEquipSpace(1))
                    {
                        CompleteReward();
                        Player.main.AddEquip(new Equip(equipBase, 0, equipDice.stage, equipDice.log, false, Ability.PointType.None), false);
                    }
                    else
                    {
                        MFMsgBox.Show(Localization.Format("장비가방이 가득 찼습니다. 필요없는 장비를 분해해주세요"));
                    }
                }
            }
            else if (this.treasure is GradeBox)
            {
                GradeBox gradeBox = this.treasure as GradeBox;
                // A grade box needs three free slots. Completion is deferred to the panel's
                // callback, so the mail is marked only when the panel invokes it.
                if (Player.main.IsEquipSpace(3))
                {
                    SceneSingleton<GradeBoxPanel>.Instance.Show((int)gradeBox.grade, () =>
                    {
                        CompleteReward();
                    });
                }
                else
                {
                    MFMsgBox.Show(Localization.Format("3칸 이상 장비보관 공간이 필요합니다. 먼저 필요없는 장비를 분해해주세요."));
                }
            }
            else
            {
                // This branch is reached by the plain Treasure built for "Notice" and also when
                // treasure is null for an unknown type. Both are marked complete with nothing
                // granted.
                CompleteReward();
            }
        }
    }
}
