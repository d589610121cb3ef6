/*
 * Moves a pooled skill projectile or effect from a source point to a target point and applies the
 * skill when it arrives. CreateThrow takes an instance from the pool, copies in the attacker,
 * target and skill, and scales speed by attack speed. It then calls InitPosition, which picks
 * source and target by effect type, before Init, which parents, tints, sizes and places the
 * object; Init and CheckSpriteCenter read both points, so this order is needed. Update moves the
 * object each frame and on arrival starts DestoryAPSWithSkill, which hits once or sweeps an area
 * several times before the object returns to the pool. A zero targetPosition marks an object that
 * has arrived.
 */
using Datas;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ThrowObject : MonoBehaviour {
    [HideInInspector]
    public CreatureSprite attacker;
    public CreatureSprite specifyTarget;
    public Transform objectTransform;
    public SpriteRenderer spriteRenderer;
    public SpriteRenderer tailSpriteRenderer;
    public ParticleSystem particleObject;
    public ParticleSystem hitParticleSystem;

    // Unity Particle doesn't update their color info to their children.
    private List<ParticleSystem> allParticleSystems;
    /// <summary>
    /// Gathered with inactive children; re-sorted in InitObject and, for attached effects, on every
    /// frame in Update.
    /// </summary>
    private List<ParticleSystemRenderer> allParticleSystemRenderers;
    /// <summary>
    /// Start colours captured in Awake, at the same index as allParticleSystems, so a white skill
    /// colour can restore the prefab colours after a pooled reuse has tinted them.
    /// </summary>
    private List<ParticleSystem.MinMaxGradient> allParticleSystemColors;

    // Extend Function
    public Transform tailTransform;
    /// <summary>
    /// Tail length per unit of travelled distance, capped by tailScaleMax.
    /// </summary>
    public float tailScaleByDistance;
    public float tailScaleMax;


    // Base Position & Scale
    public float objectScale;
    /// <summary>
    /// Start point; CheckSpriteCenter pushes its x forward, and the tail length is measured from
    /// it.
    /// </summary>
    Vector3 sourcePosition;
    /// <summary>
    /// Destination; set to Vector3.zero once reached, which moves Update into its attached-effect
    /// branch.
    /// </summary>
    Vector3 targetPosition;
    private SkillBase skill;

    /// <summary>
    /// Time scaled by BattleField.objectSpeed; the hit loop measures its intervals against this, so
    /// game speed stretches or shrinks them.
    /// </summary>
    private float objectTime;
    /// <summary>
    /// Particle size factor already applied to the pooled systems, so InitObject rescales relative
    /// to the last use instead of compounding; 1 means prefab sizes.
    /// </summary>
    private float currentScale = 1;

    public bool isRotateAnimation;
    public float throwSpeed = 15;
    float currentThrowSpeed = 15;

    public bool overrideColor = true;
    /// <summary>
    /// Public entry point: fetches a pooled instance and sets up all per-use state, because the
    /// instance may have been used before.
    /// </summary>
    public static ThrowObject CreateThrow(CreatureSprite attacker, CreatureSprite specifyTarget, Vector3 shootPosition, SkillBase skill, string pooledName, Sprite throwSprite = null)
    {
        GameObject obj = PoolingSystem.Instance.InstantiateAPS(pooledName);
        ThrowObject throwObject = obj.GetComponent<ThrowObject>();

        throwObject.attacker = attacker;
        throwObject.specifyTarget = specifyTarget;
        throwObject.skill = skill;
        // For example, a throwSpeed of 15 and an attack speed of 1.2 give 18 units per second.
        throwObject.currentThrowSpeed = throwObject.throwSpeed * (float)attacker.creature.calAbility.attackSpd;

        // A supplied sprite replaces the prefab's sprite only when the prefab has a sprite
        // renderer.
        if (throwSprite != null && throwObject.spriteRenderer != null)
        {
            throwObject.spriteRenderer.sprite = throwSprite;
        }

        // The visual child is hidden on arrival, so it must be shown again on reuse.
        throwObject.objectTransform.gameObject.SetActive(true);

        // InitPosition must run before Init, because Init's sorting and CheckSpriteCenter read
        // sourcePosition and targetPosition.
        throwObject.InitPosition(shootPosition);
        throwObject.Init();

        obj.SetActive(true);
        return throwObject;
    }
    void Awake()
    {
        // Collected once per instance, including inactive children; pooled reuse keeps these
        // lists.
        allParticleSystems = new List<ParticleSystem>(transform.GetComponentsInChildren<ParticleSystem>(true));
        allParticleSystemRenderers = new List<ParticleSystemRenderer>(transform.GetComponentsInChildren<ParticleSystemRenderer>(true));
        allParticleSystemColors = new List<ParticleSystem.MinMaxGradient>();

        foreach (ParticleSystem particleSystem in allParticleSystems)
        {
            // Captures the prefab colours before any use has changed them.
            allParticleSystemColors.Add(particleSystem.main.startColor);
        }
        objectTime = 0;
    }

    /// <summary>
    /// Offsets the sprite so a reference point sits on the object's origin, aims non-rotating
    /// sprites at the target, and pushes the start point forward; InitObject calls it after both
    /// points are known.
    /// </summary>
    public void CheckSpriteCenter()
    {
        if (spriteRenderer == null)
            return;

        // Copies the attacker's body scale, so a flipped attacker gives a negative x scale here.
        objectTransform.localScale = attacker.bodyTransform.lossyScale;

        Rect textureRect = spriteRenderer.sprite.textureRect;
        Vector4 padding = UnityEngine.Sprites.DataUtility.GetPadding(spriteRenderer.sprite);

        Vector2 totalSize = new Vector2(padding.x + padding.z + textureRect.width, padding.y + padding.w + textureRect.height);
        Vector2 pivot;

        if (isRotateAnimation)
        {
            // Spinning sprites use the centre of the full padded frame as the reference point.
            pivot = new Vector2(totalSize.x / 2, totalSize.y / 2);
        }
        else
        {
            // Other sprites use the top-right corner of the trimmed rect inside the padded frame.
            pivot = new Vector2(padding.x + textureRect.width, padding.y + textureRect.height);
        }

        float pivotDistance = Vector2.Distance(spriteRenderer.sprite.pivot, pivot);
        // Pixel distance from the sprite's pivot converted to units; for example, 64 pixels at 32
        // pixels per unit gives 2 units before the lossy x scale is applied.
        float objectDistance = pivotDistance / spriteRenderer.sprite.pixelsPerUnit;

        objectScale = objectDistance * spriteRenderer.transform.lossyScale.x;

        if (!isRotateAnimation)
        {
            Vector2 direction = targetPosition - sourcePosition;
            // Angle of the source-to-target direction in degrees.
            float objectAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

            if (objectTransform.localScale.x < 0)
            {
                // A negative x scale already mirrors the sprite, so it is turned a further half
                // turn to face the target.
                objectAngle += 180;
            }

            objectTransform.transform.rotation = Quaternion.Euler(0, 0, objectAngle);
        }

        // Shifts the sprite back by objectScale so the reference point lands on the object's
        // origin.
        spriteRenderer.transform.localPosition = new Vector2(-objectScale, 0);
        // The start moves 1.5 times objectScale in the facing direction; for example, objectScale
        // 2 facing left moves x by -3.
        sourcePosition.x += objectScale * (attacker.isFlip ? -1.5f : 1.5f);


        if (tailSpriteRenderer != null)
        {
            // The tail shares the sprite's offset so the two stay aligned.
            tailSpriteRenderer.transform.localPosition = new Vector2(-objectScale, 0);
        }
    }

    private void Init()
    {
        // worldPositionStays false keeps the prefab's local values; the world position is set
        // below.
        transform.SetParent(SceneSingleton<BattleField>.Instance.effectTransform, false);

        // The tail starts at zero length; Update grows it as the object travels.
        if (tailTransform != null)
            tailTransform.localScale = new Vector3(0, tailTransform.localScale.y, tailTransform.localScale.z);

        // InitObject can move sourcePosition through CheckSpriteCenter, so the object is placed
        // only afterwards.
        InitObject();

        transform.position = new Vector3(
            sourcePosition.x,
            sourcePosition.y,
            0
            );

        if (particleObject != null)
        {
            // Restarts the particle system and its children from time zero, so a reused instance
            // does not continue its previous play.
            particleObject.Simulate(0, true, true);
            particleObject.Play();
        }
    }

    /// <summary>
    /// Picks the target point and, for every effect type except Throw, moves the start onto it, so
    /// only Throw travels any real distance.
    /// </summary>
    void InitPosition(Vector3 initPosition)
    {
        this.sourcePosition = initPosition;

        CreatureSprite target;
        if (specifyTarget == null)
        {
            // Without a specific target, the point is measured from the attacker's own body centre
            // and pushed out in front of it.
            target = attacker;
            this.targetPosition = target.bodyCollider2D.bounds.center;
            if (skill.attackType == SkillBase.AttackType.Melee)
            {
                this.targetPosition.x += attacker.GetMeleeRange();
            }
            else
            {
                // The range is mirrored when the attacker faces left; for example, range 4 facing
                // left moves x by -4.
                this.targetPosition.x += skill.rangeCalcurated * (attacker.isFlip ? -1 : 1);
            }

            if (skill.targetType == SkillBase.TargetType.SpecifyRand)
            {
                // SpecifyRand spreads the point by up to a third of the range either way, for
                // example up to 1.33 either way for range 4.
                this.targetPosition.x += UnityEngine.Random.Range(-skill.rangeCalcurated / 3.0f, skill.rangeCalcurated / 3.0f);
            }
        }
        else
        {
            target = specifyTarget;
            this.targetPosition = target.bodyCollider2D.bounds.center;
        }


        if (skill.effectType == SkillBase.EffectType.None)
        {
            // Starting on the target means the effect appears where it lands without travelling.
            this.sourcePosition = this.targetPosition;
        }
        else if (skill.effectType == SkillBase.EffectType.Throw)
        {

        }
        else if (skill.effectType == SkillBase.EffectType.Floor || skill.effectType == SkillBase.EffectType.AttachFloor)
        {
            // Floor effects sit at the bottom edge of the target's collider.
            this.targetPosition.y = target.bodyCollider2D.bounds.min.y;
            this.sourcePosition = this.targetPosition;
        }
        else if (skill.effectType == SkillBase.EffectType.DropFloor)
        {
            this.targetPosition.y = target.bodyCollider2D.bounds.min.y;
            this.sourcePosition = this.targetPosition;
            // Drop variants start 6 units above the end point and fall straight down to it.
            this.sourcePosition.y += 6;
        }
        else if (skill.effectType == SkillBase.EffectType.Mid)
        {
            // Mid effects use the BattleField's own y instead of the target's.
            this.targetPosition.y = SceneSingleton<BattleField>.Instance.transform.position.y;
            this.sourcePosition = this.targetPosition;
        }
        else if (skill.effectType == SkillBase.EffectType.DropMid)
        {
            this.targetPosition.y = SceneSingleton<BattleField>.Instance.transform.position.y;
            this.sourcePosition = this.targetPosition;
            this.sourcePosition.y += 6;
        }
        else if (skill.effectType == SkillBase.EffectType.Attach)
        {
            this.sourcePosition = this.targetPosition;
        }
    }

    /// <summary>
    /// Applies colour, sorting and particle size for this use; needs skill and targetPosition to be
    /// set first.
    /// </summary>
    void InitObject()
    {
        Color originColor = Color.white;
        // With overrideColor off the colour stays white, which keeps the prefab particle colours.
        if (this.overrideColor)
            originColor = attacker.defaultSkillColor;

        this.objectScale = 0;
        float effectRate = 1;
        // Ratio of the calculated effect range to the base range; for example, 6 over 4 gives 1.5.
        // A zero base range keeps 1 and avoids a division by zero.
        if (skill.effectRange != 0) effectRate = skill.effectRangeCalcurated / (float)skill.effectRange;

        // Sorting follows the specific target's position when there is one, otherwise the target
        // point's y.
        float sortingZ = (specifyTarget == null) ? targetPosition.y : specifyTarget.transform.position.y;
        int newSortingOrder = SceneSingleton<BattleField>.Instance.GetSortingOrder(sortingZ, 1);

        // Set Sprite Renderer
        if (spriteRenderer != null)
        {
            this.spriteRenderer.color = attacker.defaultColor;

            spriteRenderer.sortingOrder = newSortingOrder;
            if (tailSpriteRenderer != null)
            {
                tailSpriteRenderer.color = new Color(originColor.r, originColor.g, originColor.b, tailSpriteRenderer.color.a);
                // The tail draws one order behind the sprite.
                tailSpriteRenderer.sortingOrder = newSortingOrder - 1;
            }

            CheckSpriteCenter();
        }

        // Set Particle System
        float adjustedScale = effectRate / currentScale;

        for (int i = 0; i < allParticleSystems.Count; ++i)
        {
            ParticleSystem particleSystem = allParticleSystems[i];
            ParticleSystem.MainModule particleMain = particleSystem.main;

            // Set Color
            if(originColor == Color.white)
            {
                // White restores the colours saved in Awake; any other colour replaces the RGB and
                // keeps each gradient end's alpha.
                particleMain.startColor = allParticleSystemColors[i];
            }
            else
            {
                Color minColor = new Color(originColor.r, originColor.g, originColor.b, particleMain.startColor.colorMin.a);
                Color maxColor = new Color(originColor.r, originColor.g, originColor.b, particleMain.startColor.colorMax.a);
                particleMain.startColor = new ParticleSystem.MinMaxGradient(minColor, maxColor);
            }
            
            // Set Size
            particleSystem.startSize *= adjustedScale;
        }

        // Records the absolute factor so the next use rescales from here.
        this.currentScale = effectRate;

        // If Particle has UI sortingLayer, set sorting order
        for (int i = 0; i < allParticleSystemRenderers.Count; ++i)
        {
            // Only renderers on sorting layer ID 8 are re-sorted here.
            if (allParticleSystemRenderers[i].sortingLayerID == 8)
            {
                allParticleSystemRenderers[i].sortingOrder = newSortingOrder;
            }
        }
    }

    void Update()
    {
        // Advances every frame, including after arrival, because the hit loop waits on it.
        objectTime += Time.deltaTime * SceneSingleton<BattleField>.Instance.objectSpeed;

        if (targetPosition != Vector3.zero)
        {
            // Movement uses Time.deltaTime alone, without objectSpeed, at currentThrowSpeed units
            // per second.
            float step = currentThrowSpeed * Time.deltaTime;
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, step);

            if (isRotateAnimation)
            {
                // Spins three full turns per second, clockwise.
                objectTransform.Rotate(0, 0, -1080 * Time.deltaTime);
            }

            if (tailTransform != null)
            {
                float tailDistance = Vector2.Distance(sourcePosition, transform.position);

                // The tail appears only after a full unit of travel. For example, 2 units
                // travelled with tailScaleByDistance 0.5 give (2 - 0.5) times 0.5, which is 0.75,
                // capped at tailScaleMax.
                tailDistance -= 0.5f;
                if (tailDistance < 0.5f)
                    tailDistance = 0;

                float tailScale = tailDistance * tailScaleByDistance;
                if (tailScale > tailScaleMax)
                    tailScale = tailScaleMax;

                // Divides by the tail's world y scale to cancel parent scaling.
                tailScale *= 1 / Mathf.Abs(tailTransform.lossyScale.y);
                tailTransform.localScale = new Vector3(tailScale, tailTransform.localScale.y, tailTransform.localScale.z);
            }

            bool isTargeted = false;

            // Exact equality works because MoveTowards returns the target itself once it is within
            // one step.
            if (transform.position == targetPosition)
            {
                isTargeted = true;
            }

            // Throw also counts as arrived once the sprite's front edge passes the target x, in
            // whichever direction it travels.
            if (skill.effectType == SkillBase.EffectType.Throw)
            {
                float throwCenter;
                if (spriteRenderer == null)
                    throwCenter = transform.position.x;
                else
                    throwCenter = spriteRenderer.transform.position.x + objectScale; // Check Direction
                if (sourcePosition.x <= targetPosition.x)   // if target location is right side from source.
                {
                    if (throwCenter >= targetPosition.x)
                        isTargeted = true;
                }
                else                                          // if target location is left side
                {
                    if (throwCenter <= targetPosition.x)
                        isTargeted = true;
                }
            }

            if (isTargeted)
            {
                // Snaps to the target, hides the visual and starts the hit; zeroing targetPosition
                // stops movement and arrival checks on later frames.
                transform.position = targetPosition;
                objectTransform.gameObject.SetActive(false);
                StartCoroutine(DestoryAPSWithSkill());
                targetPosition = Vector3.zero;
            }
        }
        else if (skill != null)
        {
            // After arrival, Attach follows the target's body centre and AttachFloor its transform
            // position, and every particle renderer is re-sorted each frame.
            if (skill.effectType == SkillBase.EffectType.Attach || skill.effectType == SkillBase.EffectType.AttachFloor)
            {
                if (specifyTarget != null)
                {
                    if (skill.effectType == SkillBase.EffectType.AttachFloor)
                        this.transform.position = specifyTarget.transform.position;
                    else
                        this.transform.position = specifyTarget.bodyCollider2D.bounds.center;

                    int newSortingOrder = SceneSingleton<BattleField>.Instance.GetSortingOrder(specifyTarget.transform.position.y, 1);
                    for (int i = 0; i < allParticleSystemRenderers.Count; ++i)
                    {
                        allParticleSystemRenderers[i].sortingOrder = newSortingOrder;
                    }
                }
            }
        }
    }
#region Play Effect
    /// <summary>
    /// Restarts the hit particles and plays a hit sound. Range attacks use the weapon group
    /// followed by the attack type and Hit, such as {group}RangeHit, magic uses the skill's
    /// resource code followed by Hit, and melee plays no sound.
    /// </summary>
    void HitEffect()
    {
        hitParticleSystem.Simulate(0, true, true);
        hitParticleSystem.Play();

        if (skill.attackType == SkillBase.AttackType.Range)
        {
            if (attacker.creature.currentWpnEquipBase != null)
            {
                SceneSingleton<ResourceManager>.Instance.PlayBattleSound(
                    string.Format("{0}{1}Hit", attacker.creature.currentWpnEquipBase.group, skill.attackType),
                    1);
            }
        }
        else if (skill.attackType == SkillBase.AttackType.Magic)
        {
            SceneSingleton<ResourceManager>.Instance.PlayBattleSound(
                string.Format("{0}Hit", skill.rsCode),
                1);
        }
    }

    /// <summary>
    /// Applies the skill to the found targets with a damage rate; an empty list does nothing.
    /// </summary>
    void AttackEffect(List<CreatureSprite> targets)
    {
        if (targets.Count > 0)
        {
            if (skill.targetType == SkillBase.TargetType.AreaRand)
            {
                // AreaRand hits only one target; integer Random.Range excludes Count, so the index
                // is always valid.
                attacker.AttackEffect(targets[Random.Range(0, targets.Count)], skill, 1);
            }
            else if (skill.targetType == SkillBase.TargetType.AreaDist)
            {
                foreach (CreatureSprite target in targets)
                {
                    float distance = Vector2.Distance(transform.position, target.bodyCollider2D.bounds.center);
                    // Distance is measured to the near edge of the collider and floored at zero.
                    distance -= target.bodyCollider2D.bounds.size.x / 2;
                    if (distance < 0)
                        distance = 0;

                    // The rate falls linearly from 1 at the centre, with a floor of 0.2. For
                    // example, with effect range 5, distance 3 gives 0.4, and distance 4.5 gives
                    // 0.1, which is raised to 0.2.
                    float damageRate = (float)(skill.effectRangeCalcurated - distance) / skill.effectRangeCalcurated;
                    if (damageRate < 0.2f)
                        damageRate = 0.2f;
                    attacker.AttackEffect(target, skill, damageRate);
                }
            }
            else
            {
                foreach (CreatureSprite target in targets)
                {
                    attacker.AttackEffect(target, skill, 1);
                }
            }
        }
    }
    #endregion
    #region Destroy Object
    /// <summary>
    /// Runs on arrival. Specify and SpecifyRand skills hit once. Other target types sweep an area
    /// effectCount times over effectTime and then return the object to the pool.
    /// </summary>
    IEnumerator DestoryAPSWithSkill()
    {
        // Single-target skills hit at most once and return to the pool when the hit particles
        // finish.
        if (skill.targetType == SkillBase.TargetType.Specify || skill.targetType == SkillBase.TargetType.SpecifyRand)
        {
            if(specifyTarget != null)
            {
                attacker.AttackEffect(specifyTarget, skill, 1);
            }

            HitEffect();

            StartCoroutine(DestoryAPS(hitParticleSystem));
        }
        else
        {
            // A zero effectCount returns the object at once without any hit.
            if (skill.effectCount != 0)
            {
                var interval = (float)skill.effectTime / (int)skill.effectCount;
                // Interval per hit is effectTime divided by effectCount, then by cast speed; for
                // example, 3 seconds, 3 hits and cast speed 2 give 0.5.
                interval *= 1.0f / (float)attacker.creature.calAbility.GetCastSpeed();

                int effectCount = (int)skill.effectCount;

                // A zero effect time means a single hit, then the loop waits for the particles.
                if ((float)skill.effectTime == 0)
                {
                    interval = 0;
                    effectCount = 1;
                }

                for (int count = 0; count < effectCount; ++count)
                {
                    // Looping hit particles are started once; non-looping ones replay for every
                    // hit.
                    if (count == 0 || hitParticleSystem.loop == false)
                    {
                        HitEffect();
                    }

                    // HealAll and ShieldUp search the attacker's own side; HellCircle hits the
                    // specific target if there is one, otherwise enemies in range.
                    if (skill.code == "HealAll" || skill.code == "ShieldUp")
                    {
                        AttackEffect(SceneSingleton<BattleField>.Instance.FindCreaturesInArea(attacker.creature.side, true, transform.position, skill.effectRangeCalcurated));
                    }
                    else if(skill.code == "HellCircle")
                    {
                        if(specifyTarget != null)
                        {
                            AttackEffect(new List<CreatureSprite>{specifyTarget});
                        }
                        else
                        {
                            AttackEffect(SceneSingleton<BattleField>.Instance.FindCreaturesInArea(attacker.creature.enemySide, true, transform.position, skill.effectRangeCalcurated));
                        }
                    }
                    else if (skill.code == "Revive")
                    {
                        // Revive first searches the attacker's side with the false flag; if nobody
                        // is found, it falls back to enemy monsters whose hugeRate is at most 1.
                        List<CreatureSprite> targets = SceneSingleton<BattleField>.Instance.FindCreaturesInArea(attacker.creature.side, false, transform.position, skill.effectRangeCalcurated);

                        // If Target is null, Try Find on Enemy.
                        if (targets.Count > 0)
                        {
                            AttackEffect(targets);
                        }
                        else
                        {
                            List<CreatureSprite> enemyTargets = SceneSingleton<BattleField>.Instance.FindCreaturesInArea(attacker.creature.enemySide, false, transform.position, skill.effectRangeCalcurated);
                            List<CreatureSprite> eligibleTargets = new List<CreatureSprite>();

                            // You can't revive pet, awakened monster
                            foreach (CreatureSprite target in enemyTargets)
                            {
                                if (target.creature.creatureBase.classType == CreatureBase.ClassType.Monster &&
                                    target.creature.hugeRate <= 1.0f)
                                {
                                    eligibleTargets.Add(target);
                                }
                            }

                            AttackEffect(eligibleTargets);
                        }
                        
                    }
                    else
                    {
                        // All other skills hit enemies in range around the landing point.
                        AttackEffect(SceneSingleton<BattleField>.Instance.FindCreaturesInArea(attacker.creature.enemySide, true, transform.position, skill.effectRangeCalcurated));
                    }
                    
                    float previousTime = objectTime;
                    // Waits on objectTime in 0.1-second steps, so intervals follow objectSpeed and
                    // are rounded up to the step.
                    while (objectTime - previousTime < interval)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                    
                    // A zero interval ends after the first hit and leaves the return to
                    // DestoryAPS.
                    if(interval == 0)
                    {
                        StartCoroutine(DestoryAPS(hitParticleSystem));
                        yield break;
                    }
                }
                // After the last hit the object returns to the pool without waiting for the
                // particles.
                PoolingSystemExtensions.DestroyAPS(gameObject);
            }
            else
            {
                PoolingSystemExtensions.DestroyAPS(gameObject);
            }

        }
    }

    /// <summary>
    /// Polls every 0.2 seconds and returns the object once the particle system and its children are
    /// no longer alive.
    /// </summary>
    IEnumerator DestoryAPS(ParticleSystem particleSystem)
    {
        while (true)
        {
            yield return new WaitForSeconds(0.2f);

            if (particleSystem.IsAlive(true) == false)
            {
                PoolingSystemExtensions.DestroyAPS(gameObject);
                break;
            }
        }
    }
    #endregion
}
