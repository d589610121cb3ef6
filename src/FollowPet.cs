/*
 * Shows a hero's equipped pet as a decorative sprite that floats above the hero, follows it, and
 * fades out or in when the hero dies or revives. Create switches off the pet prefab's battle parts
 * and links it to the hero. Awake records the base sorting orders and starts a fade-in. LateUpdate
 * then moves the pet with SmoothDamp and re-sorts its parts by depth. Cast plays a trigger and a
 * colour flash when a pet ability fires.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FollowPet : MonoBehaviour {

    public Animator animator { get; private set; }

    public ParticleSystem mainParticleSystem;
    public List<Anima2D.SpriteMeshInstance> spriteRenderers;

    HeroSprite heroSprite;
    public Datas.Equip petEquip;
    /// <summary>
    /// Base sorting order of each entry in spriteRenderers, at the same index; LateUpdate adds the
    /// depth to these values.
    /// </summary>
    public List<int> spriteRendererOrders = new List<int>();

    Vector3 velocity = Vector3.zero;
    float flyHeight = 1.5f;

    Coroutine fadeCoroutine = null;

    public static FollowPet Create(HeroSprite heroSprite, Datas.Equip petEquip)
    {
        // The prefab path is built from the pet equip's pet code.
        GameObject origin = Resources.Load<GameObject>("Prefabs/Pet/" + petEquip.equipBase.GetPetCode());
        GameObject newGameObject = Instantiate(origin);
        FollowPet followPet = newGameObject.GetComponent<FollowPet>();
        followPet.enabled = true;
        // The battle-pet parts are switched off: no PetSprite logic, no collisions, no physics
        // movement and no shadow.
        newGameObject.GetComponent<PetSprite>().enabled = false;
        newGameObject.GetComponent<Collider2D>().enabled = false;
        newGameObject.GetComponent<Rigidbody2D>().isKinematic = true;
        newGameObject.transform.Find("Shadow").gameObject.SetActive(false);
        
        if (heroSprite.creature.side == Datas.Creature.Side.Left)
            newGameObject.transform.SetParent(SceneSingleton<BattleField>.Instance.leftSideTransform, true);
        else
            newGameObject.transform.SetParent(SceneSingleton<BattleField>.Instance.rightSideTransform, true);
        
        // A zero position marks the pet as not yet placed, so the first UpdatePosition snaps it
        // onto the hero instead of gliding in from the origin.
        newGameObject.transform.position = Vector3.zero;
        newGameObject.transform.localScale = heroSprite.petTransform.lossyScale;
        newGameObject.SetActive(true);

        followPet.heroSprite = heroSprite;
        // Read from the hero creature's Pet slot; HeroSprite.SetPet compares this reference to
        // decide whether to rebuild the pet.
        followPet.petEquip = heroSprite.creature.equipDictionarys[Datas.EquipBase.Type.Pet];

        return followPet;
    }

    void Awake()
    {
        animator = GetComponent<Animator>();

        spriteRenderers = new List<Anima2D.SpriteMeshInstance>(GetComponentsInChildren<Anima2D.SpriteMeshInstance>(true));
        spriteRendererOrders.Clear();
        for (int i=0; i<spriteRenderers.Count; ++i)
        {
            Anima2D.SpriteMeshInstance sprite = spriteRenderers[i];
            spriteRendererOrders.Add(sprite.sortingOrder);
        }

        foreach (Anima2D.SpriteMeshInstance sprite in spriteRenderers)
        {
            // Every part starts transparent, so the pet fades in from alpha 0.
            sprite.color = new Color(1f, 1f, 1f, 0f);
        }

        fadeCoroutine = StartCoroutine(StartFade(true));
    }

    void OnEnable()
    {
        Datas.Player.DieOrLiveCreatureEvent += DieOrLiveCreatureEvent;
    }

    void OnDisable()
    {
        Datas.Player.DieOrLiveCreatureEvent -= DieOrLiveCreatureEvent;
    }

    void DieOrLiveCreatureEvent(CreatureSprite sprite)
    {
        if (sprite == heroSprite)
        {
            // Stops any running fade, so two coroutines never push alpha in opposite directions.
            if (fadeCoroutine != null)
                StopCoroutine(fadeCoroutine);
            fadeCoroutine = StartCoroutine(StartFade(sprite.creature.IsLive()));
        }
    }

    public void Cast()
    {
        animator.SetTrigger("Cast");
        StartCoroutine(StartCast());
    }

    IEnumerator StartCast()
    {
        for (int i = 0; i < 6; ++i)
        {
            yield return new WaitForSeconds(0.15f);
            var color = Color.white;
            // Even passes are yellow and odd passes white, so six passes 0.15 s apart flash three
            // times over 0.9 s and end on white.
            if (i % 2 == 0)
                color = Color.yellow;
            foreach (Anima2D.SpriteMeshInstance sprite in spriteRenderers)
            {
                sprite.color = color;
            }
        }
    }

    IEnumerator StartFade(bool isFadeIn)
    {
        // Alpha changes by 0.08 every 0.05 s, so from 0 it passes 1 after 13 steps, about 0.65 s.
        // The loop ends as soon as alpha reaches or passes 0 or 1.
        float step = 0.08f;
        if (isFadeIn == false)
            step *= -1;
        Color color = spriteRenderers[0].color;
        while (true)
        {
            yield return new WaitForSeconds(0.05f);
            
            color.a += step;
            foreach (Anima2D.SpriteMeshInstance sprite in spriteRenderers)
            {
                sprite.color = color;
            }

            if (color.a <= 0 || color.a >= 1f)
                break;
        }
    }

    void UpdatePosition()
    {
        if (heroSprite != null)
        {
            Vector3 targetPosition = heroSprite.petTransform.position;
            // The pet flies 1.5 units above the hero's pet anchor.
            targetPosition.y += flyHeight;
            if (transform.position == Vector3.zero)
            {
                transform.position = targetPosition;
                transform.localScale = heroSprite.petTransform.lossyScale;
            }
            // The smoothing time shrinks as speed grows: an objectSpeed of 2 and a move speed of
            // 1.5 give 1/3 s.
            float step = 1f / (SceneSingleton<BattleField>.Instance.objectSpeed * heroSprite.currentMoveSpeed);

            transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, step);

            float scaleX = Mathf.Abs(transform.localScale.x);
            // The pet is mirrored on x while it is to the right of its target; the scale's size
            // stays the same.
            if (transform.position.x > targetPosition.x)
                scaleX *= -1;
            transform.localScale = new Vector3(scaleX, transform.localScale.y, transform.localScale.z);
        }
    }

    void LateUpdate()
    {
        UpdatePosition();
        // The pet is sorted by its ground row, with the flight height removed, and placed one
        // above that row's base order.
        int depth = SceneSingleton<BattleField>.Instance.GetSortingOrder(transform.position.y - flyHeight, 0) + 1;
        for (int i = 0; i < spriteRenderers.Count; ++i)
        {
            spriteRenderers[i].sortingOrder = spriteRendererOrders[i] + depth;
        }
    }
}
