// Stand-in for the world-boss scene objects and prefabs: the gate (its animator on its own object, whose "Open" clip
// calls OpenEvent), the detail panel with its result panel, and the rank list.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterWorldBoss()
        {
            EngineHost.RegisterPrefab("Prefabs/Pool/WorldBossGate", () =>
            {
                var gate = Make<WorldBossGate>();
                gate.animator = gate.gameObject.AddComponent<Animator>();
                return gate.gameObject;
            });
            EngineHost.RegisterClipEvents("Open", "OpenEvent");
        }

        static partial void BuildWorldBoss(Transform ui)
        {
            var detail = Make<WorldBossDetailPanel>(ui);
            detail.battleButton = Make<BuyButton>(detail.transform);
            detail.resultPanel = Panel<WorldBossResultPanel>(detail.transform).GetComponent<WorldBossResultPanel>();
            detail.gameObject.SetActive(false);
            var rankList = Panel<WorldBossRankList>(ui);
            rankList.GetComponent<WorldBossRankList>().scrollRect = PvpScroll(rankList);
        }
    }
}
