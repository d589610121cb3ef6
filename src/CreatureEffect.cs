/*
 * Plays a pooled particle effect on a creature. The effect is sized to the creature's world height
 * and can be tinted. Awake caches every child particle system and renderer, along with each
 * system's original start colour. Create positions the effect and passes the creature to
 * StartEffect, which sizes, tints and starts it and begins polling. Each frame, Update copies the
 * creature's draw order to all renderers. The polling returns the object to the pool once its
 * particles end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreatureEffect : MonoBehaviour
{
    ParticleSystem effectParticleSystem;

    List<ParticleSystem> allParticleSystems;

    List<ParticleSystemRenderer> allParticleSystemRenderers;

    List<Color> allParticleSystemColors;

    CreatureSprite creatureSprite;

    bool isInit;

    /// <summary>
    /// Last scale applied to the start sizes; it persists across pool reuses, so the next use can
    /// rescale relative to it.
    /// </summary>
    float currentScale = 1.0f;

    public static CreatureEffect Create(CreatureSprite creatureSprite, Transform parent, Vector3 position, Color color, string pooledName)
    {
        var go = PoolingSystem.Instance.InstantiateAPS(pooledName, true);
        go.transform.SetParent(parent, false);
        go.transform.position = position;
        go.SetActive(true);

        var creatureEffect = go.GetComponent<CreatureEffect>();
        creatureEffect.creatureSprite = creatureSprite;
        creatureEffect.StartEffect(creatureSprite.GetWorldSize().y, color);
        return creatureEffect;
    }

    void Awake()
    {
        effectParticleSystem = GetComponent<ParticleSystem>();
        allParticleSystems = new List<ParticleSystem>(transform.GetComponentsInChildren<ParticleSystem>(true));
        allParticleSystemRenderers = new List<ParticleSystemRenderer>(transform.GetComponentsInChildren<ParticleSystemRenderer>(true));

        // Original start colours are kept by index, which lets a white tint restore them on a
        // reused effect.
        allParticleSystemColors = new List<Color>();
        foreach (var particleSystem in allParticleSystems)
            allParticleSystemColors.Add(particleSystem.startColor);
    }

    void StartEffect(float scale, Color color)
    {
        // Start sizes are multiplied in place, so only the change is applied. For example, with
        // currentScale 2 and a new scale 3, sizes are multiplied by 1.5, giving three times the
        // original.
        var effectiveScale = scale / currentScale;
        for (var i = 0; i < allParticleSystems.Count; i++)
        {
            var particleSystem = allParticleSystems[i];
            if (color == Color.white)
                particleSystem.startColor = allParticleSystemColors[i];
            else
                particleSystem.startColor = color;

            particleSystem.startSize *= effectiveScale;
        }

        currentScale = scale;

        // Clears particles left over from an earlier use before restarting.
        effectParticleSystem.Clear();
        effectParticleSystem.Simulate(0.0f, true, true); // Prewarm 애니메이션 대체
        effectParticleSystem.Play();

        StartCoroutine(DestoryAPS(effectParticleSystem));

        isInit = true;
    }

    /// <summary>
    /// isInit is cleared first so Update stops writing sorting orders once the effect is pooled; it
    /// is then reparented back under the shared effect transform.
    /// </summary>
    public void StopAndDestroy()
    {
        isInit = false;
        gameObject.DestroyAPS();
        transform.SetParent(BattleField.Instance.effectTransform, false);
    }

    void Update()
    {
        if (isInit == false)
            return;

        // The draw order comes from the creature's current y each frame, so the effect layers with
        // the creature as it moves.
        var sortingOrder = BattleField.Instance.GetSortingOrder(creatureSprite.transform.position.y, 1);
        for (var i = 0; i < allParticleSystemRenderers.Count; i++)
        {
            var particleSystemRenderer = allParticleSystemRenderers[i];
            particleSystemRenderer.sortingOrder = sortingOrder;
        }
    }

    IEnumerator DestoryAPS(ParticleSystem particleSystem)
    {
        while (true)
        {
            // Polls every 0.2 s until the particle systems, including children, have no live
            // particles.
            yield return new WaitForSeconds(2.0f / 10.0f);

            if (particleSystem.IsAlive(true) == false)
            {
                StopAndDestroy();
                yield break;
            }
        }
    }
}
