/*
 * Spawns a pooled orb that flies to a nearby ally on the same side as a given creature and cuts
 * that ally's skill cooldown. Create places and resets the orb and can pick a target right away;
 * otherwise the first living creature whose collider touches it picks one. Update moves the orb
 * toward the target's body centre over 1.5 seconds. On arrival, PlayHit runs once: it swaps to the
 * hit particles, plays a sound, applies the cooldown cut with floating text, and returns the orb
 * to the pool once the particles end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CoolTimeBall : MonoBehaviour
{
    public ParticleSystem mainParticleSystem;

    public ParticleSystem hitParticleSystem;

    CreatureSprite targetSprite;

    Vector2 startPosition;

    float step;

    bool isHit;

    /// <summary>
    /// Init must run before TriggerTarget, because Init clears targetSprite and would wipe a target
    /// chosen earlier.
    /// </summary>
    public static CoolTimeBall Create(Vector3 dropPosition, CreatureSprite targetSprite = null)
    {
        var go = PoolingSystem.Instance.InstantiateAPS("CoolTimeBall", true);
        var ball = go.GetComponent<CoolTimeBall>();
        go.transform.SetParent(BattleField.Instance.effectTransform, false);
        go.transform.position = new Vector3(dropPosition.x, dropPosition.y, 0.0f);
        go.SetActive(true);
        ball.Init();

        if (targetSprite != null)
            ball.TriggerTarget(targetSprite);

        return ball;
    }

    void Awake()
    {
    }

    /// <summary>
    /// Resets the target and hit flag that an earlier use of this pooled object may have left set.
    /// </summary>
    void Init()
    {
        targetSprite = null;
        isHit = false;

        mainParticleSystem.Simulate(0.0f, true, true); // Prewarm 애니메이션 대체
        mainParticleSystem.Play();
    }

    /// <summary>
    /// Searches around the creature within half a ground tile's width and picks a random one,
    /// preferring creatures whose cooldown is still running.
    /// </summary>
    void TriggerTarget(CreatureSprite creatureSprite)
    {
        var allCreatureSprites = BattleField.Instance.FindCreaturesInArea(creatureSprite.creature.side, true, creatureSprite.transform.position, BattleField.Instance.groundOneSize.x / 2.0f, null);

        // 쿨타임 도는 애들한테만 날아간다.
        var coolingSprites = allCreatureSprites.FindAll(x => x.creature.remainCoolTime > 0.0f);
        // If no found creature is on cooldown, any of them can still be the target.
        if (coolingSprites.Count > 0)
            allCreatureSprites = coolingSprites;

        // With no candidates, targetSprite stays null and the orb waits for another collision.
        if (allCreatureSprites.Count > 0)
        {
            targetSprite = allCreatureSprites[UnityEngine.Random.Range(0, allCreatureSprites.Count)];

            startPosition = transform.position;
            step = 0.0f;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Only the first contact picks a target; later touches are ignored.
        if (targetSprite == null)
        {
            var creatureSprite = other.gameObject.GetComponent<CreatureSprite>();
            if (creatureSprite.creature.IsLive())
            {
                TriggerTarget(creatureSprite);
            }
        }
    }

    void Update()
    {
        if (targetSprite != null)
        {
            step += Time.deltaTime;
            // After 0.75 s, progress is 0.5 and the orb is halfway; the end point is read every frame,
            // so the orb follows a moving target.
            var progress = step / 1.5f;
            if (progress > 1.0f)
                progress = 1.0f;

            transform.position = Vector3.Lerp(startPosition, targetSprite.bodyCollider2D.bounds.center, progress);

            // isHit makes the hit start once, even though progress stays at 1 on every later frame.
            if (progress == 1.0f && isHit == false)
            {
                isHit = true;
                StartCoroutine(PlayHit());
            }
        }
    }

    IEnumerator PlayHit()
    {
        mainParticleSystem.Stop();

        hitParticleSystem.Simulate(0.0f, true, true); // Prewarm 애니메이션 대체
        hitParticleSystem.Play();

        ResourceManager.Instance.PlayBattleSound("CoolTimeBall", 1.0f);

        // The cooldown cut and text come 0.1 s after the hit effect starts.
        yield return new WaitForSeconds(0.1f);

        targetSprite.creature.ReduceSkillCoolTime(3.0f, true);
        targetSprite.creatureUI.CreateDamageText().StartAnimation(Localization.Format("쿨타임 감소"), new Color32(255, 222, 38, 255), 0.7f, 1.0f);

        // Checks every 0.1 s so the orb stays visible until the hit particles, including child
        // systems, have finished.
        while (true)
        {
            if (hitParticleSystem.IsAlive(true) == false)
            {
                gameObject.DestroyAPS();
                yield break;
            }

            yield return new WaitForSeconds(0.1f);
        }
    }
}
