// Stand-in for the world-boss scene objects and prefabs: the gate (touchable; its animator on its own object, whose "Open" clip
// calls OpenEvent), the list row of the hidden-dungeon tab, the detail panel with its result panel, and the rank list
// (a back-key popup, tagged PopupStack), each pressed control wired as the scene or prefab holds it.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterWorldBoss()
        {
            EngineHost.RegisterPrefab("Prefabs/Pool/WorldBossGate", () =>
            {
                var gate = Make<WorldBossGate>();
                gate.tag = "InteractionObject";  // 터치하면 WorldManager 가 알림을 다시 띄운다
                gate.gameObject.AddComponent<BoxCollider2D>();
                gate.animator = gate.gameObject.AddComponent<Animator>();
                return gate.gameObject;
            });
            EngineHost.RegisterClipEvents("Open", "OpenEvent");
            EngineHost.RegisterPrefab("Prefabs/UI/WorldBossListItem", () =>
            {
                var item = Make<WorldBossListItem>();
                item.openButton = ButtonTo(item.gameObject, "openButton", item, nameof(item.TouchedOpenButton));
                item.openButtonText = Child(item.openButton.gameObject, "Text", typeof(Text)).GetComponent<Text>();
                return item.gameObject;
            });
        }

        static partial void BuildWorldBoss(Transform ui)
        {
            var detail = Make<WorldBossDetailPanel>(ui);
            ButtonTo(detail.gameObject, "CloseButton", detail, nameof(detail.Hide));
            detail.battleButton = NamedPriceButton(detail.transform, "battleButton");
            detail.battleButtonText = Child(detail.battleButton.gameObject, "Text", typeof(Text)).GetComponent<Text>();
            detail.rankListButton = ButtonTo(detail.gameObject, "rankListButton", detail, nameof(detail.TouchedRankListButton));
            detail.rewardButton = ButtonTo(detail.gameObject, "rewardButton", detail, nameof(detail.TouchedRewardButton));
            detail.rewardButtonText = Child(detail.rewardButton.gameObject, "Text", typeof(Text)).GetComponent<Text>();
            var result = Panel<WorldBossResultPanel>(detail.transform).GetComponent<WorldBossResultPanel>();
            ButtonTo(result.gameObject, "CloseButton", result, nameof(result.TouchedCloseButton));
            result.rewardButton = ButtonTo(result.gameObject, "rewardButton", result, nameof(result.TouchedRewardButton));
            result.rewardButtonText = Child(result.rewardButton.gameObject, "Text", typeof(Text)).GetComponent<Text>();
            detail.resultPanel = result;
            detail.gameObject.SetActive(false);
            var rankList = Panel<WorldBossRankList>(ui).GetComponent<WorldBossRankList>();
            rankList.tag = "PopupStack";
            rankList.scrollRect = PvpScroll(rankList.gameObject);
            ButtonTo(rankList.gameObject, "CloseButton", rankList, nameof(rankList.Hide));
        }
    }
}
