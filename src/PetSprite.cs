/*
 * Renders a pet made of Anima2D SpriteMeshInstance parts, in the same way as the monster sprite.
 * SetActive gathers every mesh part under the object and finds the Shadow and Body children before
 * calling the base activation, then loads a pet animator override by creature code. LoadSprites
 * indexes the gathered parts by name and records their base sorting orders, which LateUpdate
 * offsets by BattleField depth every frame. World size is a unit square scaled by hugeRate instead
 * of being measured from sprites, and Die only updates the boss quest before the base takes over.
 */
using Datas;
using Anima2D;
using System.Collections.Generic;
using UnityEngine;

public class PetSprite : CreatureSprite
{
#region Sprite Renderer
    public List<SpriteMeshInstance> spriteRenderers;
    public List<int> spriteRendererOrders = new List<int>();
    protected Dictionary<string, SpriteMeshInstance> spriteRendererDic = new Dictionary<string, SpriteMeshInstance>();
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
        // Turns off the FollowPet component on each activation; nothing in this class turns it
        // back on.
        GetComponent<FollowPet>().enabled = false;

        // The list is rebuilt on every activation, and the true argument includes inactive
        // children, so hidden parts are still coloured and sorted.
        spriteRenderers = new List<SpriteMeshInstance>(GetComponentsInChildren<SpriteMeshInstance>(true));

        // Shadow and Body must be direct children. Find returns null when Shadow is missing, and
        // GetComponent then throws.
        shadowSpriteRenderer = transform.Find("Shadow").GetComponent<SpriteRenderer>();
        bodyTransform = transform.Find("Body");
        
        base.SetActive(unit);

        // Unlike monsters, pets choose their override by creature code whatever the attack type;
        // without a resource the controller stays unchanged.
        AnimatorOverrideController animatorOverrideController = Resources.Load<AnimatorOverrideController>("Prefabs/Pet/" + (string)creature.creatureBase.code);
        if (animatorOverrideController != null)
        {
            animator.runtimeAnimatorController = Instantiate(animatorOverrideController);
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
        base.Update();
    }

    public override void LoadSprites(string code)
    {
        // Cleared first so that repeated loads rebuild the caches instead of appending to them.
        spriteRendererOrders.Clear();
        spriteRendererDic.Clear();
        for (int i = 0; i < spriteRenderers.Count; ++i)
        {
            SpriteMeshInstance spriteRenderer = spriteRenderers[i];
            spriteRendererDic[spriteRenderer.gameObject.name] = spriteRenderer;
            spriteRendererOrders.Add(spriteRenderer.sortingOrder);
        }
    }

    public override void SetBodyColor(Color color)
    {
        foreach (SpriteMeshInstance spriteRenderer in spriteRenderers)
        {
            spriteRenderer.color = color;
        }
    }

    public override Color GetBodyColor()
    {
        // Reads only the first mesh part, relying on SetBodyColor to keep every part the same
        // colour.
        return spriteRenderers[0].color;
    }

    protected override void UpdateFlip()
    {
        bodyTransform.localScale = new Vector3((isFlip ? -1 : 1) * Mathf.Abs(bodyTransform.localScale.x), bodyTransform.localScale.y, bodyTransform.localScale.z);
        base.UpdateFlip();
    }

    public override Sprite GetThrowSprite()
    {
        // A Throw part with no mesh gives null instead of throwing; the Throw key itself must
        // still exist.
        SpriteMesh spriteMesh = spriteRendererDic["Throw"].spriteMesh;
        if (spriteMesh != null)
        {
            return spriteMesh.sprite;
        }

        return null;
    }

    public override Transform GetThrowTransform()
    {
        return spriteRendererDic["Throw"].transform;
    }

    public override Vector2 GetWorldSize()
    {
        // For example, hugeRate 1.5 gives a size of 1.5 by 1.5.
        return new Vector2(1, 1) * creature.hugeRate;
    }

    public override void Die()
    {
        // Boss pets count toward the daily kill quest but drop no treasure.
        if (SceneSingleton<BattleField>.Instance.IsKingBoss(this))
        {
            Player.main.AddQuestValue("QuestDayKillBoss", 1);
        }

        base.Die();
    }
    #endregion

    #region MonoBehaviour Function
    public virtual void LateUpdate()
    {
        // Caculate sorting order
        int additionalSortingOrder = SceneSingleton<BattleField>.Instance.GetSortingOrder(transform.position.y, 0) + 1;

        // Each part keeps its relative order above the depth offset; for example, base orders 0
        // and 3 with an offset of 20 become 20 and 23.
        for (int i = 0; i < spriteRenderers.Count; ++i)
        {
            spriteRenderers[i].sortingOrder = spriteRendererOrders[i] + additionalSortingOrder;
        }
    }
    #endregion
}
