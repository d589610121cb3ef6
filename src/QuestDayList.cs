/*
 * Fills a scroll view with the daily quest rows once in Awake, then scrolls back to the top each
 * time it is enabled. InitList clears the content's current children and then creates one
 * QuestListItem per fixed daily quest code, in display order.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestDayList : MonoBehaviour
{
    private ScrollRect scrollRect;


    #region MONO
    private void Awake()
    {
        this.scrollRect = GetComponent<ScrollRect>();
        this.InitList();
    }

    private void OnEnable()
    {
        // (0, 1) is the top of the scroll range, so the list reopens at its first quest.
        this.scrollRect.normalizedPosition = new Vector2(0.0f, 1.0f);
    }

    private void OnDisable()
    {
    }
    #endregion MONO


    #region BUILTIN
    private void InitList()
    {
        // remove children
        foreach (Transform child in this.scrollRect.content) {
            // Clears whatever rows the content already holds, so the list contains only the rows
            // created below.
            Destroy(child.gameObject);
        }


        // create items
        QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayLogin"));
        // Rows appear in call order; each code is resolved with GetBase, and QuestListItem skips
        // drawing if it gets a null base.
        QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayReturn"));
        QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayWeekDungeon"));
        QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayTreasureDungeon"));
        QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayPvP"));
		QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayPvPStreak"));
        QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayDisassemblyEquip"));
        QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayKillBoss"));
        QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayTotalStage"));
		QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestDayOpenBox"));
	}
	#endregion BUILTIN
}
