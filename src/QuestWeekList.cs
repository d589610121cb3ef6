/*
 * Fills a scroll view with the weekly quest rows once in Awake and scrolls back to the top on each
 * enable. InitList clears existing content children, then creates a QuestListItem for each fixed
 * weekly quest code.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestWeekList : MonoBehaviour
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
        // (0, 1) is the top of the scroll range, so the list reopens at the first quest.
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
            // Removes rows the content already holds, so only the rows created below remain.
            Destroy(child.gameObject);
        }


        // create items
        QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekReturn"));
        // Rows appear in the order of these calls, from the return and stage quests through the
        // daily-count tiers.
        QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekTotalStage"));		
		QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekDayQ10"));		
		QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekDayQ20"));		
		QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekDayQ30"));		
		QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekDayQ40"));		
		QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekDayQ50"));		
		QuestListItem.Create(this.scrollRect.content, Datas.UpgradeBase.GetBase("QuestWeekDayQ60"));		
	}
	#endregion BUILTIN
}
