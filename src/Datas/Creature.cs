/*
 * Models a hero or monster whose stored progression (level, grade, stats, passive codes, skill
 * levels) is combined with its CreatureBase template, equipment and passive skills into the
 * derived calAbility. The constructor calls Init, CalculateAbility, RefreshState and FillCoolTime
 * in that order. Most mutators wrap their change in VerifyAction and then call CalculateAbility,
 * which for heroes also refreshes the summary points. In combat, the target creature computes each
 * hit with CalDamage. CalDps and CalPoints estimate ratings against a shared, lazily built target.
 * Static comparers order creature lists, and GenerateKey hashes the persisted fields through
 * ComputeHash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Datas
{
    [Serializable]
    public class Creature : Unit, IComparable<Creature>
    {

        /// <summary>
        /// One lazily built reference opponent shared by every creature; CalPoints uses it when no
        /// target is given.
        /// </summary>
        private static Creature _DpsTarget = null;

        /// <summary>
        /// enemySide always holds the other value; the side setter keeps the two in step.
        /// </summary>
        public enum Side { Left = 0, Right = 1 }
        public enum HeroCode { Berserker, Knight, Crusader, Hunter, Thief, Healer, Wizard, Shaman }
        /// <summary>
        /// IsLive treats Dead and Remove as not alive; IsValid also rejects None.
        /// </summary>
        public enum Status { None = 0, Idle, Walk, Attack, Cast, Stun, Float, Dead, Remove }
        public enum Type { Battle, Rest, Enemy }

        [JsonFx.Json.JsonIgnore]
        public CreatureBase creatureBase;

        [JsonFx.Json.JsonIgnore]
        public SkillBase activeSkill;

        [JsonFx.Json.JsonIgnore]
        public SkillBase normalSkill;

        [JsonFx.Json.JsonIgnore]
        public SkillBase buffSkill;

        [JsonFx.Json.JsonIgnore]
        public Ability calAbility = new Ability();

        /// <summary>
        /// Keyed by buff type, so a creature holds at most one buff of each type. RefreshState
        /// clears it. CalDamage reads Judgment, Revenge and Concentration from the attacker and
        /// Wound from the target.
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public Dictionary<SkillBase.BuffType, Buff> buffs = new Dictionary<SkillBase.BuffType, Buff>();

        [JsonFx.Json.JsonIgnore]
        public Status status;

        public Type type;

        /// <summary>
        /// Set together with userName, either from Player.main.MakeName in the constructor (heroes
        /// only) or through ChangeName.
        /// </summary>
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt userNameCode;

        public CodeStage.AntiCheat.ObscuredTypes.ObscuredString userName;

        public CodeStage.AntiCheat.ObscuredTypes.ObscuredString creatureCode;

        [JsonFx.Json.JsonIgnore]
        private Side _side;

        [JsonFx.Json.JsonIgnore]
        public Side enemySide;

        /// <summary>
        /// RefreshState resets this to 1.
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble specialResRate = 1;

        /// <summary>
        /// Remaining active-skill cooldown in units that coolSpd scales. The reducers clamp it at
        /// zero, and GetRealRemainCoolTime converts it to actual time.
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat remainCoolTime;

        /// <summary>
        /// Keyed by skill code. Init seeds the buff skill at level 0. LevelUpSkill reads through
        /// the indexer, so a code that is absent throws KeyNotFoundException.
        /// </summary>
        public Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> skillLevels = new Dictionary<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt>();

        /// <summary>
        /// When false, CalculateAbility evaluates the attack and vitality stat curves at 1, so
        /// atkStat and vitStat have no effect.
        /// </summary>
        [JsonFx.Json.JsonIgnore]
        public bool isFellowshipMode = true;

        public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt level;

        public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt grade;

        public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt overLevel;

        [JsonFx.Json.JsonIgnore]
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble hp;

        public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt atkStat;

        public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt vitStat;

        /// <summary>
        /// Running total of the heroScroll amounts passed to LevelUp; it is part of GenerateKey.
        /// </summary>
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble stackedHeroScroll;

        /// <summary>
        /// Each code is looked up with SkillBase.GetBase in CalculateAbility; unknown codes are
        /// skipped. Only AddRandomPassiveSkill steers away from codes already present.
        /// </summary>
        public List<CodeStage.AntiCheat.ObscuredTypes.ObscuredString> passiveSkillCodes = new List<CodeStage.AntiCheat.ObscuredTypes.ObscuredString>();

        [JsonFx.Json.JsonIgnore]
        public Dictionary<EquipBase.Type, Equip> equipDictionarys = new Dictionary<EquipBase.Type, Equip>();

        [JsonFx.Json.JsonIgnore]
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat hugeRate = 1;

        [JsonFx.Json.JsonIgnore]
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble offensivePoint;

        [JsonFx.Json.JsonIgnore]
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble defencePoint;

        [JsonFx.Json.JsonIgnore]
        public CodeStage.AntiCheat.ObscuredTypes.ObscuredDouble explorePoint;

        [JsonFx.Json.JsonIgnore]
        public EquipBase currentWpnEquipBase;

        /// <summary>
        /// Leaves creatureBase, the skills and the equipment slots unset; Init must run before
        /// CalculateAbility or any method that reads them.
        /// </summary>
        public Creature()
        {
        }

        /// <summary>
        /// The order matters. Init loads creatureBase and the skills and creates the equipment
        /// slots that CalculateAbility reads. CalculateAbility produces hpMax, which RefreshState
        /// copies into hp. FillCoolTime needs activeSkill. LockProperties runs only after every
        /// field is set.
        /// </summary>
        public Creature(string code, Side side, Type type, int level, int grade = 1, Status status = Status.Idle)
        {
            this.creatureCode = code;
            this.side = side;
            this.type = type;
            this.userName = string.Empty;
            this.status = status;
            this.level = level;
            this.grade = grade;
            this.overLevel = 0;
            this.atkStat = 0;
            this.vitStat = 0;
            this.Init();
            this.CalculateAbility();
            this.RefreshState();
            this.FillCoolTime();

            // Only heroes get a generated name; other creatures keep the empty userName.
            if (this.creatureBase.classType == CreatureBase.ClassType.Hero)
            {
                var nameBase = Player.main.MakeName(this.creatureBase.gender);
                userName = nameBase.name;
                userNameCode = nameBase.code;
            }

            LockProperties();
        }

        /// <summary>
        /// Built on first access with level 0. Building it runs CalculateAbility, which skips
        /// CalPoints for the "DpsTarget" base code; otherwise CalPoints would read this getter
        /// again while _DpsTarget is still null.
        /// </summary>
        static Creature DpsTarget
        {
            get
            {
                if (_DpsTarget == null)
                {
                    _DpsTarget = new Creature("DpsTarget", Side.Right, Creature.Type.Battle, 0);
                }
                return _DpsTarget;
            }
        }

        public Side side
        {
            get { return _side; }
            // Assigning the side also recomputes enemySide.
            set
            {
                _side = value;
                ResetEnemySide();
            }
        }

        public void ResetEnemySide()
        {
            this.enemySide = side == Side.Left ? Side.Right : Side.Left;
        }

        /// <summary>
        /// Clones skills per creature from the base codes. The normal and buff skills are always
        /// reset, but an active skill that is already set is re-cloned from its own code, so a
        /// swapped-in active skill survives reloads.
        /// </summary>
        public void ReloadSkills()
        {
            normalSkill = SkillBase.CloneBaseByCreature(creatureBase.normalSkillCode, this);
            if (activeSkill != null)
                activeSkill = SkillBase.CloneBaseByCreature(activeSkill.code, this);
            else
                activeSkill = SkillBase.CloneBaseByCreature(creatureBase.activeSkillCode, this);
            buffSkill = SkillBase.CloneBaseByCreature(creatureBase.buffSkillCode, this);
        }

        /// <summary>
        /// A null or empty creatureCode returns early and leaves creatureBase null. Otherwise every
        /// equipment slot is reset to null, discarding any equipment until ResetEquipsFromBag or
        /// EquipChange fills it again.
        /// </summary>
        public void Init()
        {
            if (this.creatureCode == null || ((string)this.creatureCode).Length == 0) return;
            creatureBase = CreatureBase.GetBase(this.creatureCode);
            this.ReloadSkills();
            if (!skillLevels.ContainsKey(creatureBase.buffSkillCode))
                skillLevels.Add(creatureBase.buffSkillCode, 0);
            foreach (EquipBase.Type t in Enum.GetValues(typeof(EquipBase.Type)))
            {
                equipDictionarys[t] = null;
            }
        }

        /// <summary>
        /// Clears all slots, then assigns every bag item whose equipHeroId equals this id; when two
        /// items share a type, the later one in the list wins. The ability is recomputed before
        /// both update events fire.
        /// </summary>
        public void ResetEquipsFromBag(List<Equip> equipsInBag)
        {
            foreach (EquipBase.Type t in Enum.GetValues(typeof(EquipBase.Type)))
            {
                equipDictionarys[t] = null;
            }

            foreach (var equip in equipsInBag)
            {
                if (equip.equipHeroId == this.id)
                    equipDictionarys[equip.equipBase.type] = equip;
            }
            CalculateAbility();
            Player.UpdatedHeroEvent.Invoke(this);
            Player.UpdatedHeroEquipEvent.Invoke(this);
        }

        /// <summary>
        /// An equipped skin supplies the sprite code; otherwise the base creature code is used.
        /// </summary>
        public string GetSpriteCode()
        {

            var skinEquip = this.equipDictionarys[EquipBase.Type.Skin];
            if (skinEquip != null)
                return skinEquip.equipBase.GetSkinCode();
            else
                return this.creatureBase.code;
        }

        public void ClearPassiveSkills()
        {
            VerifyAction(() =>
            {
                this.passiveSkillCodes.Clear();
            });
        }

        /// <summary>
        /// Appends in order without checking for duplicates; the ability is not recomputed here.
        /// </summary>
        public void AddPassiveSkills(List<string> codes)
        {
            VerifyAction(() =>
            {
                foreach (var code in codes)
                {
                    this.passiveSkillCodes.Add(code);
                }
            });
        }

        /// <summary>
        /// Index must be non-negative; an index at or past Count is ignored, yet the ability is
        /// still recalculated.
        /// </summary>
        public void ChangePassiveSkill(int index, string code)
        {
            VerifyAction(() =>
            {
                if (index < this.passiveSkillCodes.Count)
                {
                    this.passiveSkillCodes[index] = code;
                }
            });
            CalculateAbility();
        }

        /// <summary>
        /// preCodes holds the existing codes plus those picked so far and is passed to every draw.
        /// A draw that returns null is skipped, so fewer than count skills may be added. The
        /// ability is not recomputed here.
        /// </summary>
        public void AddRandomPassiveSkill(int count)
        {
            List<string> result = new List<string>();
            var preCodes = this.passiveSkillCodes.ConvertAll(x => (string)x) ?? new List<string>();
            for (int i = 0; i < count; i++)
            {
                var skillBase = SkillBase.GetRandomPassiveSkillBase(preCodes, this.creatureBase.classType);
                if (skillBase != null)
                {
                    result.Add(skillBase.code);
                    preCodes.Add(skillBase.code);
                }
            }
            this.AddPassiveSkills(result);
        }

        public void ChangeName(int code, string name)
        {
            VerifyAction(() =>
            {
                userNameCode = code;
                userName = name;
            });
        }

        /// <summary>
        /// Returns the attack gained, measured across the recompute. With isFellowshipMode false
        /// the stat curve is pinned at 1, so the result is 0 unless something else changed.
        /// </summary>
        public double UpStatAtk(int count = 1)
        {
            VerifyAction(() =>
            {
                atkStat += count;
            });
            var beforePower = calAbility.attack;
            CalculateAbility();
            Player.UpdatedHeroEvent.Invoke(this);
            return calAbility.attack - beforePower;
        }

        /// <summary>
        /// Same pattern as UpStatAtk, returning the hpMax gained.
        /// </summary>
        public double UpStatVit(int count = 1)
        {
            VerifyAction(() =>
            {
                vitStat += count;
            });
            var beforePower = calAbility.hpMax;
            CalculateAbility();
            Player.UpdatedHeroEvent.Invoke(this);
            return calAbility.hpMax - beforePower;
        }

        /// <summary>
        /// Grade stops at 6, and each step adds one random passive. AddRandomPassiveSkill calls
        /// VerifyAction again inside this one.
        /// </summary>
        public void UpGrade()
        {
            if (this.grade < 6)
            {
                VerifyAction(() =>
                    {
                        this.grade++;
                        this.AddRandomPassiveSkill(1);
                    });
                CalculateAbility();
            }
        }

        /// <summary>
        /// The ability is not recalculated here.
        /// </summary>
        public void OverLevelUp()
        {
            VerifyAction(() => this.overLevel++);
        }

        /// <summary>
        /// calAbility keeps the old stat bonus until CalculateAbility runs.
        /// </summary>
        public void ResetStat()
        {
            VerifyAction(() =>
            {
                this.atkStat = 0;
                this.vitStat = 0;
            });
        }

        /// <summary>
        /// Adds heroScroll to stackedHeroScroll and raises the level by one before recomputing.
        /// </summary>
        public void LevelUp(double heroScroll)
        {
            VerifyAction(() =>
            {
                this.stackedHeroScroll += heroScroll;
                this.level++;
            });
            CalculateAbility();
        }

        public void LevelUpSkill(string code)
        {
            VerifyAction(() =>
            {
                this.skillLevels[code]++;
            });
            CalculateAbility();
        }

        /// <summary>
        /// Grade 5 and above returns one fifth of the previous grade's upgrade price, truncated.
        /// For example, grade 5 reads "HeroGradeUp4", and a price of 103 gives 20. Lower grades
        /// return 0.
        /// </summary>
        public int GetSellHeroBookCount()
        {
            if (this.grade >= 5)
            {
                var prevGradeUpgradeBase = UpgradeBase.GetBase("HeroGradeUp" + (this.grade - 1));
                var sellPrice = prevGradeUpgradeBase.GetLvUpPrice(-1, 1) / 5.0f;
                return (int)sellPrice;
            }
            return 0;
        }

        /// <summary>
        /// hp is filled from the previous calAbility before the recompute. If the new hpMax is
        /// lower, CalculateAbility clamps hp; if it is higher, hp stays below full.
        /// </summary>
        public void RefreshState()
        {
            this.status = Status.Idle;
            this.hp = calAbility.hpMax;
            this.buffs.Clear();
            this.specialResRate = 1;
            CalculateAbility();
        }

        public void RemoveCoolTime()
        {
            this.remainCoolTime = 0.0f;
        }

        public void SetFellowshipMode(bool mode)
        {
            isFellowshipMode = mode;
            CalculateAbility();
        }

        /// <summary>
        /// Rebuilds calAbility from scratch. The steps are the base copy, the weapon, then
        /// multipliers for grade, size and level (plus stats for heroes), then equipment, passives
        /// and skin, and finally the hp clamp. Every derived figure depends on this order. Skills
        /// are reloaded first so the weapon-based swap below always starts from the base normal
        /// skill.
        /// </summary>
        public void CalculateAbility()
        {
            this.calAbility = creatureBase.Copy();

            this.ReloadSkills();

            if (this.equipDictionarys[EquipBase.Type.Wpn] != null)
                this.currentWpnEquipBase = equipDictionarys[EquipBase.Type.Wpn].equipBase;
            else
                this.currentWpnEquipBase = EquipBase.FindDefaultBase(EquipBase.Type.Wpn, creatureBase);

            if (this.currentWpnEquipBase != null)
            {
                calAbility.attackSpd *= this.currentWpnEquipBase.GetWeaponSpeed();

                // Daggers turn a Throw normal skill into Arrow, and axes turn Arrow into Throw.
                if (this.currentWpnEquipBase.group == EquipBase.Group.Dagger && normalSkill.name == "Throw")
                {
                    normalSkill = SkillBase.CloneBaseByCreature("Arrow", this);
                }
                else if (this.currentWpnEquipBase.group == EquipBase.Group.Axe && normalSkill.name == "Arrow")
                {
                    normalSkill = SkillBase.CloneBaseByCreature("Throw", this);
                }
            }

            // The multiplier is grade-1, so grades 1 and 2 both give ×1, grade 3 gives ×2 and
            // grade 6 gives ×5.
            if (this.grade > 1)
            {
                calAbility.attack *= (this.grade - 1);
                calAbility.hpMax *= (this.grade - 1);
            }

            calAbility.attack *= 1 + (((float)this.hugeRate - 1) * 1.5f);
            calAbility.hpMax *= 1 + (((float)this.hugeRate - 1) * 6.0f);

            if (this.creatureBase.classType == CreatureBase.ClassType.Hero)
            {
                var upBase = UpgradeBase.GetBase("HeroLevelUp");
                var upValue = upBase.GetValue(this.level);

                this.calAbility.attack *= upValue;
                this.calAbility.hpMax *= upValue;

                if (isFellowshipMode)
                {
                    // Stat levels are offset by one, so 0 points reads the curve at 1, the same
                    // value as the non-fellowship branch.
                    this.calAbility.attack *= UpgradeBase.GetBase("HeroAtkStat").GetValue(1 + (int)this.atkStat);
                    this.calAbility.hpMax *= UpgradeBase.GetBase("HeroVitStat").GetValue(1 + (int)this.vitStat);
                }
                else
                {
                    this.calAbility.attack *= UpgradeBase.GetBase("HeroAtkStat").GetValue(1);
                    this.calAbility.hpMax *= UpgradeBase.GetBase("HeroVitStat").GetValue(1);
                }
            }
            else
            {
                this.calAbility.attack *= UpgradeBase.GetBase("MonsterLvAtk").GetValue(this.level);
                this.calAbility.hpMax *= UpgradeBase.GetBase("MonsterLvHp").GetValue(this.level);
            }

            Ability equipAbility = new Ability();
            foreach (var equip in this.equipDictionarys.Values)
            {
                if (equip != null && equip.equipBase.type != EquipBase.Type.Skin)
                {
                    // Only ability entries from index passive up to 3 are used, bounded by both
                    // lists. For example, passive=1 with 3 keys uses indexes 1 and 2. Skins are
                    // skipped here and applied after the passives.
                    for (int i = equip.equipBase.passive; i <= 3; i++)
                    {
                        if (i < equip.abilityKeys.Count && i < equip.calculatedAbilityValues.Count)
                            equipAbility.Add(equip.abilityKeys[i], equip.calculatedAbilityValues[i]);
                    }
                }
            }
            this.calAbility.EquipEffect(equipAbility);

            Ability passiveAbility = new Ability();
            foreach (string code in passiveSkillCodes)
            {
                var skillBase = SkillBase.GetBase(code);

                if (skillBase != null)
                    passiveAbility.Add(skillBase.abilityName, skillBase.abilityRate - 1);
            }
            this.calAbility.PassiveEffect(passiveAbility);

            var skinEquip = equipDictionarys[EquipBase.Type.Skin];

            if (skinEquip != null)
            {
                Ability skinAbility = new Ability();
                for (int i = skinEquip.equipBase.passive; i <= 3; i++)
                {
                    if (i < skinEquip.abilityKeys.Count && i < skinEquip.calculatedAbilityValues.Count)
                        skinAbility.Add(skinEquip.abilityKeys[i], skinEquip.calculatedAbilityValues[i]);
                }
                this.calAbility.SkinEffect(skinAbility);
            }

            if (this.hp > this.calAbility.hpMax)
                this.hp = calAbility.hpMax;

            // Skipping the "DpsTarget" code prevents recursion while the shared target is being
            // built.
            if (this.creatureBase.classType == CreatureBase.ClassType.Hero && this.creatureBase.code != "DpsTarget")
            {
                CalPoints();
            }
        }

        /// <summary>
        /// Clamped to [0,1]. A non-positive hpMax returns 0 instead of dividing.
        /// </summary>
        public double GetHpRate()
        {
            if (this.calAbility.hpMax <= 0)
                return 0;
            var rate = this.hp / this.calAbility.hpMax;
            if (rate < 0)
                return 0;
            if (rate > 1)
                return 1;
            return rate;
        }

        /// <summary>
        /// Returns the change actually applied. For example, hp 90/100 healed by 30 returns 10, and
        /// hp 10 hit for -30 returns -10 with hp set to 0. A value of 0 returns 0 and changes
        /// nothing.
        /// </summary>
        public double AddHp(double value)
        {
            double overHeal = value;

            if (value > 0)
            {
                this.hp += value;

                if (this.hp > this.calAbility.hpMax)
                {
                    overHeal -= (this.hp - this.calAbility.hpMax);
                    this.hp = this.calAbility.hpMax;

                    if (overHeal < 0)
                        overHeal = 0;
                }
            }
            else if (value < 0)
            {
                this.hp += value;

                if (this.hp < 0)
                {
                    overHeal -= this.hp;
                    this.hp = 0;

                    if (overHeal > 0)
                        overHeal = 0;
                }
            }
            return overHeal;
        }

        /// <summary>
        /// Restarts the full cooldown only when the active skill has an attack type; otherwise
        /// remainCoolTime is left unchanged.
        /// </summary>
        public void FillCoolTime()
        {
            if (this.activeSkill.attackType != SkillBase.AttackType.None)
            {
                remainCoolTime = this.activeSkill.coolTime;
            }
        }

        /// <summary>
        /// Removes a fraction of the full cooldown; for example, coolTime 10 and rate 0.3 take off
        /// 3. The result is clamped at 0, and unlike the overload above there is no attack-type
        /// check.
        /// </summary>
        public void FillCoolTime(float rate)
        {
            remainCoolTime -= this.activeSkill.coolTime * rate;

            if (remainCoolTime < 0.0f)
                remainCoolTime = 0.0f;
        }

        /// <summary>
        /// Unless ignoreCoolSpd is set, time is scaled by coolSpd, so 1 second at coolSpd 1.5
        /// removes 1.5.
        /// </summary>
        public void ReduceSkillCoolTime(float time, bool ignoreCoolSpd = false)
        {
            if (this.activeSkill.attackType != SkillBase.AttackType.None)
            {
                if (ignoreCoolSpd)
                    this.remainCoolTime -= time;
                else
                    this.remainCoolTime -= time * (float)calAbility.coolSpd;

                if (remainCoolTime < 0.0f)
                    remainCoolTime = 0.0f;
            }
        }

        /// <summary>
        /// Converts to actual time; for example, 6 remaining at coolSpd 1.5 gives 4. When coolSpd
        /// is 0 the raw value is returned instead of dividing.
        /// </summary>
        public float GetRealRemainCoolTime()
        {
            if (calAbility.coolSpd != 0)
                return remainCoolTime / (float)calAbility.coolSpd;

            return this.remainCoolTime;
        }




        public bool IsTwinWpnHero()
        {
            return creatureBase.handType == CreatureBase.HandType.Both;
        }

        public bool IsLive()
        {
            return this.status != Status.Dead && this.status != Status.Remove;
        }

        public bool IsValid()
        {
            return this.status != Status.Dead && this.status != Status.Remove && this.status != Status.None;
        }

        /// <summary>
        /// Called on the defender, with the attacker's stats. The steps run in a fixed order:
        /// offence modifiers, crit roll, this creature's resistance (only when the damage is
        /// positive), then ±10% variance applied in every case.
        /// </summary>
        public double CalDamage(Creature attacker, SkillBase skill, out bool isCritical)
        {
            var dmg = attacker.calAbility.attack;

            if (skill.type == SkillBase.Type.Normal && attacker.IsTwinWpnHero())
                dmg /= 2;

            // The potion bonus applies only to Left-side attackers. Outside fellowship stages only
            // 20% of the bonus applies; for example, a ratio of 2 becomes 1.2.
            if (attacker.side == Side.Left && Player.main.superPotionRemainTime > 0)
            {
                float ratio = (float)Player.main.powerUpRate;
                if (SceneSingleton<BattleField>.Instance.stageInfo.IsFellowshipStage() == false)
                    ratio = 1 + (ratio - 1) * 0.2f;
                dmg *= ratio;
            }

            Buff buff = null;
            if (attacker.buffs.TryGetValue(SkillBase.BuffType.Judgment, out buff))
                dmg += buff.value;
            // Revenge scales with missing hp; for example, a value of 0.5 at 40% hp gives ×1.3.
            if (attacker.buffs.TryGetValue(SkillBase.BuffType.Revenge, out buff))
                dmg *= 1 + buff.value * (1 - attacker.GetHpRate());

            dmg *= skill.abilityRate;

            if (skill.type == SkillBase.Type.Active)
                dmg *= attacker.calAbility.skillAttack;

            var criPer = attacker.calAbility.criRate;
            if (attacker.buffs.TryGetValue(SkillBase.BuffType.Concentration, out buff))
                criPer += buff.value;

            // Random.value lies in [0,1], so a crit rate of 1 or more always crits, and 0 can
            // still crit when the roll is exactly 0.
            if (UnityEngine.Random.value <= criPer)
            {
                dmg *= attacker.calAbility.criDmg;
                isCritical = true;
            }
            else
            {
                isCritical = false;
            }

            if (dmg > 0)
            {
                double otherRes = 1;
                // Wound lowers the factor passed to the resistance calculation, and through it
                // this creature's resistance.
                if (this.buffs.TryGetValue(SkillBase.BuffType.Wound, out buff))
                    otherRes *= 1 - buff.value;

                if (skill.attackType == SkillBase.AttackType.Magic)
                    dmg *= 1 - calAbility.GetMagicResPercent(otherRes);
                else
                    dmg *= 1 - calAbility.GetPhyicsResPercent(otherRes);

                if (this.status == Status.Float)
                    dmg *= 1.5f;
            }
            dmg *= UnityEngine.Random.Range(0.9f, 1.1f);

            return dmg;
        }

        /// <summary>
        /// Returns expected damage per second without randomness. The normal part is
        /// attack×attackSpd×effectCount×|rate|×(1+min(range,4)/2), so range 2 doubles it. dps adds
        /// the average crit bonus, while criDps holds only the crit-hit share. Both are then scaled
        /// by the target's resistance.
        /// </summary>
        public void CalDps(Creature targetCreature, bool averageRes, out double dps, out double criDps)
        {
            var dmg = calAbility.attack * calAbility.attackSpd * (int)normalSkill.effectCount * Mathf.Abs(normalSkill.abilityRate);
            dmg *= 1 + ((normalSkill.effectRangeCalcurated > 4 ? 4 : normalSkill.effectRangeCalcurated) / 2);
            var criBonusDmg = dmg * calAbility.criRate * (calAbility.criDmg - 1);
            var criHitDmg = dmg * (calAbility.criRate * calAbility.criDmg);

            dps = dmg + criBonusDmg;
            criDps = criHitDmg;

            if (activeSkill.attackType != SkillBase.AttackType.None)
            {
                var activeDmg = calAbility.attack * calAbility.skillAttack * (int)activeSkill.effectCount * Mathf.Abs(activeSkill.abilityRate);
                activeDmg *= 1 + ((activeSkill.effectRangeCalcurated > 4 ? 4 : activeSkill.effectRangeCalcurated) / 2);
                // Damage is spread over the effective cooldown; for example, coolTime 10 at
                // coolSpd 2 fires every 5 seconds.
                var activeDps = activeDmg / (activeSkill.coolTime / calAbility.coolSpd);
                var criBonusActiveDps = activeDps * calAbility.criRate * (calAbility.criDmg - 1);
                var criHitActiveDps = activeDps * (calAbility.criRate * calAbility.criDmg);

                dps += activeDps + criBonusActiveDps;
                criDps += criHitActiveDps;
            }

            double targetRes;
            // averageRes takes the mean of the magic and physical multipliers. Otherwise the
            // normal skill's attack type picks one multiplier for the active part as well. Passing
            // 1 means no Wound adjustment.
            if (averageRes)
            {
                targetRes = (1 - targetCreature.calAbility.GetMagicResPercent(1)) + (1 - targetCreature.calAbility.GetPhyicsResPercent(1));
                targetRes /= 2;
            }
            else if (normalSkill.attackType == SkillBase.AttackType.Magic)
            {
                targetRes = 1 - targetCreature.calAbility.GetMagicResPercent(1);
            }
            else
            {
                targetRes = 1 - targetCreature.calAbility.GetPhyicsResPercent(1);
            }

            dps *= targetRes;
            criDps *= targetRes;
        }

        /// <summary>
        /// Runs CalDps in both directions against the same target. Offence is my dps against the
        /// target's hp plus ten times its crit healing. Defence is my hp plus ten times my crit
        /// healing against the target's dps. Each healing term is capped at its owner's hpMax.
        /// </summary>
        public void CalPoints(Creature targetCreature = null)
        {
            if (targetCreature == null)
                targetCreature = DpsTarget;

            double myDps, myCriDps;
            this.CalDps(targetCreature, true, out myDps, out myCriDps);
            double targetDps, targetCriDps;
            targetCreature.CalDps(this, true, out targetDps, out targetCriDps);

            double healAmount = targetCriDps * targetCreature.calAbility.criHeal;
            if (healAmount > targetCreature.calAbility.hpMax)
                healAmount = targetCreature.calAbility.hpMax;

            offensivePoint = myDps / (targetCreature.calAbility.hpMax + healAmount * 10) * 10000.0f;

            healAmount = myCriDps * calAbility.criHeal;
            if (healAmount > calAbility.hpMax)
                healAmount = calAbility.hpMax;

            defencePoint = (calAbility.hpMax + healAmount * 10) / targetDps * 100.0f;
            // Sums the excess over 1 of four rates and scales by 500; for example, moveSpd 1.1
            // with the others at 1 gives 50.
            explorePoint = calAbility.moveSpd - 1 + calAbility.equipFind - 1 + calAbility.goldFind - 1 + calAbility.materialFind - 1;
            explorePoint = explorePoint * 500.0f;
        }

        /// <summary>
        /// Formats as "[base name] userName".
        /// </summary>
        public string GetFullName()
        {
            return "[" + creatureBase.name + "] " + userName;
        }

        /// <summary>
        /// Unlike EquipChange, this and TestRemoveAllEquip leave the equipment's hero ids alone, do
        /// not save and fire no events.
        /// </summary>
        public void TestEquipChange(Equip targetEquip, EquipBase.Type type)
        {
            equipDictionarys[type] = targetEquip;
            CalculateAbility();
        }

        public void TestRemoveAllEquip()
        {
            foreach (EquipBase.Type t in Enum.GetValues(typeof(EquipBase.Type)))
            {
                equipDictionarys[t] = null;
            }
            CalculateAbility();
        }

        /// <summary>
        /// Clears the old item's hero id (sets it to 0) and claims the new one before recomputing.
        /// Passing null empties the slot. The equipment state is saved only when this creature is
        /// in Player.main.heroes, and the update events fire either way.
        /// </summary>
        public void EquipChange(Equip targetEquip, EquipBase.Type type)
        {
            var nowEquip = equipDictionarys[type];

            if (nowEquip != null)
                nowEquip.ChangeHeroId(0);

            if (targetEquip != null)
                targetEquip.ChangeHeroId(id);

            equipDictionarys[type] = targetEquip;
            CalculateAbility();

            if (Player.main.heroes.Contains(this))
                Player.main.SaveEquipState();

            Player.UpdatedHeroEvent.Invoke(this);
            Player.UpdatedHeroEquipEvent.Invoke(this);
        }

        /// <summary>
        /// Compares other against this, so sorting puts the highest grade first; equal grades
        /// return 0.
        /// </summary>
        public int CompareTo(Creature other)
        {
            return ((int)other.grade).CompareTo((int)this.grade);
        }

        /// <summary>
        /// Orders by type in enum order, then normal-skill range ascending, then base code, then
        /// grade and level descending.
        /// </summary>
        public static int NormalCompare(Creature c1, Creature c2)
        {
            int value = c1.type.CompareTo(c2.type);
            if (value == 0)
            {
                value = ((float)c1.normalSkill.range).CompareTo((float)c2.normalSkill.range);
                if (value == 0)
                {
                    value = ((string)c1.creatureBase.code).CompareTo((string)c2.creatureBase.code);
                    if (value == 0)
                    {
                        value = ((int)c2.grade).CompareTo((int)c1.grade);
                        if (value == 0)
                        {
                            value = ((int)c2.level).CompareTo((int)c1.level);
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Orders by grade and level descending, then type, then base code.
        /// </summary>
        public static int GradeCompare(Creature c1, Creature c2)
        {
            int value = ((int)c2.grade).CompareTo((int)c1.grade);
            if (value == 0)
            {
                value = ((int)c2.level).CompareTo((int)c1.level);
                if (value == 0)
                {
                    value = c1.type.CompareTo(c2.type);
                    if (value == 0)
                    {
                        value = ((string)c1.creatureBase.code).CompareTo((string)c2.creatureBase.code);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Appends the fields in a fixed order, then the passive codes in list order, and hashes
        /// the UTF-8 bytes. Reordering the list or the appends changes the key for the same data.
        /// Fields not appended, such as overLevel and skillLevels, do not affect it.
        /// </summary>
        public override string GenerateKey()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(id);
            builder.Append(type);
            builder.Append(creatureCode);
            builder.Append(level);
            builder.Append(userNameCode);
            builder.Append(userName);
            builder.Append(grade);
            builder.Append(atkStat);
            builder.Append(vitStat);
            builder.Append(stackedHeroScroll);
            foreach(var code in passiveSkillCodes)
            {
                builder.Append(code);
            }
            return ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()));
        }
    }
}
