/*
 * Shows a player-versus-player ranking in a scroll view and caches each fetched list under a key
 * made from the rank type and number. Show stores the selection and then activates the object,
 * which runs OnEnable. OnEnable either asks the server for the list again or rebuilds the rows
 * from the cached list. A list is fetched again only when the DataManager timestamps are newer
 * than the time of the last fetch. Tapping a row fetches that player's full record and shows it in
 * a detail panel behind a dim overlay. The back key closes that panel before it closes the screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Datas;

public class PvpRankList : SceneSingleton<PvpRankList>, IPressedBackKey
{
    public UnityEngine.UI.ScrollRect    scrollRect;
    public PvpPlayerPanel               playerPanel;
    public GameObject                   playerPanelDim;
    public UnityEngine.UI.Text          title;

    /// <summary>
    /// These three fields select the ranking being shown; rankKey is the lookup key for both
    /// dictionaries below.
    /// </summary>
    Datas.RankInfo.Type                 rankType;
    int                                 rankNum;
    string                              rankKey;


    /// <summary>
    /// lastUpdateTimes holds the time of the last successful fetch for each key, and
    /// ranksDictionary holds the rows from that fetch, so reopening the same ranking can skip the
    /// server.
    /// </summary>
    Dictionary<string, System.DateTime> lastUpdateTimes = new Dictionary<string, System.DateTime>();
    Dictionary<string, List<Rank>>      ranksDictionary = new Dictionary<string, List<Rank>>();

    void Awake()
    {
        foreach (Transform child in scrollRect.content)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// The fields must be set before SetActive(true), because OnEnable reads rankKey as soon as the
    /// object becomes active.
    /// </summary>
    public void Show(Datas.RankInfo.Type rankType, int rankNum, string title)
    {
        this.rankType   = rankType;
        this.rankNum    = rankNum;
        // For example, an enum member named A with rankNum 3 gives the key "A3".
        this.rankKey    = rankType.ToString() + rankNum;
        this.title.text = title;

        // An empty list is created here so that InitList and the request callback can index
        // ranksDictionary[rankKey] without a missing-key exception.
        if (!ranksDictionary.ContainsKey(rankKey))
        {
            ranksDictionary[rankKey] = new List<Rank>();
        }

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // A y of 1 scrolls the list back to the top each time the screen opens.
        scrollRect.normalizedPosition = new Vector2(0, 1);

        ClearContents();

        // When not logged in, nothing is requested and the list stays empty.
        if (AccountManager.Instance.isLogin)
        {
            // The list is fetched again if this key was never loaded, or if either the rankings or
            // the rank infos changed after this key's last fetch; otherwise the cached rows are
            // used.
            if (!lastUpdateTimes.ContainsKey(rankKey) || Datas.DataManager.Instance.rankUpdateDateTime > lastUpdateTimes[rankKey] || Datas.DataManager.Instance.rankInfosUpdateDateTime > lastUpdateTimes[rankKey])
            {
                RequestList();
            }
            else
            {
                InitList();
            }
        }
    }

    void RequestList()
    {
        LoadingPanel.Instance.StartProcess();

        MFHttpManager.Instance.Request(GameManager.GetServerUrl() + "get_ranklist_v3.php",
            new Dictionary<string, object>()
            {
                { "type",                               rankType.ToString() },
                { "num",                                rankNum },
            }, (networkData) =>
            {
                if (networkData.errorCode == NetworkData.ErrorCode.Success)
                {
                    var ranks = ranksDictionary[rankKey];
                    // The list is cleared first so a new fetch replaces the cached rows instead of
                    // adding to them.
                    ranks.Clear();

                    object[] rankObjects = (object[])networkData.items["ranks"];
                    // An empty array leaves the list empty, but the fetch time is still recorded
                    // below.
                    if (rankObjects.Length > 0)
                    {
                        foreach (Dictionary<string, object> obj in rankObjects)
                        {
                            var rank = new Rank();
                            rank.playerId   = Convert.ToInt32(obj["playerId"]);
                            rank.win        = Convert.ToInt32(obj["win"]);
                            rank.lose       = Convert.ToInt32(obj["lose"]);
                            rank.floor      = Convert.ToInt32(obj["floor"]);
                            rank.point      = Convert.ToInt32(obj["point"]);
                            rank.winStreak  = Convert.ToInt32(obj["winStreak"]);
                            rank.userName   = obj["userName"].ToString();
                            rank.type       = rankType;
                            rank.saveTime   = Convert.ToDateTime((string)obj["saveTime"]).ToUniversalTime();
                            ranks.Add(rank);
                        }
                    }

                    // The time is stored only on success, so a failed request is tried again the
                    // next time the screen opens.
                    lastUpdateTimes[rankKey] = System.DateTime.UtcNow;
                }
                else
                {
                    // error
                    MFMsgBox.Show(Localization.Format("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."), string.Empty, null, null, null);
                }

                // This runs on failure too, so the rows cached from an earlier fetch still appear.
                InitList();

                LoadingPanel.Instance.EndProcess();
            }
        );
    }

    void OnDisable()
    {
        ClearContents();
    }

    void ClearContents()
    {
        foreach (Transform child in scrollRect.content)
        {
            child.gameObject.DestroyAPS();
        }

        playerPanelDim.SetActive(false);
    }

    void InitList()
    {
        var ranks = ranksDictionary[rankKey];
        for (int i = 0; i < ranks.Count; i++)
        {
            var rank = ranks[i];
            // The rank is taken from the order the server sent: index 0 becomes rank 1.
            rank.rank = i + 1;

            // rank is declared inside the loop, so each row's callback keeps its own player and
            // does not share the last one.
            var item = PvpRankItem.Create(scrollRect.content, rank, () =>
            {
                ShowPlayerDetail(rank);
            });
            item.transform.SetSiblingIndex(i);
        }
    }

    void ShowPlayerDetail(Rank rank)
    {
        LoadingPanel.Instance.StartProcess();

        MFHttpManager.Instance.Request(GameManager.GetServerUrl() + "get_rank_v3.php",
            new Dictionary<string, object>
            {
                { "playerId",                           rank.playerId },
                { "type",                               rankType.ToString() },
                { "num",                                rankNum }
            }, (networkData) =>
            {
                if (networkData.errorCode == NetworkData.ErrorCode.Success)
                {
                    if (networkData.items.ContainsKey("rank"))
                    {
                        var playerRank = (Datas.Rank)networkData.items["rank"];
                        // The fetched record takes the rank number from the list row, so the panel
                        // shows the same position as the row.
                        playerRank.rank = rank.rank;
                        playerRank.InitFromServer();

                        // If the reply has no "rank" entry, the dim and panel stay hidden.
                        playerPanelDim.gameObject.SetActive(true);
                        playerPanel.UpdateUI(playerRank, false);
                    }
                }
                else
                {
                    // error
                    MFMsgBox.Show(Localization.Format("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."), string.Empty, null, null, null);
                }

                LoadingPanel.Instance.EndProcess();
            }
        );
    }

    public void TouchedDim()
    {
        playerPanelDim.SetActive(false);
    }

    /// <summary>
    /// Returns true in both cases: an open detail panel is closed first, and otherwise the whole
    /// screen is hidden.
    /// </summary>
    public bool OnPressedBackKey()
    {
        if (playerPanelDim.activeSelf)
        {
            TouchedDim();
            return true;
        }

        Hide();
        return true;
    }
}
