/*
 * Lists world bosses and found hidden dungeons in one shared scroll content. World boss items are
 * kept in front by sibling index, and a placeholder panel shows when both lists are empty. On
 * enable, and only when logged in, it subscribes to reward, dungeon and world boss events, builds
 * both lists and asks DataManager to refresh world boss data. A rewarded treasure or pet dungeon
 * has its dungeon removed from the player before the list is rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;
using System.Collections.Generic;

public class DungeonTreasureList : MonoBehaviour
{
    public ScrollRect scrollRect;
    public GameObject noDungeonPanel;
    
    private List<WorldBossListItem> worldBossItems = new List<WorldBossListItem>();
    private List<DungeonTreasureListItem> items = new List<DungeonTreasureListItem>();
    
    void Awake()
    {
        foreach (Transform tr in scrollRect.content)
            Destroy(tr.gameObject);
    }

	void OnEnable()
    {
        // Returns before subscribing. OnDisable still unsubscribes, and removing a handler that
        // was never added leaves a C# event unchanged.
        if(!AccountManager.Instance.isLogin) return;
        WorldBossDetailPanel.Instance.Hide();
        Player.RewardedStageEvent += RewardedStageEvent;
        Player.UpdatedDungeonEvent += UpdatedDungeonEvent;
        Player.UpdatedWorldBossEvent += UpdatedWorldBossEvent;
        scrollRect.verticalNormalizedPosition = 1;
        UpdateHiddenDungeonUI();
        UpdateWorldBossUI();
        DataManager.Instance.UpdateWorldBossDatas(3, null);
    }

    void OnDisable()
    {
        Player.RewardedStageEvent -= RewardedStageEvent;
        Player.UpdatedDungeonEvent -= UpdatedDungeonEvent;
        Player.UpdatedWorldBossEvent -= UpdatedWorldBossEvent;
    }

    void RewardedStageEvent(Stage stage)
    {
        if (stage.stageType == Stage.StageType.TreasureDungeon || stage.stageType == Stage.StageType.PetDungeon)
        {
            // Matches by Stage reference, which is the stage each item created in Create.
            int idx = items.FindIndex(x => x.stage == stage);
            if (idx >= 0)
                Player.main.hiddenDungeons.Remove(items[idx].dungeon);
            UpdateHiddenDungeonUI();
        }
    }

    void UpdatedDungeonEvent()
    {
        foreach (var dungeon in Player.main.hiddenDungeons)
        {
            // Rebuilds only when some found dungeon has no item yet. One rebuild covers all of
            // them, hence the break.
            if (dungeon.isFound && items.FindIndex(item => item.dungeon == dungeon) == -1)
            {
                UpdateHiddenDungeonUI();
                break;
            }
        }
    }

    void UpdatedWorldBossEvent()
    {
        UpdateWorldBossUI();
    }

    void UpdateWorldBossUI()
    {
        foreach (var item in worldBossItems)
            Destroy(item.gameObject);
        worldBossItems.Clear();

        foreach (var worldBossInfo in DataManager.Instance.worldBossInfos)
        {
            var item = WorldBossListItem.Create(worldBossInfo, scrollRect.content);
            // Keeps boss items ahead of dungeon items in the shared content.
            item.transform.SetSiblingIndex(worldBossItems.Count);
            worldBossItems.Add(item);
        }

        noDungeonPanel.SetActive(worldBossItems.Count == 0 && items.Count == 0);
    }
    
    void UpdateHiddenDungeonUI()
    {
        foreach (var item in items)
            item.gameObject.DestroyAPS();
        items.Clear();
        
        foreach (var dungeon in Player.main.hiddenDungeons)
        {
            if (dungeon.isFound)
            {
                // Listing a found dungeon marks it open.
                dungeon.isOpen = true;
                items.Add(DungeonTreasureListItem.Create(dungeon, scrollRect.content));
            }
        }

        noDungeonPanel.SetActive(worldBossItems.Count == 0 && items.Count == 0);
        // After a rebuild every found dungeon has an item, so this list's own UpdatedDungeonEvent
        // handler finds nothing missing and does not rebuild again.
        Player.UpdatedDungeonEvent();
    }
}
