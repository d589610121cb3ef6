/*
 * Creature sprite for heroes made of Puppet2D-driven sprite parts. It skins each part from the
 * hero's sprite code, shows the weapon by hand type, keeps a following pet in step with the pet
 * slot, and plays melee slash effects. LoadSprites runs on the hero's equipment-update event and
 * rebuilds the part lookups, weapons and pet each time. LateUpdate re-sorts the parts by y every
 * frame, using the orders that LoadSprites recorded, and deactivation removes the pet first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class HeroSprite : CreatureSprite
{
    public Puppet2D_GlobalControl puppetGlobal;
    public List<SpriteRenderer> spriteRenderers;
    public SpriteRenderer slashLSpriteRenderer;
    public SpriteRenderer slashRSpriteRenderer;
    public _2dxFX_Outline outlineFx;
    public Transform petTransform;
    public FollowPet followPet;
    /// <summary>
    /// Base sorting order of each entry in spriteRenderers, at the same index; filled by
    /// LoadSprites.
    /// </summary>
    public List<int> spriteRendererOrders = new List<int>();
    /// <summary>
    /// Part renderers keyed by GameObject name, used for the weapon and throw lookups.
    /// </summary>
    protected Dictionary<string, SpriteRenderer> spriteRendererDic = new Dictionary<string, SpriteRenderer>();

    protected override void InitObjects()
    {
        base.InitObjects();
    }

    public override void SetActive(Datas.Unit unit)
    {
        base.SetActive(unit);

        //남아있는 트리거들이 있으니 초기화 시켜준다
        var controller = Resources.Load<AnimatorOverrideController>("Prefabs/Hero/" + creature.creatureBase.code);
        if (controller != null)
        {
            // A fresh instance of the hero's override controller replaces the current one; if the
            // resource is missing, the old controller stays.
            animator.runtimeAnimatorController = Instantiate(controller);
        }
    }
    
    public override void SetDeactive()
    {
        // The pet is destroyed before the base deactivation runs.
        SetPet(null);
        base.SetDeactive();
    }

    protected override void OnEnable()
    {
        Datas.Player.UpdatedHeroEquipEvent += UpdatedHeroEquipEvent;
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        Datas.Player.UpdatedHeroEquipEvent -= UpdatedHeroEquipEvent;
        base.OnDisable();
    }

    void UpdatedHeroEquipEvent(Datas.Creature creature)
    {
        // Only the matching hero reloads, and the sprite code comes from this sprite's own
        // creature.
        if (creature.id == this.creature.id)
        {
            LoadSprites(this.creature.GetSpriteCode());
        }
    }

    public override void UpdateGameObject()
    {
        base.UpdateGameObject();
    }

    protected override void Update()
    {
        base.Update();
    }

    public void SetPet(Datas.Equip petEquip)
    {
        // Null removes the pet, a different equip (compared by reference) rebuilds it, and the
        // same equip keeps it.
        if (petEquip == null)
        {
            if (followPet != null)
            {
                Destroy(followPet.gameObject);
                followPet = null;
            }
        }
        else if (followPet != null)
        {
            if (followPet.petEquip != petEquip)
            {
                Destroy(followPet.gameObject);
                followPet = FollowPet.Create(this, petEquip);
            }
        }
        else
        {
            followPet = FollowPet.Create(this, petEquip);
        }
    }

    public override void Die()
    {
        base.Die();
    }

    public override void LoadSprites(string code)
    {
        // Cleared first, so reloading on every equipment change does not append duplicate orders.
        spriteRendererOrders.Clear();
        spriteRendererDic.Clear();

        for (int i=0; i<spriteRenderers.Count; ++i)
        {
            SpriteRenderer spriteRenderer = spriteRenderers[i];
            spriteRendererDic[spriteRenderer.gameObject.name] = spriteRenderer;
            spriteRendererOrders.Add(spriteRenderer.sortingOrder);
        }

        var resourceManager = SceneSingleton<ResourceManager>.Instance;
        foreach (var pair in spriteRendererDic)
        {
            // Slash and weapon parts are skipped here: slash sprites are set by StartSlash and
            // weapons are set below.
            if (pair.Key.StartsWith("Slash"))
                continue;
            if (pair.Key.StartsWith("Weapon"))
                continue;
            pair.Value.sprite = resourceManager.GetHeroSprite(code, pair.Key);
        }

        Datas.Equip equip = creature.equipDictionarys[Datas.EquipBase.Type.Wpn];
        Datas.EquipBase wpnEquipBase = null;
        // With no weapon equipped, the creature base's default weapon is shown.
        if (equip != null)
            wpnEquipBase = equip.equipBase;
        else
            wpnEquipBase = Datas.EquipBase.FindDefaultBase(Datas.EquipBase.Type.Wpn, creature.creatureBase);

        // Both hands show the same weapon sprite, and a hand the hero type does not use gets null:
        // right-handed types fill only WeaponR, left-handed only WeaponL.
        if (creature.creatureBase.handType == Datas.CreatureBase.HandType.Both || creature.creatureBase.handType == Datas.CreatureBase.HandType.Right)
            spriteRendererDic["WeaponR"].sprite = SceneSingleton<ResourceManager>.Instance.GetEquipSprite(wpnEquipBase);
        else
            spriteRendererDic["WeaponR"].sprite = null;

        if (creature.creatureBase.handType == Datas.CreatureBase.HandType.Both || creature.creatureBase.handType == Datas.CreatureBase.HandType.Left)
            spriteRendererDic["WeaponL"].sprite = SceneSingleton<ResourceManager>.Instance.GetEquipSprite(wpnEquipBase);
        else
            spriteRendererDic["WeaponL"].sprite = null;

        if (spriteRendererDic["WeaponR"].sprite != null)
        {
            // Throw copies only the right weapon; when WeaponR is empty, Throw keeps the sprite it
            // already had.
            spriteRendererDic["Throw"].sprite = spriteRendererDic["WeaponR"].sprite;
        }

        // May be null, which removes an existing pet.
        SetPet(creature.equipDictionarys[Datas.EquipBase.Type.Pet]);
    }

    public override void SetBodyColor(Color color)
    {
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            spriteRenderer.color = color;
        }
    }

    public override Color GetBodyColor()
    {
        return spriteRenderers[0].color;
    }

    public override Sprite GetThrowSprite()
    {
        return spriteRendererDic["Throw"].sprite;
    }

    public override Transform GetThrowTransform()
    {
        return spriteRendererDic["Throw"].transform;
    }

    protected override void UpdateFlip()
    {
        puppetGlobal.flip = isFlip;
        base.UpdateFlip();
    }

    public override Vector2 GetWorldSize()
    {
        return new Vector2(0.9f, 1.1f) * (float)creature.hugeRate;
    }

    IEnumerator StartSlash(SpriteRenderer spriteRenderer, float duration)
    {
        // The sound name joins the weapon group and "Melee"; for example, a group named Sword
        // gives "SwordMelee".
        SceneSingleton<ResourceManager>.Instance.PlayBattleSound(string.Format("{0}Melee", creature.currentWpnEquipBase.group), 1);
        var groupName = creature.currentWpnEquipBase.group.ToString();
        var slashSprites = SceneSingleton<ResourceManager>.Instance.GetSlashSpriteList(groupName);
        spriteRenderer.enabled = true;
        var rangeRatio = creature.currentWpnEquipBase.GetMeleeRangeRatio();
        spriteRenderer.transform.localScale = new Vector2(rangeRatio, rangeRatio);
        // The slash is sorted by the lower of the hero's y and its target's y.
        var orderY = transform.position.y;
        if (targetEnemy != null)
        {
            if(orderY > targetEnemy.transform.position.y)
            {
                orderY = targetEnemy.transform.position.y;
            }
        }
        spriteRenderer.sortingOrder = SceneSingleton<BattleField>.Instance.GetSortingOrder(orderY, 1);
        foreach (var sprite in slashSprites)
        {
            spriteRenderer.sprite = sprite;
            // The frames share the duration evenly and are stretched by animator speed: 0.3 s over
            // 6 frames at speed 1.5 gives about 0.033 s each. An empty list ends at once with the
            // renderer hidden.
            yield return new WaitForSeconds(duration / slashSprites.Count * (1f / animatorSpeed));
        }
        spriteRenderer.enabled = false;
    }

    public void SlashREvent(float duration)
    {
        StartCoroutine (StartSlash(slashRSpriteRenderer, duration));
    }

    public void SlashLEvent(float duration)
    {
        StartCoroutine(StartSlash(slashLSpriteRenderer, duration));
    }

    public override void SetDefaultSkillColor(Color color)
    {
        base.SetDefaultSkillColor(color);
        // The slash effects also take the skill colour.
        slashRSpriteRenderer.color = color;
        slashLSpriteRenderer.color = color;
    }

    public override void InitColor()
    {
        base.InitColor();
        // Left-side heroes that are not on the enemy side get a white skill colour and no outline;
        // every other hero gets red with the outline.
        if (creature.side == Datas.Creature.Side.Left && creature.side != creature.enemySide)
        {
            SetDefaultSkillColor(Color.white);
            outlineFx.enabled = false;
        }
        else
        {
            SetDefaultSkillColor(Color.red);
            outlineFx.enabled = true;
        }
    }

    public virtual void LateUpdate()
    {
        // Parts keep their recorded relative order on top of the depth for the hero's y row.
        int depth = SceneSingleton<BattleField>.Instance.GetSortingOrder(transform.position.y, 0) + 1;
        for (int i=0; i<spriteRenderers.Count; ++i)
        {
            spriteRenderers[i].sortingOrder = spriteRendererOrders[i] + depth;
        }
    }
}
