/*
 * Creature sprite for a boss built from Anima2D sprite meshes. It stays hidden until the camera
 * has scrolled far enough, then plays its appearing animation. SetActive reloads the animator
 * controller and starts the wait. LoadSprites indexes the mesh parts by name and records their
 * base sorting orders, which LateUpdate and the throw getters rely on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HellGateKeeperSprite : CreatureSprite
{
    public List<Anima2D.SpriteMeshInstance> spriteRenderers;
    public List<int> spriteRendererOrders = new List<int>();
    protected Dictionary<string, Anima2D.SpriteMeshInstance> spriteRendererDic = new Dictionary<string, Anima2D.SpriteMeshInstance>();

    protected override void InitObjects()
    {
        base.InitObjects();
    }

    public override void InitColor()
    {
        base.InitColor();
        // The skill colour is red whatever side the boss is on.
        SetDefaultSkillColor(Color.red);
    }

    public override void SetActive(Datas.Unit unit)
    {
        base.SetActive(unit);

        //남은 몬스터인데 갑옷기사는 바뀌었으니 다시 넣어준다
        var controller = Resources.Load<AnimatorOverrideController>("Prefabs/" + creature.creatureBase.code + "/" + creature.creatureBase.code);
        if (controller != null)
        {
            // A fresh instance of the override controller replaces the current one; when the
            // resource is missing, the current controller is kept.
            animator.runtimeAnimatorController = Instantiate(controller);
        }

        StartCoroutine(StartCreate());
    }

    IEnumerator StartCreate()
    {
        // Status is None while waiting, and a clear colour hides both the body and the shadow.
        creature.status = Datas.Creature.Status.None;
        SetDefaultColor(Color.clear);
        shadowSpriteRenderer.color = Color.clear;
        while (true)
        {
            yield return null;

            var cameraPositionX = Camera.main.transform.position.x;
            // Checked once per frame: with a ground width of 50, the boss appears once the camera
            // passes x 20.
            if (cameraPositionX > SceneSingleton<BattleField>.Instance.groundFullSize.x * 0.4f)
            {
                animator.SetTrigger("Create");
                SetDefaultColor(Color.white);
                shadowSpriteRenderer.color = Color.white;
                break;
            }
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
        // Both collections are rebuilt from spriteRenderers, so repeated calls add no duplicates;
        // the code argument is not used here.
        spriteRendererOrders.Clear();
        spriteRendererDic.Clear();

        for (int i = 0; i < spriteRenderers.Count; ++i)
        {
            Anima2D.SpriteMeshInstance sprite = spriteRenderers[i];
            spriteRendererDic[sprite.gameObject.name] = sprite;
            spriteRendererOrders.Add(sprite.sortingOrder);
        }
    }

    public override void SetBodyColor(Color color)
    {
        foreach (Anima2D.SpriteMeshInstance sprite in spriteRenderers)
        {
            sprite.color = color;
        }
    }

    public override Color GetBodyColor()
    {
        return spriteRenderers[0].color;
    }

    protected override void UpdateFlip()
    {
        // Mirrors only the body on x, keeping its size, before the base flip runs.
        bodyTransform.localScale = new Vector3((isFlip ? -1 : 1) * Mathf.Abs(bodyTransform.localScale.x), bodyTransform.localScale.y, bodyTransform.localScale.z);
        base.UpdateFlip();
    }

    public override Sprite GetThrowSprite()
    {
        // Needs a mesh child named "Throw"; without one, the lookup throws KeyNotFoundException.
        return spriteRendererDic["Throw"].spriteMesh.sprite;
    }

    public override Transform GetThrowTransform()
    {
        return spriteRendererDic["Throw"].transform;
    }

    public override Vector2 GetWorldSize()
    {
        // 1.5 by 3 world units scaled by hugeRate, so a rate of 2 gives 3 by 6.
        return new Vector2(1.5f, 3f) * (float)creature.hugeRate;
    }

    public override void Die()
    {
        base.Die();
    }

    public virtual void LateUpdate()
    {
        // Each part keeps its recorded relative order on top of the depth for its y row.
        int depth = SceneSingleton<BattleField>.Instance.GetSortingOrder(transform.position.y, 0) + 1;
        for (int i = 0; i < spriteRenderers.Count; ++i)
        {
            spriteRenderers[i].sortingOrder = spriteRendererOrders[i] + depth;
        }
    }
}
