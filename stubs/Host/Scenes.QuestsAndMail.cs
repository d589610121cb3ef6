// Stand-in for the scene parts and prefabs of the quests and the mailbox (quest tabs, lists and rows, mailbox button,
// panel, rows and mail detail, grade box panel): the scroll contents, tabs and buttons with the OnClick their
// prefabs hold, which the placeholders cannot know.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterQuestsAndMail()
        {
            EngineHost.RegisterPrefab("Prefabs/UI/QuestListItem", () =>
            {
                var item = Make<QuestListItem>();
                item.rewardButton = ButtonTo(item.gameObject, "rewardButton", item, nameof(item.TouchedRewardButton));
                item.buttonText = Child(item.rewardButton.gameObject, "buttonText", typeof(Text)).GetComponent<Text>();
                return item.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/MailBoxPanel", () =>
            {
                var panel = Make<MailBoxPanel>();
                panel.scrollRect = ScrollList(panel.gameObject);
                ButtonTo(panel.gameObject, "CloseButton", panel, nameof(panel.Hide));

                // 메일 상세 (받기, 닫기)
                var detail = Make<MailListDetail>(panel.transform);
                detail.gameObject.SetActive(false);
                detail.rewardButton = ButtonTo(detail.gameObject, "RewardButton", detail, nameof(detail.TouchedRewardButton));
                detail.rewardButtonText = Child(detail.rewardButton.gameObject, "Text", typeof(Text)).GetComponent<Text>();
                ButtonTo(detail.gameObject, "CloseButton", detail, nameof(detail.TouchedCloseButton));
                panel.mailListDetail = detail;
                return panel.gameObject;
            });
            EngineHost.RegisterPrefab("Prefabs/UI/MailListItem", () =>
            {
                var item = Make<MailListItem>();
                item.canvasGroup = item.gameObject.AddComponent<CanvasGroup>();
                ButtonTo(item.gameObject, "DetailButton", item, nameof(item.TouchedDetailButton));
                return item.gameObject;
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

            // 상단 메일함 버튼
            var topPanel = ui.Find("TopPanel").GetComponent<TopPanel>();
            ButtonTo(topPanel.gameObject, "MailBoxButton", topPanel, nameof(topPanel.TouchedMailBoxButton));

            // 장비상자: 닫기
            var gradeBox = Panel<GradeBoxPanel>(ui).GetComponent<GradeBoxPanel>();
            ButtonTo(gradeBox.gameObject, "CloseButton", gradeBox, nameof(gradeBox.TouchedCloseButton));
        }
    }
}
