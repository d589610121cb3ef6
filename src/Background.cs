/*
 * Places the top and bottom blocks at ±groundHeight/2 and sizes their colliders to the backdrop
 * row. It then picks one backdrop image from the stage type or level and lays every renderer end
 * to end with it.
 */
using System.Collections.Generic;
using UnityEngine;
using Datas;

public class Background : MonoBehaviour
{
    public List<SpriteRenderer> backSpriteRenderers;
    public GameObject topBlock;
    public GameObject bottomBlock;

    void Start() { }

    public void UpdateBackground(Stage stage, float groundHeight)
    {
        topBlock.transform.localPosition = new Vector3(topBlock.transform.localPosition.x, groundHeight / 2f, topBlock.transform.localPosition.z);
        bottomBlock.transform.localPosition = new Vector3(bottomBlock.transform.localPosition.x, -groundHeight / 2f, bottomBlock.transform.localPosition.z);

        var topCollider = topBlock.GetComponent<BoxCollider2D>();
            // The width is three backdrop widths plus 4. With a sprite width of 10, the size is
            // 34, the offset is 15, and the collider spans -2 to 32.
            topCollider.size = new Vector2(backSpriteRenderers[0].sprite.bounds.size.x * 3f + 4f, topCollider.size.y);
            topCollider.offset = new Vector2(topCollider.size.x / 2f - 2f, topCollider.offset.y);

        var bottomCollider = bottomBlock.GetComponent<BoxCollider2D>();
            bottomCollider.size = topCollider.size;
            bottomCollider.offset = new Vector2(topCollider.offset.x, bottomCollider.offset.y);

        // Sky stages alternate, with Engel on even floors and Devil on odd ones. Other stages move
        // to the next of the five enum entries from Field every ten levels. Levels 1–10 give
        // Field, level 25 gives Jungle, and level 51 wraps back to Field. This depends on the enum
        // order from Field onward.
        BgName nextBG;
        if (stage.stageType == Stage.StageType.StageBoss)
            nextBG = BgName.UnderWorld;
        else if (stage.stageType == Stage.StageType.TreasureDungeon)
            nextBG = BgName.Cave;
            else if (stage.stageType == Stage.StageType.PetDungeon)
                nextBG = BgName.SecretForest;
            else if (stage.stageType == Stage.StageType.WeekDungeon)
                nextBG = BgName.UnderWorld;
            else if (stage.stageType == Stage.StageType.PvP)
                nextBG = BgName.Colosseum;
            else if (stage.stageType == Stage.StageType.Sky)
                nextBG = (stage.playerRank.floor % 2 == 0) ? BgName.Engel : BgName.Devil;
            else if (stage.stageType == Stage.StageType.WorldBoss)
                nextBG = BgName.HellGate;
            else
                nextBG = (BgName)(((stage.level - 1) / 10) % 5 + (int)BgName.Field);

        Vector3 nextPosition = backSpriteRenderers[0].transform.localPosition;
        // The row sits 0.2 below the top block and starts at the first renderer's x.
        nextPosition.y = topBlock.transform.localPosition.y - 0.2f;

        foreach (var backSpriteRenderer in backSpriteRenderers)
        {
            backSpriteRenderer.sprite = Resources.Load<Sprite>("Images/Background/" + nextBG.ToString());
            backSpriteRenderer.transform.localPosition = nextPosition;
            // Each renderer starts where the previous sprite ends, so the row has no gaps.
            nextPosition = new Vector3(nextPosition.x + backSpriteRenderer.sprite.bounds.size.x, nextPosition.y, nextPosition.z);
        }
    }

    void Update() { }

    public enum BgName
    {
        HellGate,
        Engel,
        Devil,
        SecretForest,
        Cave,
        Colosseum,
        UnderWorld,
        Field,
        Desert,
        Jungle,
        MisticForest,
        GhostForest
    }
}
