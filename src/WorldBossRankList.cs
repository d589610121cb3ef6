/*
 * Shows a scrollable ranked list of participants for one raid and keeps each raid's ranks in
 * memory, keyed by raid id. Show stores the id and title, makes sure a list exists for that id,
 * then activates the panel, and OnEnable scrolls to the top and removes old rows. It then fetches
 * from the server if that id was never fetched or the shared raid data was updated after the last
 * fetch; otherwise it rebuilds rows from the cached list. Disabling removes the rows again, and
 * the back key hides the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// 차원의 습격 킬 리스트.
public class WorldBossRankList : SceneSingleton<WorldBossRankList>, IPressedBackKey
{
    // 스크롤 뷰.
    public ScrollRect scrollRect;

    // 타이틀 텍스트.
    public Text title;

    // 차원의 습격 식별자.
    private long infoId;

    // 마지막 갱신 시간.
    private Dictionary<long, DateTime> lastUpdateTimes = new Dictionary<long, DateTime>();

    // 랭크 딕셔너리.
    private Dictionary<long, List<Datas.WorldBossRank>> ranksDictionary = new Dictionary<long, List<Datas.WorldBossRank>>();

    // 처음 실행.
    void Awake()
    {
        // Rows left in the content at startup are removed with Destroy; later clears use
        // DestroyAPS.
        foreach (Transform child in scrollRect.content)
            Destroy(child.gameObject);
    }

    // 표시.
    public void Show(long infoId, string title)
    {
        this.infoId = infoId;
        this.title.text = title;

        // 차원의 습격 식별자가 딕셔너리에 없을 경우...
        if (ranksDictionary.ContainsKey(infoId) == false)
            ranksDictionary[infoId] = new List<Datas.WorldBossRank>();

        // 오브젝트 활성화.
        gameObject.SetActive(true);

        // 마지막으로 갱신한 식별자 시간 정보가 없거나 갱신 시간이 지났을 경우...
        if (lastUpdateTimes.ContainsKey(infoId) == false || Datas.DataManager.Instance.worldBossUpdateDateTime > lastUpdateTimes[infoId])
            RequestList();
        else
            InitList();
    }

    // 숨김.
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    // 실행될 때.
    void OnEnable()
    {
        // 스크롤 뷰를 상단으로 올림.
        scrollRect.normalizedPosition = new Vector2(0, 1);

        // 콘텐츠 삭제.
        ClearContents();
    }

    // 리스트 요청.
    private void RequestList()
    {
        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "get_world_boss_ranks.php", new Dictionary<string, object>
		{
			{"infoId", infoId}
		},
        networkData =>
        {
            // On failure the cached ranks stay as they were and InitList still draws them,
            // possibly empty; no time is stamped, so the next Show requests again.
            if (networkData.errorCode == NetworkData.ErrorCode.Success)
            {
                // Show creates this entry before requesting, and it is cleared and refilled in
                // place rather than replaced.
                List<Datas.WorldBossRank> ranks = ranksDictionary[infoId];
                ranks.Clear();

                object[] itemArray = (object[])networkData.items["worldBossRanks"];
                if (itemArray.Length > 0)
                {
                    foreach (object item in itemArray)
                    {
                        Datas.WorldBossRank worldBossRank = (Datas.WorldBossRank)item;
                        // Save times are converted to UTC, like the UtcNow stamp stored after the
                        // loop.
                        worldBossRank.saveTime = worldBossRank.saveTime.ToUniversalTime();
                        ranks.Add(worldBossRank);
                    }
                }

                // 갱신 시간 저장.
                lastUpdateTimes[infoId] = DateTime.UtcNow;
            }
            else
            {
                // 서버에 연결할 수 없다는 메시지 출력.
                MFMsgBox.Show(Localization.Format("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."));
            }

            // 리스트 초기화.
            InitList();
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, false, MFHttpManager.CachePolicy.None);
    }

    // 비활성화 될때.
    void OnDisable()
    {
        // 컨텐츠 삭제.
        ClearContents();
    }

    // 컨텐츠 삭제.
    private void ClearContents()
    {
        foreach (Transform child in scrollRect.content)
            child.gameObject.DestroyAPS();
    }

    // 목록 초기화.
    private void InitList()
    {
        List<Datas.WorldBossRank> ranks = ranksDictionary[infoId];
        for (int i = 0; i < ranks.Count; ++i)
        {
            // Rank numbers follow list order from 1, e.g. index 2 becomes rank 3; SetSiblingIndex
            // keeps row order matching that index.
            WorldBossRankItem item = WorldBossRankItem.Create(scrollRect.content, ranks[i], i + 1);
            item.transform.SetSiblingIndex(i);
        }
    }

    // 뒤로가기 키를 눌렀을때 호출됨.
    public bool OnPressedBackKey()
    {
        Hide();
        // Returning true marks the back key as handled.
        return true;
    }
}
