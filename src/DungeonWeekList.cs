/*
 * Builds the week dungeon rows: one row per reward type, each holding five stages created with
 * values 2 through 6, paired by index with a day. Rows are rebuilt on enable and after a week
 * dungeon arrival or reward. The static isNeedAllRefresh makes the next enable regenerate every
 * stage. A rewarded week stage is replaced by a newly created stage with its grade and the row's
 * reward type.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;
using System.Collections.Generic;

public class DungeonWeekList : MonoBehaviour
{
    public ScrollRect scrollRect;

    /// <summary>
    /// Index-aligned with rewardTypes and stagesInWeek, with one entry per row.
    /// </summary>
    private System.DayOfWeek[] days = 
    {
        System.DayOfWeek.Monday,
        System.DayOfWeek.Tuesday,
        System.DayOfWeek.Wednesday,
        System.DayOfWeek.Thursday,
        System.DayOfWeek.Friday,
        System.DayOfWeek.Saturday,
        System.DayOfWeek.Sunday,
        System.DayOfWeek.Sunday,
    };

    private Jewel.Type[] rewardTypes =
    {
        Jewel.Type.WpnStone,
        Jewel.Type.ArmStone,
        Jewel.Type.AccStone,
        Jewel.Type.HeroBook,
        Jewel.Type.WpnStone,
        Jewel.Type.ArmStone,
        Jewel.Type.AccStone,
        Jewel.Type.HeroBook,
    };

    public static bool isNeedAllRefresh = true;

    /// <summary>
    /// One stage list per entry of rewardTypes, in the same order.
    /// </summary>
    public List<List<Stage>> stagesInWeek = new List<List<Stage>>();
    
    void Awake()
    {
        RefreshAllStageWeek();
    }
    
    public void RefreshAllStageWeek()
    {
        stagesInWeek.Clear();
        foreach (var rewardType in rewardTypes)
        {
            var stagesInDay = new List<Stage>();
            for (int i = 2; i <= 6; i++)
                stagesInDay.Add(Stage.CreateWeekDungeonStage(i, rewardType));
            stagesInWeek.Add(stagesInDay);
        }
        isNeedAllRefresh = false;
    }

    public void RefreshStageWeek(Stage stage)
    {
        for (int i = 0; i < stagesInWeek.Count; i++)
        {
            var stagesInDay = stagesInWeek[i];
            // IndexOf compares references, so only the list holding the rewarded stage object
            // changes.
            int idx = stagesInDay.IndexOf(stage);
            if (idx >= 0)
                stagesInDay[idx] = Stage.CreateWeekDungeonStage((int)stage.grade, rewardTypes[i]);
        }
    }

    void OnEnable()
    {
        if (isNeedAllRefresh)
            RefreshAllStageWeek();

        Player.main.CheckForResetTimeContents();
        UpdateUI();
        scrollRect.verticalNormalizedPosition = 1;
        Player.ArrivedStageEvent += ArrivedStageEvent;
        Player.RewardedStageEvent += RewardedStageEvent;
    }

    void OnDisable()
    {
        Player.ArrivedStageEvent -= ArrivedStageEvent;
        Player.RewardedStageEvent -= RewardedStageEvent;
    }

    void RewardedStageEvent(Stage stage)
    {
        if (stage.stageType == Stage.StageType.WeekDungeon)
        {
            RefreshStageWeek(stage);
            UpdateUI();
        }
    }

    void ArrivedStageEvent(Stage stage)
    {
        if (stage.stageType == Stage.StageType.WeekDungeon)
            UpdateUI();
    }

    private void UpdateUI()
    {
        // Only active children are removed before the rows are recreated.
        foreach (Transform t in scrollRect.content)
        {
            if (t.gameObject.activeSelf)
                t.gameObject.DestroyAPS();
        }
        
        for (int i = 0; i < stagesInWeek.Count; i++)
        {
            // A per-iteration copy makes each callback capture its own row index instead of the
            // loop variable.
            int idx = i;
            DungeonWeekListItem.Create(stagesInWeek[i], days[i], () =>
            {
                // Selecting a day stores it on the player and rebuilds all rows so the selection
                // moves.
                Player.main.weekDungeonSelectedDayOfWeek = days[idx];
                UpdateUI();
            }, scrollRect.content);
        }
    }
}
