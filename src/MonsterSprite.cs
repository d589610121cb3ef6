/*
 * Drives the on-screen side of a monster on top of CreatureSprite. On activation it may swap in a
 * skill-specific animator and toggles colour effects. LoadSprites indexes the child
 * SpriteRenderers by GameObject name and records their base sorting orders, and LateUpdate re-adds
 * a depth offset from the BattleField to those orders every frame. The name index serves the throw
 * and size queries, and the recorded orders pair with spriteRenderers by position, so LoadSprites
 * must run before LateUpdate relies on them. Die counts boss kills for the daily quest and, in
 * fellowship stages, drops gold and an equipment roll for unowned non-boss monsters before handing
 * on to the base.
 */
using Datas;
using System.Collections.Generic;
using UnityEngine;

public class MonsterSprite : CreatureSprite
{
#region Sprite Renderer
    /// <summary>
    /// Parts that make up the monster body; index 0 also supplies GetBodyColor.
    /// </summary>
    public List<SpriteRenderer> spriteRenderers;
    public List<_2dxFX_ColorChange> colorFxs;
    /// <summary>
    /// Base sorting order of each renderer, at the same index as in spriteRenderers, captured in
    /// LoadSprites; LateUpdate adds its offset to these stored values, so the offset never
    /// accumulates from frame to frame.
    /// </summary>
    public List<int> spriteRendererOrders = new List<int>();
    /// <summary>
    /// Renderers keyed by GameObject name; a later renderer with a duplicate name overwrites the
    /// earlier entry.
    /// </summary>
    protected Dictionary<string, SpriteRenderer> spriteRendererDic = new Dictionary<string, SpriteRenderer>();
    #endregion
    #region Override MonoBehaviour
    protected override void InitObjects()
    {
        base.InitObjects();

    }
    #endregion
    #region Override CreatureSprite
    public override void SetActive(Unit unit)
    {
        base.SetActive(unit);

        // Set Monster's Skill Animator Controller
        if (creature.activeSkill.attackType != SkillBase.AttackType.Melee)
        {
            // Non-melee skills look up an override controller named after the skill's resource
            // code; if the resource is missing, the current controller stays as it is.
            AnimatorOverrideController animatorOverrideController = Resources.Load<AnimatorOverrideController>("Prefabs/Monster/" + (string)creature.activeSkill.rsCode);
            if (animatorOverrideController != null)
            {
                // Instantiate gives this monster its own copy instead of assigning the loaded
                // asset itself.
                animator.runtimeAnimatorController = Instantiate(animatorOverrideController);
            }
        }

        for (int i = 0; i < colorFxs.Count; ++i)
        {
            // The colour effects are on only when the creature base's appear value, cast to int,
            // is above 1150: 1151 enables them and 1150 disables them.
            colorFxs[i].enabled = ((int)creature.creatureBase.appear > 1150) ? true : false;
        }
    }

    public override void SetDeactive()
    {
        base.SetDeactive();
    }

    public override void UpdateGameObject()
    {
        base.UpdateGameObject();
    }

    protected override void Update()
    {
        // Skips the base update while no creature is assigned.
        if (creature == null)
            return;

        base.Update();
    }

    public override void LoadSprites(string code)
    {
        // Both caches are cleared first, so calling this again rebuilds them instead of appending
        // duplicate orders.
        spriteRendererOrders.Clear();
        spriteRendererDic.Clear();
        for (int i = 0; i < spriteRenderers.Count; ++i)
        {
            SpriteRenderer spriteRenderer = spriteRenderers[i];
            spriteRendererDic[spriteRenderer.gameObject.name] = spriteRenderer;
            spriteRendererOrders.Add(spriteRenderer.sortingOrder);
        }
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
        // Reads only the first part, relying on SetBodyColor to keep all parts the same colour; an
        // empty list makes this index throw.
        return spriteRenderers[0].color;
    }

    protected override void UpdateFlip()
    {
        // Sets only the sign of the x scale and keeps its magnitude, so repeated calls with the
        // same isFlip give the same result.
        bodyTransform.localScale = new Vector3((isFlip ? -1 : 1) * Mathf.Abs(bodyTransform.localScale.x), bodyTransform.localScale.y, bodyTransform.localScale.z);
        base.UpdateFlip();
    }

    public override Sprite GetThrowSprite()
    {
        // Needs a renderer whose GameObject is named Throw to have been indexed by LoadSprites;
        // otherwise the dictionary indexer throws KeyNotFoundException.
        return spriteRendererDic["Throw"].sprite;
    }

    public override Transform GetThrowTransform()
    {
        return spriteRendererDic["Throw"].transform;
    }

    public override Vector2 GetWorldSize()
    {
        // The Idle1 part is the size reference, so it must be in the name index.
        SpriteRenderer spriteRenderer = spriteRendererDic["Idle1"];

        // Caculate world size of monster area
        // Size : size of texture included padding, textureRect.size : size of texture without padding
        // We need to get ratio between textureRect.size and size.
        Rect textureRect = spriteRenderer.sprite.textureRect;
        Vector4 padding = UnityEngine.Sprites.DataUtility.GetPadding(spriteRenderer.sprite);
        // Full sprite size in pixels: the trimmed rect plus the left and right (x, z) and bottom
        // and top (y, w) padding.
        Vector2 totalSize = new Vector2(padding.x + padding.z + textureRect.width, padding.y + padding.w + textureRect.height);

        Vector3 worldSize = spriteRenderer.sprite.bounds.size;
        // Adjust world size with texture size ratio
        worldSize.x *= textureRect.size.x / totalSize.x;
        // For example, a 100-pixel-wide trimmed rect with 25 pixels of padding on each side gives
        // 100/150, so a bounds width of 3 units becomes 2 units.
        worldSize.y *= textureRect.size.y / totalSize.y;

        // Adjust world size with transform scale
        worldSize.x *= Mathf.Abs(spriteRenderer.transform.lossyScale.x);
        // The absolute lossy scale keeps the size positive when the body is mirrored by a negative
        // x scale.
        worldSize.y *= Mathf.Abs(spriteRenderer.transform.lossyScale.y);

        return worldSize;
    }

    // Die and Drop Treasure
    public override void Die()
    {
        // Boss kills count toward the daily quest in every stage type, not only fellowship stages.
        if (SceneSingleton<BattleField>.Instance.IsKingBoss(this))
        {
            Player.main.AddQuestValue("QuestDayKillBoss", 1);
        }

        Stage stageInfo = SceneSingleton<BattleField>.Instance.stageInfo;

        if (stageInfo.IsFellowshipStage())
        {
            // If monster is mini boss
            if (SceneSingleton<BattleField>.Instance.IsKingBoss(this))
            {
                // Only mini-boss stages record the last mini-boss code; a boss killed in a
                // fellowship stage drops no gold or equipment here.
                if (stageInfo.stageType == Stage.StageType.MiniBoss)
                    Player.main.lastMiniBossCode = creature.creatureBase.code;
            }
            else
            {
                // If monster is not owned by a clone ( Soulmate, Pet.. )
                if (owner == null)
                {
                    // Drop Gold
                    double goldValue = UpgradeBase.GetBase("MonsterGoldDrop").GetValue(creature.level);
                    // Integer Random.Range excludes the maximum, so there are 2 to 4 stacks.
                    int goldStack = Random.Range(2, 5);
                    // Each stack is worth a third of the base value. For example, a base of 300
                    // drops 200 with 2 stacks, 300 with 3 and 400 with 4.
                    goldValue = goldValue / 3 * goldStack;
                    SceneSingleton<BattleField>.Instance.DropTreasure(new Jewel(Jewel.Type.Gold, goldValue), goldStack, bodyCollider2D.bounds.center, transform.position.y, false);

                    // Drop Equip!
                    double dropRate = UpgradeBase.GetBase("EquipDropRate").GetCustomValue(-1);
                    // One equipment roll is dropped at the same point, with the drop rate and the
                    // monster level; the tier string is Nor_ followed by the level, for example
                    // Nor_12.
                    SceneSingleton<BattleField>.Instance.DropTreasure(new EquipDice(EquipDice.Type.Random, 0, (float)dropRate, creature.level, "Nor_" + creature.level, true), 1, bodyCollider2D.bounds.center, transform.position.y, true);
                }
            }
        }

        // Base death handling runs after the rewards for every monster.
        base.Die();
    }
    #endregion

    #region MonoBehaviour Function
    public virtual void LateUpdate()
    {
        // Caculate sorting order
        int additionalSortingOrder = SceneSingleton<BattleField>.Instance.GetSortingOrder(transform.position.y, 0) + 1;

        // The offset is the BattleField order for this y plus one, and each part keeps its
        // relative order. For example, base orders 0 and 2 with an offset of 51 become 51 and 53.
        for (int i = 0; i < spriteRenderers.Count; ++i)
        {
            spriteRenderers[i].sortingOrder = spriteRendererOrders[i] + additionalSortingOrder;
        }
    }
    #endregion
}
