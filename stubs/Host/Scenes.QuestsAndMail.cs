// Stand-in for the scene parts and prefabs of the quests and the mailbox (quest tabs and lists, mailbox panel,
// grade box panel): the scroll contents and tabs the placeholders cannot know.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterQuestsAndMail()
        {
            EngineHost.RegisterPrefab("Prefabs/UI/MailBoxPanel", () =>
            {
                var panel = Make<MailBoxPanel>();
                panel.scrollRect = ScrollList(panel.gameObject);
                return panel.gameObject;
            });
        }

        static partial void BuildQuestsAndMail(Transform ui)
        {
            // 퀘스트 탭: 일일/주간 목록 (각자 ScrollRect 를 들고 있다)
            var questList = ui.Find("QuestList").gameObject;
            var day = Panel<QuestDayList>(questList.transform);
            var week = Panel<QuestWeekList>(questList.transform);
            ScrollList(day);
            ScrollList(week);
            Tabs(questList, day, week);
            questList.GetComponent<QuestList>().tabs = questList.GetComponent<TabManagement>().mainTabs;
            Panel<GradeBoxPanel>(ui);
        }
    }
}
