// Stand-in for the PvP scene objects: the arena tabs (one PvpBattlePanel per rank type) under PvpList, the team
// selection, the battle detail, the rank and reward lists, with the player panels they show; the reward row prefab;
// the animator of TopPanel's result notice (when no other group set that notice).
using Datas;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterPvp()
        {
            EngineHost.RegisterPrefab("Prefabs/Pool/PvpRewardItem", () =>
            {
                var item = Make<PvpRewardItem>();
                for (int i = 0; i < 3; i++)
                {
                    item.rewardImages.Add(Child(item.gameObject, "RewardImage" + i, typeof(Image)).GetComponent<Image>());
                    item.rewardText.Add(Child(item.gameObject, "RewardText" + i, typeof(Text)).GetComponent<Text>());
                }
                return item.gameObject;
            });
        }

        static partial void BuildPvp(Transform ui)
        {
            var pvpList = ui.Find("PvpList").GetComponent<PvpList>();
            var panels = new[] { RankInfo.Type.Infinity, RankInfo.Type.Beginner, RankInfo.Type.Sky };
            var contents = new GameObject[panels.Length];
            for (int i = 0; i < panels.Length; i++)
            {
                var panel = Make<PvpBattlePanel>(pvpList.transform);
                panel.name = "PvpBattlePanel" + panels[i];
                panel.rankType = panels[i];
                panel.pvpPlayerPanel = PlayerPanel(panel.transform);
                panel.gameObject.SetActive(false);
                contents[i] = panel.gameObject;
            }
            Tabs(pvpList.gameObject, contents);
            pvpList.tabs = pvpList.GetComponent<TabManagement>().mainTabs;

            var selection = Panel<HeroSelectionPanel>(ui);
            selection.GetComponent<HeroSelectionPanel>().scrollRect = PvpScroll(selection);
            var detail = Make<PvpDetailPanel>(ui);
            detail.gameObject.AddComponent<Animator>();
            detail.allyPanel = PlayerPanel(detail.transform);
            detail.enemyPanel = PlayerPanel(detail.transform);
            detail.gameObject.SetActive(false);
            var rankList = Make<PvpRankList>(ui);
            rankList.playerPanel = PlayerPanel(rankList.transform);
            rankList.scrollRect = PvpScroll(rankList.gameObject);
            rankList.gameObject.SetActive(false);
            var rewardList = Panel<PvpRewardList>(ui);
            rewardList.GetComponent<PvpRewardList>().scrollRect = PvpScroll(rewardList);

            // 대전 결과 알림 (TopPanel 이 Animator 로 띄운다)
            var topPanel = ui.GetComponentInChildren<TopPanel>(true);
            topPanel.resultNotice ??= Child(topPanel.gameObject, "ResultNotice", typeof(Animator));
        }

        /// <summary>A scroll view with its content, the parent of the list's rows.</summary>
        static ScrollRect PvpScroll(GameObject owner)
        {
            var scrollRect = owner.AddComponent<ScrollRect>();
            scrollRect.content = (RectTransform)Child(owner, "Content", typeof(RectTransform)).transform;
            return scrollRect;
        }

        /// <summary>A player panel whose hero items hold the icon SimpleHeroItem finds in its children.</summary>
        static PvpPlayerPanel PlayerPanel(Transform parent)
        {
            var panel = Make<PvpPlayerPanel>(parent);
            panel.heroItems = new System.Collections.Generic.List<SimpleHeroItem>();
            for (int i = 0; i < 4; i++)
            {
                var item = Make<SimpleHeroItem>(panel.transform);
                Make<CreatureIcon>(item.transform);
                panel.heroItems.Add(item);
            }
            return panel;
        }
    }
}
