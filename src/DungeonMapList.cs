/*
 * Lays out the player's stages as items on a vertical scrolling map, spaced by level gap, and
 * places a hero marker at the player's current stage. On enable it subscribes to stage events,
 * rebuilds the items, positions the marker and scrolls so the marker sits near the middle of the
 * view. UpdateUI places the items and sizes the path and scroll content. GetYPosition reads the
 * item positions that UpdateUI left, so the marker is only correct after a rebuild. The return
 * button either explains the minimum stage or opens a panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;
using System;
using System.Collections.Generic;

public class DungeonMapList : MonoBehaviour
{
     //1px per 1Stage
    private static readonly float PixelPerStage = 1f;
    /// <summary>
    /// Spacing floor. Because PixelPerStage is 1, any level gap under 100 still gets 100 px: levels
    /// 3 then 7 are 100 px apart, and levels 3 then 250 are 247 px apart.
    /// </summary>
    private static readonly float ItemDistanceMinimum = 100f; //100px
    /// <summary>
    /// Marker diameter. GetYPosition keeps an interpolated hero half of this away from item
    /// centres.
    /// </summary>
    private static readonly float PixelCircle = 50f; //50

    public ScrollRect scrollRect;
    public RectTransform wayTransform;
    public RectTransform heroPositionTransform;
    public RectTransform dungeonMapItemsTransform;

    private List<DungeonMapItem> dungeonMapItems = new List<DungeonMapItem>();

    void Awake()
    {
        foreach (Transform tr in dungeonMapItemsTransform)
            Destroy(tr.gameObject);
    }

	void OnEnable()
    {
        SceneSingleton<TreasureBar>.Instance.ReplaceVisibleType(TreasureBar.VisibleType.UpGrade);
        Player.ArrivedStageEvent += ArrivedStageEvent;
        Player.AddedStageEvent += AddedStageEvent;
        UpdateUI();
        UpdateHeroPosition();
        // Items sit at negative y inside the way transform, so negating gives the hero's depth
        // below the content top in positive pixels.
        float vNormalPosition = -(wayTransform.anchoredPosition.y + heroPositionTransform.anchoredPosition.y);
        RectTransform srt = (RectTransform)scrollRect.transform;
        // Subtracting half the view height centres the marker. Near the top the result is clamped
        // to 0 so the list starts at its top.
        vNormalPosition -= srt.rect.size.y / 2;
        if (vNormalPosition < 0)
            vNormalPosition = 0;
        // Converts the pixel offset to Unity's normalized scroll, where 1 is the top. For example,
        // offset 500 with content 2300 and view 1000 gives 1 - 500/1300 ≈ 0.62.
        scrollRect.verticalNormalizedPosition = 1 - vNormalPosition / (scrollRect.content.sizeDelta.y - srt.rect.size.y);
    }

    void OnDisable()
    {
        Player.ArrivedStageEvent -= ArrivedStageEvent;
        Player.AddedStageEvent -= AddedStageEvent;
    }

    void ArrivedStageEvent(Stage stage)
    {
        UpdateHeroPosition();
    }

    void AddedStageEvent(Stage stage)
    {
        UpdateUI();
    }

    private static Comparison<Stage> afk;

    private void UpdateUI()
    {
        foreach (var item in dungeonMapItems)
            item.gameObject.DestroyAPS();
        dungeonMapItems.Clear();
        // Copies the stage values and orders them by level so positions descend in level order.
        var stages = new List<Stage>(Player.main.stages.Values);
        
        stages.Sort(
            (Stage x, Stage y)=>
        {
            return ((int)x.level).CompareTo((int)y.level);
        });


        float curPosition = 0f;
        int beforeStage = 0;
        foreach (var stage in stages)
        {
            // The first stage is measured from level 0. Equal levels give distance 0, which the
            // floor raises to 100.
            int levelDiff = (int)stage.level - beforeStage;
            float distance = levelDiff * PixelPerStage;
            if (distance < ItemDistanceMinimum)
                distance = ItemDistanceMinimum;
            curPosition -= distance;

            var dungeonMapItem = DungeonMapItem.Create(stage, dungeonMapItemsTransform);
            ((RectTransform)dungeonMapItem.transform).anchoredPosition = new Vector2(0, curPosition);
            dungeonMapItems.Add(dungeonMapItem);

            beforeStage = (int)stage.level;
        }

        //update way transform
        wayTransform.sizeDelta = new Vector2(wayTransform.sizeDelta.x, Mathf.Abs(curPosition));

        var sd = scrollRect.content.sizeDelta;
        var wsd = wayTransform.sizeDelta;
        // Content is 300 px taller than the path, leaving room below the last item.
        scrollRect.content.sizeDelta = new Vector2(sd.x, wsd.y + 300);

        // Item positions just changed, so the marker is recomputed from them.
        UpdateHeroPosition();
        return;
    }

    /// <summary>
    /// Returns an exact item's y on a level match. A stage between two items is interpolated
    /// linearly across the gap between their marker edges, and 0 is returned past the last item.
    /// Example: prior item level 10 at -100, next item level 30 at -300, stage 20: distance
    /// 200-50=150, fraction 10/20, sy=75+25=100, result -200.
    /// </summary>
    private float GetYPosition(int stage)
    {
        // Before any item, the reference point is level 0 at half a marker above the origin.
        float beforeY = PixelCircle / 2;
        int beforeStage = 0;
        foreach (var dungeonMapItem in dungeonMapItems)
        {
            if (stage == (int)dungeonMapItem.stage.level)
            {
                var stageY = dungeonMapItem.transform.GetComponent<RectTransform>().anchoredPosition.y;
                return stageY;
            }
            
            
            if (stage < (int)dungeonMapItem.stage.level)
            {
                var stageY = dungeonMapItem.transform.GetComponent<RectTransform>().anchoredPosition.y;
                var distance = Mathf.Abs(beforeY - stageY);
                distance -= PixelCircle;
                int levelDiff = Math.Abs(beforeStage - (int)dungeonMapItem.stage.level);
                int curDiff = stage - beforeStage;
                float percentage = (float)curDiff / levelDiff;
                var sy = distance * percentage + PixelCircle / 2;
                return beforeY - sy;
            }

            beforeStage = (int)dungeonMapItem.stage.level;
            beforeY = dungeonMapItem.transform.GetComponent<RectTransform>().anchoredPosition.y;
        }
        return 0;
    }

    private void UpdateHeroPosition()
    {
        var y = GetYPosition((int)Player.main.stage);
        heroPositionTransform.anchoredPosition = new Vector2(0, y);
    }

    public void TouchedReturnButton()
    {
        // Below ReturnMinStage the button only shows what unlocks at that stage.
        if ((int) Player.main.stage < (int) Player.ReturnMinStage)
        {
            var min = 5;
            string heroScrollName = Jewel.GetColorName(Jewel.Type.HeroScroll);
            string advOffColor = Localization.Format("부재중 원정").ConvertColorText(Jewel.GetColor(Jewel.Type.HeroScroll));
            string message = Localization.Format("{0}스테이지부터 대량의 {1}을 보상으로 받고 귀환하실 수 있으며 {2}기능이 활성화 됩니다", Player.ReturnMinStage, heroScrollName, advOffColor);


            message += "\n\n";
            message += Localization.Format("{0}이란?\n게임을 종료한({1}분이상) 후에도 용사들이 원정을 진행하고 장비와 재료를 수집하는 기능", advOffColor, min);

            MFMsgBox.Show(message, string.Empty, null, null, null);
        }
        else
        {
            // Otherwise the panel opens under the bottom panel's transform.
            SingleInstanceUI<NextFellowshipPanel>.Instance.Show(SceneSingleton<BottomPanel>.Instance.transform);
        }
    }
}
