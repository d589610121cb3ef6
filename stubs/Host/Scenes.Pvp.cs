// Stand-in for the PvP scene objects: the arena tabs (one PvpBattlePanel per rank type, with its buttons and equipment
// preset toggles) under PvpList, the team selection, the battle detail, the rank and reward lists (back-key popups,
// tagged PopupStack), with the player panels they show; the rank and reward row prefabs; the animator of TopPanel's
// result notice (when no other group set that notice).
using System.Collections.Generic;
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
            EngineHost.RegisterPrefab("Prefabs/Pool/PvpRankItem", () =>
            {
                var item = Make<PvpRankItem>();
                var detail = Child(item.gameObject, "DetailButton", typeof(Image), typeof(Button));
                item.backgroundImage = detail.GetComponent<Image>();
                OnClick(detail.GetComponent<Button>(), item, nameof(item.TouchedDetailButton));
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
                panel.battleButtonButton = ButtonTo(panel.gameObject, "BattleButton", panel, nameof(panel.TouchedBattleButton));
                panel.battleButtonText = Child(panel.battleButtonButton.gameObject, "Text", typeof(Text)).GetComponent<Text>();
                panel.battleButtonButtonDim = Child(panel.battleButtonButton.gameObject, "Dim", typeof(Image)).GetComponent<Image>();
                panel.previousRankListButton = ButtonTo(panel.gameObject, "PreviousRankListButton", panel, nameof(panel.TouchedPreviousRankListButton));
                panel.rankListButton = ButtonTo(panel.gameObject, "RankListButton", panel, nameof(panel.TouchedRankListButton));
                panel.rewardListButton = ButtonTo(panel.gameObject, "RewardListButton", panel, nameof(panel.TouchedRewardListButton));
                panel.selectHeroButton = ButtonTo(panel.gameObject, "SelectHeroButton", panel, nameof(panel.TouchedSelectButton));
                panel.selectHeroButtonDim = Child(panel.selectHeroButton.gameObject, "Dim", typeof(Image)).GetComponent<Image>();
                panel.help = ButtonTo(panel.gameObject, "HelpButton", panel, nameof(panel.TouchedHelpButton)).gameObject;
                // 장비 프리셋 토글 셋 (리스너는 코드가 단다)
                var group = panel.gameObject.AddComponent<ToggleGroup>();
                panel.equipStateToggles = new List<Toggle>();
                for (int j = 0; j < 3; j++)
                {
                    var toggle = Child(panel.gameObject, "EquipState" + j, typeof(Toggle)).GetComponent<Toggle>();
                    toggle.group = group;
                    panel.equipStateToggles.Add(toggle);
                }
                panel.gameObject.SetActive(false);
                contents[i] = panel.gameObject;
            }
            Tabs(pvpList.gameObject, contents);
            pvpList.tabs = pvpList.GetComponent<TabManagement>().mainTabs;

            var selection = Panel<HeroSelectionPanel>(ui).GetComponent<HeroSelectionPanel>();
            selection.tag = "PopupStack";
            selection.scrollRect = PvpScroll(selection.gameObject);
            ButtonTo(selection.gameObject, "CloseButton", selection, nameof(selection.Hide));
            var detail = Make<PvpDetailPanel>(ui);
            detail.gameObject.AddComponent<Animator>();
            detail.allyPanel = PlayerPanel(detail.transform);
            detail.enemyPanel = PlayerPanel(detail.transform);
            detail.closeButton = ButtonTo(detail.gameObject, "CloseButton", detail, nameof(detail.TouchedCloseButton));
            detail.gameObject.SetActive(false);
            var rankList = Make<PvpRankList>(ui);
            rankList.tag = "PopupStack";
            rankList.scrollRect = PvpScroll(rankList.gameObject);
            ButtonTo(rankList.gameObject, "CloseButton", rankList, nameof(rankList.Hide));
            // 순위 줄을 누르면 어둡게 깔린 판 위에 그 플레이어 (판을 누르면 닫힌다)
            rankList.playerPanelDim = ButtonTo(rankList.gameObject, "PlayerPanelDim", rankList, nameof(rankList.TouchedDim)).gameObject;
            rankList.playerPanel = PlayerPanel(rankList.playerPanelDim.transform);
            rankList.gameObject.SetActive(false);
            var rewardList = Panel<PvpRewardList>(ui).GetComponent<PvpRewardList>();
            rewardList.tag = "PopupStack";
            rewardList.scrollRect = PvpScroll(rewardList.gameObject);
            ButtonTo(rewardList.gameObject, "CloseButton", rewardList, nameof(rewardList.Hide));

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

        /// <summary>A player panel whose hero items hold the icon (the hero icon prefab) SimpleHeroItem finds in its children.</summary>
        static PvpPlayerPanel PlayerPanel(Transform parent)
        {
            var panel = Make<PvpPlayerPanel>(parent);
            panel.heroItems = new List<SimpleHeroItem>();
            for (int i = 0; i < 4; i++)
            {
                var item = Make<SimpleHeroItem>(panel.transform);
                Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/CreatureIcon"), item.transform);
                panel.heroItems.Add(item);
            }
            return panel;
        }
    }
}
