/*
 * Runs one battle creature's on-screen behaviour. SetActive binds a Creature, scales the body,
 * builds its UI and skill button, and starts RunLoopAI. RunLoopAI chooses every 0.05 seconds
 * between attacking, casting the active skill, walking toward a target and walking to the far end
 * of the field. Targets come from a per-sprite aggro table that damage dealt, damage taken and
 * nearby-enemy scans fill, with each score clamped to [-1, 1]. Update maps the Animator's current
 * state back onto creature.status, moves the body and ticks cooldowns, while FixedUpdate ages
 * buffs. Animation events call PerformSkill, which applies hits through AttackEffect on the
 * attacker and TakeEffect on the target.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;
using Datas;

/// <summary>
/// Pointer clicks are accepted and ignored. LoadSprites, SetBodyColor and UpdateFlip are empty
/// virtual hooks that a subclass fills in to supply the visuals.
/// </summary>
public class CreatureSprite : UnitSprite, IPointerClickHandler {
	public Creature creature;
	public CreatureUI creatureUI;
	public SkillCoolButton skillCoolButton;
	public Collider2D bodyCollider2D { get; private set; }
	public Rigidbody2D bodyRigidbody2D { get; private set; }
	public Animator animator { get; private set; }
	public Transform bodyTransform;
	public int triggerCount;
	public SpriteRenderer shadowSpriteRenderer;
	/// <summary>
	/// Set by SetOwner when another sprite revives or spawns this one. A non-null owner grays the
	/// body in InitColor and makes Die fade the body out with Remove status. It also ties this
	/// sprite's life to the owner's, through DieOrLiveCreatureEvent.
	/// </summary>
	protected CreatureSprite owner;
	/// <summary>
	/// Threat score per sprite, each kept in [-1, 1] by AddAggroPoint. FindAggro returns the live
	/// enemy-side entry with the highest score.
	/// </summary>
	protected Dictionary<CreatureSprite, float> aggroPoints = new Dictionary<CreatureSprite, float> ();
	public CreatureSprite targetEnemy = null;
	/// <summary>
	/// Same-side sprites within half a ground tile, rebuilt by Walk each time walking starts. They
	/// receive a share of the threat when this sprite is hit. A hero that can kill a new target in
	/// one hit also lowers their threat on that target.
	/// </summary>
	protected List<CreatureSprite> friends = new List<CreatureSprite> ();
	/// <summary>
	/// Sprites this one owns. Revive keeps at most three, and MakeTwinEvent finds an existing twin
	/// here.
	/// </summary>
	protected List<CreatureSprite> servants = new List<CreatureSprite> ();
	/// <summary>
	/// Vector3.zero means no destination. Attack and Cast reset it to zero, and Update only moves
	/// the body toward a non-zero value.
	/// </summary>
	public Vector3 targetMovePosition = Vector3.zero;
	public Color defaultColor = Color.white;
	public Color defaultSkillColor = Color.white;
	Color damagedColor = new Color32 (255, 80, 20, 255);
	Color shockColor = new Color32 (255, 251, 109, 255);
	/// <summary>
	/// Time left, scaled by objectSpeed, before Update restores defaultColor after a damage flash
	/// (0.2) or an electric shock (buffTime).
	/// </summary>
	float colorEffectTime = 0;
	public int layerOrder;
	public bool isFlip;
	/// <summary>
	/// True while ElectricShock holds. RunLoopAI and NothingToDoAI make no movement decisions while
	/// it is set.
	/// </summary>
	public bool isShock;
	public string creatureCodeToEditer;
	public bool isDebug;
	/// <summary>
	/// Last boosted move speed, compared in Update so the Run bool is only written on a change. Run
	/// turns on at speeds of 2 or more.
	/// </summary>
	public float currentMoveSpeed = 1f;
	/// <summary>
	/// Last value written to animator.speed. Update compares against it before writing, and
	/// StartRush divides rush durations by it.
	/// </summary>
	public float animatorSpeed = 1f;
	/// <summary>
	/// Visual effects keyed by name. Buff effects use the buff type name plus "Effect", which is
	/// how RemoveBuff finds the one to stop.
	/// </summary>
	protected Dictionary<string, CreatureEffect> creatureEffects = new Dictionary<string, CreatureEffect>();
	/// <summary>
	/// Caches the physics components before the base set-up runs. The Animator is searched in child
	/// objects, not just this object.
	/// </summary>
	protected override void InitObjects() {
		bodyCollider2D = GetComponent<Collider2D>();
		bodyRigidbody2D = GetComponent<Rigidbody2D>();
		animator = GetComponentInChildren<Animator>();
		base.InitObjects();
	}
	/// <summary>
	/// Compared against layer 0's shortNameHash in Update and in the ElectricShock check, so these
	/// strings must match the controller's state names.
	/// </summary>
	int attackStateHash = Animator.StringToHash("Attack");
	int walkStateHash =  Animator.StringToHash("Walk");
	int runStateHash =  Animator.StringToHash("Run");
	int castStateHash =  Animator.StringToHash("Cast");
	int stunStateHash = Animator.StringToHash("Stun");
	int floatStateHash = Animator.StringToHash("Float");
	int idleStateHash = Animator.StringToHash("Idle");
	public void OnPointerClick(PointerEventData eventData) {
	}
	/// <summary>
	/// The size factor multiplies the existing scale. For example, a base scale of 1.5 and a
	/// hugeRate of 2 give a rate of 3, so a circle collider gets radius 0.5 and a vertical offset
	/// of 0.5, which rests its bottom on the transform's origin.
	/// </summary>
	public override void SetActive(Unit unit) {
		creature = (Creature)unit;
		float rate = creature.creatureBase.scale * (float)creature.hugeRate;
		bodyTransform.localScale *= rate;
		shadowSpriteRenderer.transform.localScale *= rate;
		LoadSprites (creature.GetSpriteCode ());
		ResetToIdle ();
		InitColor ();
		// Only circle colliders are resized. Any other collider keeps the size set on the prefab.
		if(bodyCollider2D is CircleCollider2D) {
			(bodyCollider2D as CircleCollider2D).radius = rate/6f;
			bodyCollider2D.offset = new Vector2 (0, (bodyCollider2D as CircleCollider2D).radius);
		}
		// Z is forced to 1 so every creature shares one depth plane.
		transform.position = new Vector3 (transform.position.x, transform.position.y, 1);
		base.SetActive (unit);
		creatureUI = CreatureUI.Create(creature, bodyTransform, GetWorldSize());
		// A cooldown button is made only for Left-side creatures that own an active skill.
		// Pressing it calls Cast with the current target.
		if(creature.side == Creature.Side.Left && creature.activeSkill.attackType != SkillBase.AttackType.None) {
			skillCoolButton = SkillCoolButton.Create(creature, delegate {
				Cast();
			});
		}
		// The AI loop is started by name and never exits on its own. It runs until the object is
		// disabled.
		StartCoroutine ("RunLoopAI");
		Player.AddedCreatureEvent(this);
	}
	/// <summary>
	/// Loads the sprites for creatureCodeToEditer. It first runs ResourceManager's Awake by hand
	/// when no hero sprite data is loaded yet.
	/// </summary>
	public void LoadSpritesToEditer() {
		ResourceManager manager = ResourceManager.Instance;
		if (manager.heroSpriteDatas.Count == 0) {
			manager.Awake ();
		}
		LoadSprites (creatureCodeToEditer);
	}
	public virtual void LoadSprites(string code) {
	}
	public bool isWakeUp = false;
	/// <summary>
	/// Fallback decision when the creature has nothing to do. It attacks the best aggro target,
	/// walks to the field's end, or goes idle. Nothing happens while a rush is running or a shock
	/// holds.
	/// </summary>
	void NothingToDoAI() {
		if (RushCoroutine != null || isShock)
			return;
		CreatureSprite findEnemy = FindAggro (float.MaxValue);
		// WakeUpCreatureEvent fires only on the first target found. Die resets isWakeUp, so a
		// revived creature announces again.
		if (findEnemy != null && !BattleField.Instance.stageInfo.isEndStage) {
			WalkToAttack (findEnemy);
			if (!isWakeUp) {
				Player.WakeUpCreatureEvent (this);
			}
			isWakeUp = true;
		} else if(creature.side != creature.enemySide && (creature.side == Creature.Side.Left || BattleField.Instance.stageInfo.stageType == Stage.StageType.PvP) && ((BattleField.Instance.stageInfo.IsFellowshipStage() && !BattleField.Instance.IsExistRewardBox()) || !BattleField.Instance.stageInfo.isEndStage)) {
			WalkToEnd ();
		} else {
			ResetToIdle ();
		}
	}
	/// <summary>
	/// Holds the running StartRush coroutine, or null. Both AI paths skip their decisions while it
	/// is set, so a rush is never overridden.
	/// </summary>
	Coroutine RushCoroutine = null;
	/// <summary>
	/// Ticks every 0.05 seconds and uses loopCount to throttle. Attack decisions run every 5th tick
	/// (about 0.25 s), and walking retargets and idle checks run every 10th tick (about 0.5 s).
	/// Creatures that are dead, removed, stunned, floating or unset are skipped entirely.
	/// </summary>
	IEnumerator RunLoopAI() {
		long loopCount = 0;
		while (true) {
			yield return new WaitForSeconds (0.05f);
			loopCount++;

			if (creature == null)
				continue;
			if (creature.status == Creature.Status.None || creature.status == Creature.Status.Remove ||
				creature.status == Creature.Status.Dead || creature.status == Creature.Status.Stun ||
				creature.status == Creature.Status.Float)
				continue;

			// A confused creature (side equal to enemySide) casts as soon as its cooldown reaches
			// zero. This happens before the rush or shock check and ignores the auto-skill
			// setting.
			if (creature.side == creature.enemySide && creature.activeSkill.attackType != SkillBase.AttackType.None && creature.remainCoolTime == 0) {
				Cast (targetEnemy);
			}
			// The branches below are where a running rush or a shock stops decisions.
			if (RushCoroutine != null || isShock)
				continue;
			
			else if (creature.status == Creature.Status.Attack && loopCount % 5 == 0) {
				// After the stage ends, an attacking creature stops fighting and re-plans instead.
				if (BattleField.Instance.stageInfo.isEndStage) {
					NothingToDoAI ();
				} else if (IsLiveInRange (targetEnemy, creature.normalSkill.rangeCalcurated)) {
					CreatureSprite findEnemy = FindAggro (float.MaxValue);
					if (findEnemy != null && findEnemy != targetEnemy) {
						WalkToAttack (findEnemy);
					} else {
						if (creature.activeSkill.attackType != SkillBase.AttackType.None && creature.remainCoolTime == 0) {
							// Right-side creatures always consider casting. Left-side ones
							// consider it only when the top panel's auto-skill is on.
							if (creature.side == Creature.Side.Right || TopPanel.Instance.IsAutoSkill ()) {
								// Non-heroes skip about 70% of chances (Random.value above 0.3).
								// Each skip adds 1 to the remaining cooldown and ends the tick.
								if (creature.creatureBase.classType != CreatureBase.ClassType.Hero && Random.value > 0.3f) {
									creature.remainCoolTime += 1;
									continue;
								}
								if (creature.creatureBase.classType == CreatureBase.ClassType.Monster) {
									Cast (targetEnemy);
								} else if (creature.activeSkill.code == "HellCircle") {
									List<CreatureSprite> creatureSprites = BattleField.Instance.FindCreaturesInCameraArea (creature.enemySide, true);
									creatureSprites.Sort (delegate(CreatureSprite x, CreatureSprite y) {
										return y.creature.offensivePoint.CompareTo (x.creature.offensivePoint);
									});
									foreach (CreatureSprite sprite in creatureSprites) {
										if (sprite.creature.IsLive ()) {
											float castRate = 0.4f;
											if (sprite.creature.GetRealRemainCoolTime () < 5) {
												castRate += 0.3f;
											}
											if (Random.value <= castRate) {
												targetEnemy = sprite;
												break;
											}
										}
									}
									if (targetEnemy == null && creatureSprites.Count > 0) {
										
										targetEnemy = creatureSprites [0];
									}
									if (targetEnemy != null) {
										Cast (targetEnemy);
									}
								} else if (creature.activeSkill.code == "HealAll") {
									if (targetEnemy != null)
										Cast (this);
								} else if (creature.activeSkill.code == "Revive") {
									Vector3 reviveCenter = bodyCollider2D.bounds.center;
									reviveCenter.y = BattleField.Instance.transform.position.y;
									List<CreatureSprite> besideSprites = BattleField.Instance.FindCreaturesInArea (creature.side, false, reviveCenter, creature.activeSkill.effectRangeCalcurated);
									if (besideSprites.Count > 0) {
										Cast (this);
									} else {
										List<CreatureSprite> corpseSprites = BattleField.Instance.FindCreaturesInArea (creature.enemySide, false, reviveCenter, creature.activeSkill.effectRangeCalcurated);
										foreach (CreatureSprite sprite in corpseSprites) {
											if (sprite.creature.creatureBase.classType == CreatureBase.ClassType.Monster && sprite.creature.hugeRate <= 1) {
												Cast (this);
												break;
											}
										}
									}
								} else if (creature.activeSkill.buffType == SkillBase.BuffType.ShieldUp) {
									Cast (this);
								} else if (targetEnemy != null && IsLiveInRange (targetEnemy, creature.activeSkill.rangeCalcurated)) {
									Cast (targetEnemy);
								}
							}
						}
					}
				} else {
					NothingToDoAI ();
				}
			} else if (creature.status == Creature.Status.Walk) {
				if(targetEnemy != null && targetEnemy.creature.IsLive()) {
					if(loopCount % 10 == 0) {
						CreatureSprite findEnemy = FindAggro (float.MaxValue);
						if (findEnemy != null && findEnemy != targetEnemy) {
							WalkToAttack (findEnemy);
							continue;
						}
					}
					WalkToAttack (targetEnemy);
				} else {
					NothingToDoAI ();
				}
			} else if (creature.status == Creature.Status.Idle && loopCount % 10 == 0) {
				NothingToDoAI ();
			}
		}
	}
	public virtual void SetDefaultColor(Color color) {
		defaultColor = color;
		SetBodyColor (defaultColor);
	}
	public virtual void SetDefaultSkillColor(Color color) {
		defaultSkillColor = color;
	}
	public virtual void SetBodyColor(Color color) {
	}
	public virtual Color GetBodyColor() {
		return defaultColor;
	}
	public virtual Sprite GetThrowSprite() {
		return null;
	}
	public virtual Transform GetThrowTransform() {
		return this.transform;
	}
	/// <summary>
	/// Clears every state bool and any pending Float or Cast trigger. creature.status is not
	/// touched; Update updates it when the Animator reaches Idle.
	/// </summary>
	public void ResetToIdle() {
		animator.SetBool ("Attack", false);
		animator.SetBool ("Walk", false);
		animator.SetBool ("Dead", false);
		animator.SetBool ("Stun", false);
		animator.SetBool ("IsFloat", false);
		animator.ResetTrigger ("Float");
		animator.ResetTrigger ("Cast");
	}
	/// <summary>
	/// Acts only for sprites with an owner, which are tinted gray. Other sprites keep their current
	/// colour.
	/// </summary>
	public virtual void InitColor() {
		if (owner != null) {
			SetDefaultColor (Color.gray);
		}
	}
	/// <summary>
	/// Only a dead creature is affected. It comes back with hp rate 0 on the reviver's side. A
	/// revived monster becomes the reviver's servant. SetOwner adds it first, so a fourth servant
	/// makes the oldest one die, and that death removes it from the list through
	/// DieOrLiveCreatureEvent. For example, 3 servants plus the new one gives 4, so index 0 dies
	/// and 3 remain.
	/// </summary>
	public void Revive(CreatureSprite attacker) {
		if (!creature.IsLive ()) {
			Resurrect (0, attacker.creature.side);
			if (creature.creatureBase.classType == CreatureBase.ClassType.Monster) {
				SetOwner (attacker);
				if (attacker.servants.Count > 3) {
					attacker.servants [0].Die ();
				}
				CreatureEffect effect = CreatureEffect.Create (this, bodyTransform,
					                        new Vector2 (transform.position.x,
						                        transform.position.y + GetWorldSize ().y), defaultSkillColor, "ReviveEffect");
				AddCreatureEffect ("ReviveEffect", effect);
			}
		}
	}
	/// <summary>
	/// Merges a buff into creature.buffs. With isAddValue, only the value grows, and the time and
	/// cap are kept. Otherwise the value is replaced, the cap can only rise, and the timer
	/// restarts. A cap of 0 means uncapped. For example, Wound stacks of 0.2 with a cap of 0.5 go
	/// 0.2, 0.4, then 0.6 clamped to 0.5.
	/// </summary>
	void AddBuff(SkillBase.BuffType type, double value, double maxValue, float time, bool isAddValue = false) {
		Buff buff;
		if (creature.buffs.TryGetValue (type, out buff)) {
			if (isAddValue) {
				buff.value += value;
			} else {
				buff.value = value;
				if (maxValue > buff.maxValue) {
					buff.maxValue = maxValue;
				}
				buff.remainTime = time;
			}
		} else {
			buff = new Buff (type, value, maxValue, time);
			creature.buffs [type] = buff;
		}
		if (buff.maxValue != 0 && buff.value > buff.maxValue) {
			buff.value = buff.maxValue;
		}
		creatureUI.UpdateUI ();
	}
	public void AddBuff(CreatureSprite attacker, SkillBase skill) {
		// Buffs from level-0 skills, and buffs on dead creatures, are ignored.
		if (skill.level == 0 || !creature.IsLive ())
			return;
		
		// Float and Knockback form their own if-chain. The second chain below still runs for the
		// same skill.
		if (skill.buffType == SkillBase.BuffType.Float) {
			if (!creature.buffs.ContainsKey(SkillBase.BuffType.ShieldUp)) {
				animator.ResetTrigger ("Cast");
				animator.SetTrigger ("Float");
			}
		} else if (skill.buffType == SkillBase.BuffType.Knockback && (float)skill.buffValue > Random.value) {
			Vector3 targetPosition = transform.position;
			float distance = Distance (attacker);
			float range = 1 - distance;
			if (range < 0.3f) {
				range = 0.3f;
			}
			targetPosition.x += range * (attacker.isFlip ? -1 : 1);
			Rush (targetPosition, 0.3f, false);
		}
		// With probability buffValue, a CoolTimeBall appears 0.3 above the head.
		if (skill.buffType == SkillBase.BuffType.GraceOfGod) {
			if ((float)skill.buffValue > Random.value) {
				Vector2 targetPosition = transform.position;
				targetPosition.y += GetWorldSize ().y + 0.3f;
				CoolTimeBall.Create (targetPosition, this);
			}
		} else if (skill.buffType == SkillBase.BuffType.Stun) {
			// An active shield absorbs the stun by being removed, and no stun is applied.
			Buff shieldBuff;
			if (creature.buffs.TryGetValue (SkillBase.BuffType.ShieldUp, out shieldBuff)) {
				RemoveBuff (SkillBase.BuffType.ShieldUp);
			} else {
				// Duration is buffTime times one minus GetSpecialResPercent, with a floor of 2.
				// For example, 5 seconds at 40% gives 3, and at 70% gives 1.5, raised to 2. Each
				// stun then adds buffValue to specialResRate, so repeated stuns shorten.
				float buffTime = skill.buffTime * (float)(1f - creature.calAbility.GetSpecialResPercent (creature.specialResRate));
				if (buffTime < 2) {
					buffTime = 2;
				}
				creature.specialResRate += (float)skill.buffValue;
				animator.SetBool ("Stun", true);
				animator.ResetTrigger ("Cast");
				CreatureEffect effect = CreatureEffect.Create (this, bodyTransform, new Vector2 (transform.position.x,
					                        transform.position.y + GetWorldSize ().y - 0.3f), Color.white, "StunEffect");
				AddCreatureEffect (skill.buffType.ToString () + "Effect", effect);
				AddBuff (skill.buffType, (float)skill.buffValue, 0, buffTime);
			}
		} else if (skill.buffType == SkillBase.BuffType.Confuse) {
			
			// The side swap runs only on the first application, because later ones find enemySide
			// already equal to side. Those later applications just refresh the buff.
			creatureUI.CreateDamageText ().StartAnimation (Localization.Format ("혼란"), new Color32 (255, 50, 50, 255), 0.5f, 2f);
			// Setting enemySide to its own side makes the creature target its allies. The old
			// aggro and target are dropped so no old enemy carries over.
			if (creature.enemySide != creature.side) {
				creature.enemySide = creature.side;
				aggroPoints.Clear ();
				targetEnemy = null;
				InitColor ();
				ResetToIdle ();
			}
			AddBuff (skill.buffType, (float)skill.buffValue, 0, skill.buffTime);
		} else if (skill.buffType == SkillBase.BuffType.ShieldUp) {
			CreatureEffect effect = CreatureEffect.Create (this, bodyTransform, new Vector2 (transform.position.x,
				                        transform.position.y + GetWorldSize ().y / 2), defaultSkillColor, "ShieldEffect");
			AddCreatureEffect (skill.buffType.ToString () + "Effect", effect);
			// The shield's size is buffValue times the caster's attack times skillAttack, and that
			// amount is also the cap. For example, 0.5 × 200 × 1.2 gives a shield of 120.
			double shieldValue = (float)skill.buffValue * attacker.creature.calAbility.attack * attacker.creature.calAbility.skillAttack;
			AddBuff (skill.buffType, shieldValue, shieldValue, skill.buffTime);
		} else if (skill.buffType == SkillBase.BuffType.Judgment) {
			AddBuff (skill.buffType, (float)skill.buffValue * attacker.creature.calAbility.attack, 0, skill.buffTime);
		} else if (skill.buffType == SkillBase.BuffType.Revenge) {
			// Revenge only applies to a creature that is not at full health.
			if (creature.GetHpRate () != 1) {
				AddBuff (skill.buffType, (float)skill.buffValue, 0, skill.buffTime);
			}
		} else if (skill.buffType == SkillBase.BuffType.Wound) {
			// Wound and Concentration stack by value up to caps of 0.5 and 1. AttackEffect removes
			// Concentration on a critical hit.
			AddBuff (skill.buffType, (float)skill.buffValue, 0.5f, skill.buffTime, true);
		} else if (skill.buffType == SkillBase.BuffType.Concentration) {
			AddBuff (skill.buffType, (float)skill.buffValue, 1, skill.buffTime, true);
		} else if (skill.buffType == SkillBase.BuffType.ElectricShock) {
			// Only normal-sized creatures can be shocked, with probability buffValue. The check
			// also requires the Animator to be in walk, run, attack or idle, so casting, stunned
			// or floating creatures are left alone.
			if (creature.hugeRate <= 1 && (float)skill.buffValue > Random.value) {
				int hash = animator.GetCurrentAnimatorStateInfo (0).shortNameHash;
				if (hash == walkStateHash || hash == runStateHash || hash == attackStateHash || hash == idleStateHash) {
					colorEffectTime = (float)skill.buffTime;
					SetBodyColor (shockColor);
					ResetToIdle ();
					isShock = true;
					AddBuff (skill.buffType, (float)skill.buffValue, 0, skill.buffTime);
				}
			}
		} else if (skill.buffType == SkillBase.BuffType.MirrorOfDeath) {
			AddBuff (skill.buffType, (float)skill.buffValue, 0, skill.buffTime);
		}
	}
	/// <summary>
	/// Removes a buff and undoes its side effects. Ending a shock re-runs the AI at once. Ending
	/// confusion restores the enemy side and clears aggro. The effect named after the buff is
	/// stopped in every case.
	/// </summary>
	public void RemoveBuff(SkillBase.BuffType buffType) {
		if (creature.buffs.ContainsKey (buffType)) {
			creature.buffs.Remove (buffType);
			if (buffType == SkillBase.BuffType.Stun) {
				animator.SetBool ("Stun", false);
			} else if (buffType == SkillBase.BuffType.ElectricShock) {
				if (isShock) {
					isShock = false;
					NothingToDoAI ();
				}
			} else if (buffType == SkillBase.BuffType.Confuse) {
				creature.ResetEnemySide ();
				aggroPoints.Clear ();
				targetEnemy = null;
				InitColor ();
				ResetToIdle ();
			}
			RemoveCreatureEffect (buffType.ToString () + "Effect");
			creatureUI.UpdateUI ();
		}
	}
	void RemoveCreatureEffect(string name) {
		CreatureEffect effect;
		if (creatureEffects.TryGetValue (name, out effect)) {
			effect.StopAndDestroy ();
			creatureEffects.Remove (name);
		}
	}
	/// <summary>
	/// The old effect of the same name is stopped first, so two copies never stack.
	/// </summary>
	void AddCreatureEffect(string name, CreatureEffect effect) {
		RemoveCreatureEffect (name);
		creatureEffects [name] = effect;
	}
	/// <summary>
	/// Owner and servant drop their threat on each other and become mutual friends, so neither
	/// targets the other.
	/// </summary>
	void SetOwner(CreatureSprite owner) {
		this.owner = owner;
		owner.servants.Add (this);
		aggroPoints.Remove (owner);
		owner.aggroPoints.Remove (this);
		friends.Add (owner);
		owner.friends.Add (this);
		InitColor ();
	}
	/// <summary>
	/// Only sprites on the current enemy side can gain threat, and self always gets 0. A positive
	/// point for a target ahead is scaled by (maxRange − distance) / maxRange; for a target behind
	/// it is multiplied by distance. A result of 0 or less is dropped. Negative points skip
	/// scaling. For example, hero range 2 gives maxRange 3, so distance 1 turns 0.3 into 0.2.
	/// </summary>
	void AddAggroPoint(CreatureSprite targetSprite, float point, bool withFriends = false) {
		if (targetSprite.creature.side != creature.enemySide) {
			return;
		}
		if (targetSprite == this) {
			point = 0;
		}
		float distance = Distance (targetSprite);

		if (point > 0) {
			if ((creature.side == Creature.Side.Left && transform.position.x <= targetSprite.transform.position.x) || 
				(creature.side == Creature.Side.Right && transform.position.x >= targetSprite.transform.position.x)) {
				float maxRange = 1f;
				if (creature.creatureBase.classType == CreatureBase.ClassType.Hero) {
					maxRange = creature.normalSkill.rangeCalcurated + 1;
				} else {
					maxRange = BattleField.Instance.groundOneSize.x / 2;
				}
				point *= (maxRange - distance) / maxRange;
			} else {
				point *= distance;
			}
			if (point <= 0)
				return;
		}
		float sumPoint;
		if (aggroPoints.ContainsKey (targetSprite)) {
			sumPoint = aggroPoints [targetSprite] + point;
		} else {
			sumPoint = point;
		}
		// The running total is clamped to [-1, 1], so one target can never dominate without limit.
		if (sumPoint < -1) {
			sumPoint = -1;
		} else if (sumPoint > 1) {
			sumPoint = 1;
		}
		aggroPoints [targetSprite] = sumPoint;
		// Friends within one ground tile receive the already-scaled point, then rescale it by
		// their own distance. They do not pass it on further.
		if (withFriends) {
			foreach (CreatureSprite sprite in friends) {
				if (sprite.Distance (this) < BattleField.Instance.groundOneSize.x)
					sprite.AddAggroPoint (targetSprite, point);
			}
		}
	}
	float GetAggroPoint(CreatureSprite sprite) {
		if (aggroPoints.ContainsKey (sprite)) {
			return aggroPoints [sprite];
		}
		return 0;
	}
	/// <summary>
	/// Picks the live enemy-side entry within range that has the highest score. Even a negative
	/// score wins when it is the only candidate. If none qualifies, it scans for enemies, within
	/// one ground tile when range is unbounded. Every enemy found is seeded with 0.01, the nearest
	/// gets an extra 0.02, and the nearest (possibly null) is returned.
	/// </summary>
	CreatureSprite FindAggro(float range = float.MaxValue) {
		float point = float.MinValue;
		CreatureSprite result = null;
		foreach (KeyValuePair<CreatureSprite, float> pair in aggroPoints) {
			if (pair.Key.creature.IsLive () && pair.Key.creature.side == creature.enemySide) {
				float distance = Distance (pair.Key);
				if (distance <= range) {
					float futurePoint = pair.Value;
					if (futurePoint > point) {
						point = futurePoint;
						result = pair.Key;
					}
				}
			}
		}
		if (result == null) {
			float findRange = range;
			if (range == float.MaxValue) {
				findRange = BattleField.Instance.groundOneSize.x;
			}
			CreatureSprite nearCreatureSprite;
			List<CreatureSprite> creatureSprites = FindCreaturesInRange (creature.enemySide, true, false, findRange, out nearCreatureSprite);
			foreach (CreatureSprite sprite in creatureSprites) {
				AddAggroPoint (sprite, 0.01f);
			}
			if (nearCreatureSprite != null) {
				AddAggroPoint (nearCreatureSprite, 0.02f);
			}
			result = nearCreatureSprite;
		}
		return result;
	}
	/// <summary>
	/// Self may be targeted by any skill except melee skills and passive ranged skills.
	/// </summary>
	bool IsValidTarget(CreatureSprite target, SkillBase skill) {
		if (target == this) {
			if (skill.attackType == SkillBase.AttackType.Melee || 
				(skill.attackType == SkillBase.AttackType.Range && skill.type == SkillBase.Type.Passive)) {
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// The Animator bools are only set when not already attacking. Clearing the destination stops
	/// Update from moving the body.
	/// </summary>
	void Attack(CreatureSprite enemy) {
		targetEnemy = enemy;
		targetMovePosition = Vector3.zero;
		if (creature.status != Creature.Status.Attack) {
			animator.SetBool ("Attack", true);
			animator.SetBool ("Walk", false);
		}
	}
	/// <summary>
	/// Runs only while alive with a zero cooldown. FillCoolTime runs at once, so a second Cast in
	/// the same frame does nothing. A null argument keeps the current target.
	/// </summary>
	void Cast(CreatureSprite enemy = null) {
		if (creature.IsLive () && creature.remainCoolTime == 0) {
			if (enemy == null) {
				enemy = targetEnemy;
			} else {
				targetEnemy = enemy;
			}
			targetMovePosition = Vector3.zero;
			creature.FillCoolTime ();
			animator.SetTrigger ("Cast");
			animator.SetBool ("Attack", false);
			animator.SetBool ("Walk", false);
		}
	}
	/// <summary>
	/// friends is rebuilt only when walking starts. While already walking, just the destination
	/// changes.
	/// </summary>
	void Walk(Vector3 target) {
		if (creature.status != Creature.Status.Walk) {
			friends = FindCreaturesInRange (creature.side, true, false, BattleField.Instance.groundOneSize.x / 2f);
			animator.SetBool ("Attack", false);
			animator.SetBool ("Walk", true);
		}
		targetMovePosition = target;
	}
	void WalkToAttack(CreatureSprite target) {
		if (!IsValidTarget (target, creature.normalSkill)) {
			return;
		}
		if (IsLiveInRange (target, creature.normalSkill.rangeCalcurated)) {
			Attack (target);
		} else {
			// When a hero switches to a new target it can kill with one normal hit, its friends
			// lose 0.5 threat on that target, steering them elsewhere. For example, a calculated
			// 150 damage against 120 max hp gives a ratio of 1.25.
			if (targetEnemy != target && creature.creatureBase.classType == CreatureBase.ClassType.Hero) {
				bool isCritical;
				double oneShotDamage = target.creature.CalDamage (creature, creature.normalSkill, out isCritical);
				if (oneShotDamage / target.creature.calAbility.hpMax >= 1) {
					foreach (CreatureSprite sprite in friends) {
						sprite.AddAggroPoint (target, -0.5f);
					}
				}
			}
			Vector3 position = GetTargetPositionInRange (target, creature.normalSkill.rangeCalcurated, false);
			targetEnemy = target;
			Walk (position);
		}
	}
	/// <summary>
	/// The destination is 10 units past the edge the creature's side advances toward, so walking
	/// never ends there.
	/// </summary>
	void WalkToEnd() {
		targetEnemy = null;
		Walk (new Vector3((creature.side == Creature.Side.Left) ? BattleField.Instance.groundFullSize.x + 10 : -10,
			transform.position.y, transform.position.z));
	}
	/// <summary>
	/// Edge-to-edge distance, found by taking both horizontal half-widths off the distance between
	/// centres. It is negative when the bodies overlap. For example, centres 2 apart with widths
	/// 0.6 and 0.4 give 1.5.
	/// </summary>
	public float Distance(CreatureSprite other) {
		float distance = Vector2.Distance (bodyCollider2D.bounds.center, other.bodyCollider2D.bounds.center);
		distance -= bodyCollider2D.bounds.size.x / 2f + other.bodyCollider2D.bounds.size.x / 2f;
		return distance;
	}
	public bool IsLiveInRange(CreatureSprite other, float range) {
		if (other == null)
			return false;
		return (Distance (other) <= range && other.creature.IsLive ());
	}
	/// <summary>
	/// The range is widened by this body's half-width because the search starts from
	/// transform.position, not from the collider edge.
	/// </summary>
	public List<CreatureSprite> FindCreaturesInRange(Creature.Side side, bool isLive, bool withSelf, float range, out CreatureSprite nearCreatureSprite) {
		range += bodyCollider2D.bounds.size.x / 2f;
		return BattleField.Instance.FindCreaturesInArea (side, isLive, transform.position, range, withSelf ? this : null, out nearCreatureSprite);
	}
	public List<CreatureSprite> FindCreaturesInRange(Creature.Side side, bool isLive, bool withSelf, float range) {
		CreatureSprite nearCreatureSprite;
		return FindCreaturesInRange (side, isLive, withSelf, range, out nearCreatureSprite);
	}
	/// <summary>
	/// Filters creatures in the camera area by edge distance and liveness.
	/// </summary>
	public List<CreatureSprite> FindCreaturesInRangeWithCamera(Creature.Side side, bool isLive, bool withSelf, float range) {
		List<CreatureSprite> result = new List<CreatureSprite> ();
		List<CreatureSprite> cameraCreatureSprites = BattleField.Instance.FindCreaturesInCameraArea (side, true, withSelf ? this : null);
		foreach (CreatureSprite cameraCreature in cameraCreatureSprites) {
			if (IsLiveInRange (cameraCreature, range)) {
				result.Add (cameraCreature);
			}
		}
		return result;
	}
	public List<CreatureSprite> FindCreaturesInSkillWithCamera(Creature.Side side, bool isLive, SkillBase skill) {
		List<CreatureSprite> result = new List<CreatureSprite> ();
		List<CreatureSprite> cameraCreatureSprites = BattleField.Instance.FindCreaturesInCameraArea (side, true, null);
		foreach (CreatureSprite cameraCreature in cameraCreatureSprites) {
			if (IsLiveInRange (cameraCreature, skill.rangeCalcurated) && IsValidTarget (cameraCreature, skill)) {
				result.Add (cameraCreature);
			}
		}
		return result;
	}
	/// <summary>
	/// creature is cleared first so Update and the trigger callbacks return early from then on.
	/// </summary>
	public override void SetDeactive () {
		creature = null;
		if (creatureUI != null) {
			creatureUI.SetDeactive ();
			creatureUI = null;
		}
		if (skillCoolButton != null) {
			skillCoolButton.gameObject.DestroyAPS ();
		}
		skillCoolButton = null;
		foreach (CreatureEffect creatureEffect in creatureEffects.Values) {
			creatureEffect.StopAndDestroy ();
		}
		creatureEffects.Clear ();
		base.SetDeactive ();
	}
	public override void UpdateGameObject() {
		base.UpdateGameObject ();
	}
	/// <summary>
	/// Event subscriptions follow enable and disable, so pooled sprites that are disabled stop
	/// reacting.
	/// </summary>
	protected virtual void OnEnable() {
		Player.DieOrLiveCreatureEvent += DieOrLiveCreatureEvent;
		Player.VictoryStageEvent += VictoryStageEvent;
	}
	protected virtual void OnDisable() {
		Player.DieOrLiveCreatureEvent -= DieOrLiveCreatureEvent;
		Player.VictoryStageEvent -= VictoryStageEvent;
	}
	/// <summary>
	/// Only deaths matter here. The dead sprite leaves every list, and a servant whose owner died
	/// dies too.
	/// </summary>
	void DieOrLiveCreatureEvent(CreatureSprite sprite) {
		if (!sprite.creature.IsLive ()) {
			aggroPoints.Remove (sprite);
			friends.Remove (sprite);
			if (sprite == owner) {
				Die ();
			}
			servants.Remove (sprite);
		}
	}
	/// <summary>
	/// On victory, a Revive user kills all its servants. Each one calls FillCoolTime with 1 /
	/// effectCount, which is 0.25 for an effectCount of 4. The list is copied because each Die
	/// triggers DieOrLiveCreatureEvent, which removes the servant from servants during the loop.
	/// </summary>
	void VictoryStageEvent(Stage stage) {
		if (creature.activeSkill.code == "Revive") {
			List<CreatureSprite> servantCopys = new List<CreatureSprite> (servants);
			foreach (CreatureSprite sprite in servantCopys) {
				creature.FillCoolTime (1f / (int)creature.activeSkill.effectCount);
				sprite.Die ();
			}
		}
	}
	protected virtual void UpdateFlip() {
	}
	/// <summary>
	/// Buff time drains at game speed. HealAll also loses a tenth of its cap per scaled second, so
	/// a full one lasts 10 seconds. Removing a buff changes the dictionary being looped, so the
	/// loop stops after one removal. Buffs after it are not aged this step.
	/// </summary>
	void FixedUpdate() {
		float scaledDeltaTime = Time.fixedDeltaTime * BattleField.Instance.objectSpeed;
		foreach (KeyValuePair<SkillBase.BuffType, Buff> pair in creature.buffs) {
			if (pair.Key == SkillBase.BuffType.HealAll) {
				pair.Value.value -= pair.Value.maxValue / 10 * scaledDeltaTime;
				if (pair.Value.value <= 0) {
					RemoveBuff (pair.Key);
					break;
				}
			}
			pair.Value.remainTime -= scaledDeltaTime;
			if (pair.Value.remainTime <= 0) {
				RemoveBuff (pair.Key);
				break;
			}
		}
	}
	/// <summary>
	/// The local animatorSpeed starts at the game speed and is replaced per state. It becomes the
	/// cast speed while casting, game speed × attack speed while attacking, and game speed × move
	/// speed while walking.
	/// </summary>
	protected virtual void Update () {
		if (creature == null)
			return;
		float objectSpeed = BattleField.Instance.objectSpeed;
		float animatorSpeed = objectSpeed;
		if (creature.IsLive ()) {
			int hash = animator.GetCurrentAnimatorStateInfo (0).shortNameHash;
			Creature.Status status = creature.status;
			if (hash == floatStateHash) {
				if (status != Creature.Status.Float) {
					creature.status = Creature.Status.Float;
					animator.SetBool ("IsFloat", true);
				}
			} else {
				if (status == Creature.Status.Float) {
					animator.SetBool ("IsFloat", false);
				}
			}
			if (hash == castStateHash) {
				if (status != Creature.Status.Cast) {
					BattleField.Instance.StartCast (this);
					creature.status = Creature.Status.Cast;
				}
				animatorSpeed = (float)creature.calAbility.GetCastSpeed ();
			} else {
				if (status == Creature.Status.Cast) {
					BattleField.Instance.EndCast (this);
				}
			}
			// Outside walking, X movement is frozen so physical contacts cannot push the creature
			// sideways.
			if (hash == walkStateHash || hash == runStateHash) {
				if (bodyRigidbody2D.constraints != RigidbodyConstraints2D.FreezeRotation) {
					bodyRigidbody2D.constraints = RigidbodyConstraints2D.FreezeRotation;
				}
			} else {
				if (bodyRigidbody2D.constraints != (RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation)) {
					bodyRigidbody2D.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
				}
			}
			// On entering Idle, any cast is ended and the AI re-plans at once, without waiting for
			// the next loop tick.
			if (hash == idleStateHash) {
				if (status != Creature.Status.Idle) {
					creature.status = Creature.Status.Idle;
					BattleField.Instance.EndCast (this);
					NothingToDoAI ();
				}
			} else if (hash == attackStateHash) {
				creature.status = Creature.Status.Attack;
				animatorSpeed = objectSpeed * (float)creature.calAbility.attackSpd;
			} else if (hash == stunStateHash) {
				creature.status = Creature.Status.Stun;
			} else if (hash == walkStateHash || hash == runStateHash) {
				creature.status = Creature.Status.Walk;
				if (targetMovePosition != Vector3.zero) {
					float moveSpeed = (float)creature.calAbility.moveSpd;
					// The super potion only boosts Left-side creatures. Outside fellowship stages
					// only 20% of its bonus applies, so a rate of 2 becomes 1.2. The passive move
					// bonus is added before the multiply.
					if (creature.side == Creature.Side.Left && Player.main.superPotionRemainTime > 0) {
						float rate = (float)Player.main.speedUpRate;
						if (!BattleField.Instance.stageInfo.IsFellowshipStage()) {
							rate = 1 + (rate - 1) * 0.2f;
						}
						moveSpeed += (float)BattleField.Instance.passiveAbility.moveSpd;
						moveSpeed *= rate;
						if (moveSpeed != currentMoveSpeed) {
							currentMoveSpeed = moveSpeed;
							animator.SetBool (runStateHash, currentMoveSpeed >= 2);
						}
					}
					animatorSpeed = objectSpeed * moveSpeed;
					// Step length is animatorSpeed × 2 × deltaTime. At game speed 1 and move speed
					// 1.5, that is 3 units per second.
					float speed = animatorSpeed * 2 * Time.deltaTime;
					Vector3 direction = (targetMovePosition - transform.position).normalized;
					transform.position = Vector3.MoveTowards (transform.position, targetMovePosition, speed);
				}
			}
			// Facing is fixed during a rush. Walking faces the destination, and other states face
			// the target.
			if (RushCoroutine == null) {
				if (hash == walkStateHash || hash == runStateHash) {
					if (targetMovePosition != Vector3.zero && targetMovePosition != transform.position) {
						isFlip = transform.position.x > targetMovePosition.x;
					}
				} else {
					if (targetEnemy != null && targetEnemy != this)
						isFlip = transform.position.x > targetEnemy.transform.position.x;
				}
			}
			UpdateFlip ();
			// Cooldowns only tick while alive and before the stage ends.
			if (!BattleField.Instance.stageInfo.isEndStage) {
				creature.ReduceSkillCoolTime (Time.deltaTime * objectSpeed);
			}
		}
		if (animatorSpeed != this.animatorSpeed) {
			this.animatorSpeed = animatorSpeed;
			animator.speed = this.animatorSpeed;
		}
		if (colorEffectTime > 0) {
			colorEffectTime -= Time.deltaTime * objectSpeed;
			if (colorEffectTime <= 0) {
				SetBodyColor (defaultColor);
				colorEffectTime = 0;
			}
		}
	}
	public override void OnMouseDownEvent(Vector3 mousePoint) {
	}
	/// <summary>
	/// Counts overlapping trigger colliders while the sprite is active.
	/// </summary>
	public virtual void OnTriggerEnter2D(Collider2D other) {
		if (creature == null)
			return;
		++triggerCount;
	}
	public virtual void OnTriggerExit2D(Collider2D other) {
		if (creature == null)
			return;
		--triggerCount;
	}
	public virtual void OnTriggerStay2D(Collider2D other) {
	}
	/// <summary>
	/// Clamps X so the whole collider stays within [0, groundFullSize.x].
	/// </summary>
	public Vector3 CheckOutOfWorld(Vector3 target) {
		if (target.x - bodyCollider2D.bounds.size.x / 2f < 0) {
			target.x = bodyCollider2D.bounds.size.x / 2f;
		}
		if (target.x + bodyCollider2D.bounds.size.x / 2f > BattleField.Instance.groundFullSize.x) {
			target.x = BattleField.Instance.groundFullSize.x - bodyCollider2D.bounds.size.x / 2f;
		}
		return target;
	}
	/// <summary>
	/// With toBack, returns the point just past the far side of the target, at both half-widths
	/// plus range. It uses the near side instead if the far side would leave the field. Otherwise
	/// it moves along the line between centres only by the excess distance. The range is shrunk by
	/// 0.1 so arrival is inside it. For example, centres 3 apart, widths 0.5 each and range 1.1
	/// give a move of 3 − (0.5 + 1.0) = 1.5.
	/// </summary>
	public Vector3 GetTargetPositionInRange(CreatureSprite target, float range, bool toBack) {
		if (toBack) {
			Vector3 targetPosition = target.transform.position;
			float distance = target.bodyCollider2D.bounds.size.x / 2f + bodyCollider2D.bounds.size.x / 2f + range;
			if (transform.position.x < target.transform.position.x) {
				if (targetPosition.x + distance > BattleField.Instance.groundFullSize.x) {
					targetPosition.x -= distance;
				} else {
					targetPosition.x += distance;
				}
			} else {
				if (targetPosition.x - distance < 0) {
					targetPosition.x += distance;
				} else {
					targetPosition.x -= distance;
				}
			}
			return targetPosition;
		} else {
			float currentDistance = Vector2.Distance (bodyCollider2D.bounds.center, target.bodyCollider2D.bounds.center);
			range -= 0.1f;
			float subDistance = currentDistance - (target.bodyCollider2D.bounds.size.x / 2f + bodyCollider2D.bounds.size.x / 2f + range);
			// Already within range, so the creature stays put.
			if (subDistance <= 0) {
				return transform.position;
			}
			Vector3 gap = target.bodyCollider2D.bounds.center - bodyCollider2D.bounds.center;
			Vector3 newGap = gap.normalized * subDistance;
			Vector2 newPosition = bodyCollider2D.bounds.center + newGap;
			// The collider offset is subtracted to turn a collider centre back into a transform
			// position.
			Vector3 result = newPosition - bodyCollider2D.offset;
			return CheckOutOfWorld (result);
		}
	}
	/// <summary>
	/// Uses the equipped weapon's range, or 0.5 with no weapon.
	/// </summary>
	public float GetMeleeRange() {
		float range = 0.5f;
		if (creature.currentWpnEquipBase != null) {
			range = (float)creature.currentWpnEquipBase.range;
		}
		return range;
	}
	/// <summary>
	/// Reuses an existing servant with the same creature id as the twin. Otherwise it spawns a deep
	/// copy next to the farthest valid visible enemy, or at its own position when none is found.
	/// The copy gets hugeRate 1 + abilityRate (1.5 for 0.5), no active skill, and this sprite as
	/// owner. Either way the twin is set to 0 hp, then healed by a negative damage of max hp.
	/// </summary>
	public void MakeTwinEvent(string skillCode) {
		SkillBase skillBase = SkillBase.GetBase (skillCode);
		if (skillBase != null) {
			CreatureSprite twinSprite = null;
			foreach (CreatureSprite servant in servants) {
				if (servant.creature.id == creature.id) {
					twinSprite = servant;
					break;
				}
			}
			if (twinSprite == null) {
				CreatureSprite targetCreatureSprite = null;
				List<CreatureSprite> cameraCreatureSprites = FindCreaturesInSkillWithCamera (creature.enemySide, true, skillBase);
				if (cameraCreatureSprites.Count > 0) {
					float farthestDistance = float.MinValue;
					foreach (CreatureSprite sprite in cameraCreatureSprites) {
						float distance = Distance (sprite);
						if (distance > farthestDistance) {
							farthestDistance = distance;
							targetCreatureSprite = sprite;
						}
					}
				} else {
					targetCreatureSprite = this;
				}
				Vector3 twinPosition = GetTargetPositionInRange (targetCreatureSprite, GetMeleeRange (), false);
				Creature newCreature = (Creature)creature.DeepCopy ();
				newCreature.hugeRate = 1 + (float)skillBase.abilityRate;
				newCreature.activeSkill = new SkillBase ();
				twinSprite = BattleField.Instance.PlaceCreatureInWorld (newCreature, twinPosition);
				twinSprite.SetOwner (this);
			}
			twinSprite.creature.hp = 0;
			twinSprite.AddDamage (-twinSprite.creature.calAbility.hpMax, false);
		}
	}
	private void LookAhead(Vector3 target) {
		isFlip = transform.position.x > target.x;
	}
	private void StopRush() {
		if (RushCoroutine != null) {
			StopCoroutine (RushCoroutine);
			RushCoroutine = null;
		}
	}
	private void Rush(Vector3 targetPosition, float duration, bool isLookAhead) {
		if (isLookAhead) {
			LookAhead (targetPosition);
		}
		StopRush ();
		RushCoroutine = StartCoroutine (StartRush (targetPosition, duration));
	}
	/// <summary>
	/// Clamps the goal to the field. A duration of 0 becomes 0.001 so the rush finishes on the next
	/// frame. Duration is divided by the animator speed, so 0.3 at speed 2 takes 0.15 seconds. Each
	/// frame lerps from the start toward the goal.
	/// </summary>
	IEnumerator StartRush(Vector3 targetPosition, float duration) {
		targetPosition = CheckOutOfWorld (targetPosition);
		if (duration == 0) {
			duration = 0.001f;
		}
		duration *= 1f / animatorSpeed;
		Vector2 startPosition = transform.position;
		float step = 0;
		while (true) {
			yield return null;
			step += Time.deltaTime;
			if (step >= duration) {
				transform.position = targetPosition;
				break;
			} else {
				transform.position = Vector2.Lerp (startPosition, targetPosition, step / duration);
			}
		}
		RushCoroutine = null;
	}
	/// <summary>
	/// Keeps the target only if it is live within limitDistance; otherwise it asks FindAggro within
	/// that limit. With no target in reach, it rushes limitDistance toward the nearest aggro enemy,
	/// or forward for its side when there is none.
	/// </summary>
	public void RushToTarget(float duration, float range, float limitDistance, bool toBack) {
		if (!IsLiveInRange (targetEnemy, limitDistance)) {
			targetEnemy = FindAggro (limitDistance);
		}
		Vector3 targetPosition;
		if (targetEnemy == null) {
			targetEnemy = FindAggro (float.MaxValue);
			targetPosition = transform.position;
			if (targetEnemy == null) {
				targetPosition.x += limitDistance * (creature.side == Creature.Side.Left ? 1 : -1);
			} else {
				targetPosition.x += limitDistance * (transform.position.x <= targetEnemy.transform.position.x ? 1 : -1);
			}
		} else {
			targetPosition = GetTargetPositionInRange (targetEnemy, range, toBack);
		}
		Rush (targetPosition, duration, true);
	}
	/// <summary>
	/// Duration 0 makes this an instant jump to just behind the target, within melee range.
	/// </summary>
	public void TeleportToTargetBackEvent(string skillCode) {
		RushToTarget (0, GetMeleeRange (), creature.activeSkill.rangeCalcurated, true);
	}
	/// <summary>
	/// Rushes only when the far creature found on the enemy side is already within normal range. It
	/// lands at normal range plus both half-widths, to the left of the target for Left-side
	/// creatures and to the right for Right-side ones.
	/// </summary>
	public void RushToAllySideEvent(float duration) {
		CreatureSprite farCreatureSprite = BattleField.Instance.FindFarCreature (creature.enemySide);
		if (farCreatureSprite != null) {
			if (IsLiveInRange (farCreatureSprite, creature.normalSkill.rangeCalcurated)) {
				targetEnemy = farCreatureSprite;
				Vector2 position = targetEnemy.transform.position;
				float range = creature.normalSkill.rangeCalcurated + targetEnemy.bodyCollider2D.bounds.size.x / 2f + bodyCollider2D.bounds.size.x / 2f;
				if (creature.side == Creature.Side.Left) {
					position.x -= range;
				} else {
					position.x += range;
				}
				Rush (position, duration, true);
			}
		}
	}
	public void RushToTargetEvent(float duration) {
		RushToTarget (duration, GetMeleeRange (), creature.activeSkill.rangeCalcurated, false);
	}
	/// <summary>
	/// Steps 0.3 backward, opposite the current facing.
	/// </summary>
	public void KnockBackEvent(float duration) {
		Vector3 position = transform.position;
		position.x += 0.3f * (isFlip ? 1 : -1);
		Rush (position, duration, false);
	}
	public void ShakeCameraEvent(float amount) {
		BattleField.Instance.ShakeCamera (amount);
	}
	/// <summary>
	/// SpecifyRand picks a random valid enemy on screen. Other skills keep the current target if it
	/// is in range, or else take the best aggro target in range. Strike applies directly and only
	/// when in range. Every other skill launches a thrown object, even with a null target.
	/// </summary>
	public void PerformSkill(SkillBase skill) {
		if (skill == null)
			return;
		CreatureSprite skillTarget = null;
		if (skill.targetType == SkillBase.TargetType.SpecifyRand) {
			var creatures = FindCreaturesInSkillWithCamera (creature.enemySide, true, skill);
			if (creatures.Count > 0) {
				skillTarget = creatures [Random.Range (0, creatures.Count)];
			}
		} else if (IsLiveInRange (targetEnemy, skill.rangeCalcurated)) {
			skillTarget = targetEnemy;
		} else {
			skillTarget = FindAggro (skill.rangeCalcurated);
		}
		if (skill.code == "Strike") {
			if (IsLiveInRange (skillTarget, skill.rangeCalcurated)) {
				AttackEffect (skillTarget, skill);
			}
		} else {
			ThrowObject.CreateThrow (this, skillTarget, GetThrowTransform().position, skill,
				skill.rsCode, GetThrowSprite ());
		}
		if (skill.type == SkillBase.Type.Active) {
			ResourceManager.Instance.PlayBattleSound (skill.rsCode);
		} else if (skill.attackType == SkillBase.AttackType.Range && creature.currentWpnEquipBase != null) {
			ResourceManager.Instance.PlayBattleSound (creature.currentWpnEquipBase.group + skill.attackType.ToString ());
		} else if (skill.attackType == SkillBase.AttackType.Magic) {
			ResourceManager.Instance.PlayBattleSound (skill.rsCode);
		} else if (skill.attackType == SkillBase.AttackType.Melee && !(this is HeroSprite)) {
			if (!ResourceManager.Instance.PlayBattleSound (skill.rsCode)) {
				if (creature.currentWpnEquipBase == null) {
					ResourceManager.Instance.PlayBattleSound ("BlowHit");
				} else {
					ResourceManager.Instance.PlayBattleSound (creature.currentWpnEquipBase.group + "Melee");
				}
			}
		}
	}
	public void AttackEvent() {
		PerformSkill (creature.normalSkill);
	}
	public void PrepareSkillEvent() {
		if (this is MonsterSprite || this is PetSprite) {
			CreatureEffect effect = CreatureEffect.Create (this, transform,
				                        new Vector2 (transform.position.x,
					                        transform.position.y + GetWorldSize ().y / 2), defaultSkillColor, "MonsterSkillEffect");
			AddCreatureEffect ("MonsterSkillEffect", effect);
			ResourceManager.Instance.PlayBattleSound ("MonsterEffect");
		}
	}
	/// <summary>
	/// An empty skill code uses the active skill as it is. Otherwise the code is cloned for this
	/// creature.
	/// </summary>
	public void PerformSkillEvent(string skillCode) {
		BattleField.Instance.EndCast (this);
		if (this is MonsterSprite || this is PetSprite) {
			RemoveCreatureEffect ("MonsterSkillEffect");
		}
		SkillBase skill = creature.activeSkill;
		if (skillCode != string.Empty) {
			skill = SkillBase.CloneBaseByCreature (skillCode, creature, 0);
		}
		PerformSkill (skill);
	}
	public void PerformPlaySoundEvent(string soundName) {
		ResourceManager.Instance.PlayBattleSound (soundName);
	}
	public void PerformNoActionSkillEvent() {
		BattleField.Instance.EndCast (this);
	}
	/// <summary>
	/// Lowers alpha by 0.05 every 0.05 seconds, so a fully opaque body fades out in about 20 steps,
	/// roughly one second. The shadow follows the same alpha.
	/// </summary>
	IEnumerator StartRemove() {
		while (true) {
			yield return new WaitForSeconds (0.05f);
			defaultColor.a -= 0.05f;
			SetDefaultColor (defaultColor);
			shadowSpriteRenderer.color = new Color (shadowSpriteRenderer.color.r, shadowSpriteRenderer.color.g, shadowSpriteRenderer.color.b, defaultColor.a);
			if (defaultColor.a <= 0) {
				break;
			}
		}
	}
	/// <summary>
	/// Clears targets, lists and buffs before broadcasting the death, so listeners see a settled
	/// state. A servant gets Remove status and fades out. Any other creature is marked Dead and
	/// stays.
	/// </summary>
	public virtual void Die() {
		isWakeUp = false;
		isShock = false;
		StopRush ();
		targetEnemy = null;
		targetMovePosition = Vector3.zero;
		aggroPoints.Clear ();
		friends.Clear ();
		servants.Clear ();
		creature.ResetEnemySide ();
		if (owner != null) {
			owner = null;
			creature.status = Creature.Status.Remove;
			StartCoroutine (StartRemove ());
		} else {
			creature.status = Creature.Status.Dead;
		}
		ResetToIdle ();
		animator.SetBool ("Dead", true);
		bodyCollider2D.enabled = false;
		bodyRigidbody2D.Sleep ();
		foreach (CreatureEffect creatureEffect in creatureEffects.Values) {
			creatureEffect.StopAndDestroy ();
		}
		creatureEffects.Clear ();
		creature.buffs.Clear ();
		creature.CalculateAbility ();
		creatureUI.UpdateUI ();
		BattleField.Instance.EndCast (this);
		Player.DieOrLiveCreatureEvent (this);
	}
	/// <summary>
	/// Sets hp to a fraction of max hp, possibly on a new side. It restores physics, goes idle and
	/// re-plans at once, then announces itself through the same event as a death.
	/// </summary>
	public void Resurrect(float hpRate, Creature.Side side) {
		creature.RefreshState ();
		creature.hp = creature.calAbility.hpMax * hpRate;
		creature.side = side;
		InitColor ();
		bodyCollider2D.enabled = true;
		bodyRigidbody2D.WakeUp ();
		creature.status = Creature.Status.Idle;
		ResetToIdle ();
		NothingToDoAI ();
		creatureUI.Init (creature);
		creatureUI.UpdateUI ();
		Player.DieOrLiveCreatureEvent (this);
	}
	/// <summary>
	/// Negative damage heals. The return value is the hp actually removed, as reported by AddHp, so
	/// a heal returns a negative number.
	/// </summary>
	double AddDamage(double damage, bool isCritical) {
		if (damage != 0) {
			creatureUI.CreateDamageText (damage, isCritical);
			return -creature.AddHp (-damage);
		}
		return 0;
	}
	/// <summary>
	/// Revive runs before the hit so a revived target then takes the skill's effect. A critical hit
	/// removes Concentration and heals the attacker by ceil(real damage × criHeal), for example 25
	/// from 250 damage at 0.1. Threat gained equals real damage divided by the target's max hp.
	/// </summary>
	public void AttackEffect(CreatureSprite taker, SkillBase skill, float effectPower = 1) {
		if (!IsValidTarget (taker, skill))
			return;

		if (creature.IsLive ()) {
			if (skill.code == "Revive") {
				taker.Revive (this);
			}
			bool isCritical;
			double realDamage = taker.TakeEffect (this, skill, effectPower, out isCritical);
			if (skill.buffType != SkillBase.BuffType.None) {
				taker.AddBuff (this, skill);
			}
			// The attacker's buff skill fires on normal attacks or on active skills, according to
			// its buffCycle. It goes to self or to the target according to buffSelf.
			if ((skill.type == SkillBase.Type.Passive 
			     && creature.buffSkill.buffCycle == SkillBase.BuffCycle.NormalAttack)
			    || (skill.type == SkillBase.Type.Active &&
			    creature.buffSkill.buffCycle == SkillBase.BuffCycle.ActiveAttack)) {
				if (creature.buffSkill.buffSelf) {
					AddBuff (this, creature.buffSkill);
				} else {
					taker.AddBuff (this, creature.buffSkill);
				}
			}
			if(isCritical) {
				RemoveBuff (SkillBase.BuffType.Concentration);
			}
			if (realDamage > 0 && isCritical) {
				double heal = -System.Math.Ceiling (realDamage * creature.calAbility.criHeal);
				AddDamage (heal, false);
			}
			if (taker.creature.IsLive () && taker.creature.side == creature.enemySide) {
				float point = (float)(realDamage / taker.creature.calAbility.hpMax);
				AddAggroPoint (taker, point);
			}
		}
	}
	/// <summary>
	/// Returns the damage that actually landed. A shield takes the whole hit, except for
	/// ShadowAttack and attached effects, and absorbed damage does not count as landed. Without a
	/// shield, a HealAll buff works as an extra hp pool that is used up first.
	/// </summary>
	private double TakeEffect(CreatureSprite attacker, SkillBase skill, float effectPower, out bool isCritical) {
		double realDamage = 0;
		isCritical = false;
		if (creature.IsValid ()) {
			// A defender whose buff skill cycles on taking damage applies it before the damage is
			// calculated.
			if (creature.buffSkill.buffCycle == SkillBase.BuffCycle.Damaged) {
				if (creature.buffSkill.buffSelf) {
					AddBuff (this, creature.buffSkill);
				} else {
					attacker.AddBuff (this, creature.buffSkill);
				}
			}
			double damage = creature.CalDamage (attacker.creature, skill, out isCritical);
			damage *= effectPower;
			double restDamage = damage;
			if (!BattleField.Instance.stageInfo.isEndStage) {
				Buff buff = null;
				if (restDamage > 0 && skill.code != "ShadowAttack" && 
					skill.effectType != SkillBase.EffectType.Attach && skill.effectType != SkillBase.EffectType.AttachFloor &&
					creature.buffs.TryGetValue (SkillBase.BuffType.ShieldUp, out buff)) {
					buff.value -= restDamage;
					if (buff.value <= 0) {
						RemoveBuff (SkillBase.BuffType.ShieldUp);
					}
				} else {
					if (restDamage > 0 && creature.buffs.TryGetValue (SkillBase.BuffType.HealAll, out buff)) {
						if (buff.value <= restDamage) {
							realDamage += buff.value;
							restDamage -= buff.value;
							RemoveBuff (SkillBase.BuffType.HealAll);
						} else {
							realDamage += restDamage;
							buff.value -= restDamage;
							restDamage = 0;
						}
					}
					if (restDamage != 0) {
						realDamage += AddDamage (restDamage, isCritical);
						// Healing beyond what hp could take becomes a HealAll pool. For example, a
						// heal of 100 where AddDamage reports −60 leaves 40 in the pool.
						if (restDamage < 0 && skill.buffType == SkillBase.BuffType.HealAll) {
							double healRestValue = -1 * (restDamage - realDamage);
							if (healRestValue > 0) {
								AddBuff (SkillBase.BuffType.HealAll, healRestValue, creature.calAbility.hpMax, float.MaxValue, true);
							}
						}
					}
				}
			}
			// The reflected share is (real ÷ calculated damage, at most 1) × the buff value,
			// halved against huge attackers. For example, 80 of 100 at 0.5 gives 0.4. The attacker
			// takes the hit as its own attacker, and the this != attacker check stops it from
			// reflecting again.
			if (realDamage > 0 && damage > 0 && this != attacker) {
				Buff buff;
				if (creature.buffs.TryGetValue (SkillBase.BuffType.MirrorOfDeath, out buff)) {
					double rate = realDamage / damage;
					if (rate > 1) {
						rate = 1;
					}
					rate *= (double)buff.value;
					if (attacker.creature.hugeRate >  1) {
						rate *= 0.5f;
					}
					bool mirrorIsCritical;
					attacker.TakeEffect (attacker, skill, (float)rate * effectPower, out mirrorIsCritical);
				}
			}
			if (creature.hp == 0) {
				Die ();
			} else if (attacker.creature.side == creature.enemySide && attacker.creature.IsLive () && realDamage > 0) {
				float point = (float)(realDamage / creature.calAbility.hpMax);
				if (attacker.creature.normalSkill.attackType == SkillBase.AttackType.Melee && attacker.creature.calAbility.attackSpd != 0) {
					point = point + 0.3f / (float)attacker.creature.calAbility.attackSpd;
				}
				AddAggroPoint (attacker, point, true);
			}

			// The damage flash is skipped while the shock colour is showing, so the shock tint
			// stays.
			if (realDamage > 0 && GetBodyColor() != shockColor) {
				colorEffectTime = 0.2f;
				SetBodyColor (damagedColor);
			}
		}
		return realDamage;
	}
}
