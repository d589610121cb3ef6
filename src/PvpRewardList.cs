/*
 * Shows the rewards for each place in a player-versus-player ranking and caches them for each
 * ranking key. As in the rank list, Show stores the selection before activating the object, and
 * OnEnable then fetches the rewards or rebuilds the rows from the cache. A cached list is used for
 * 60 minutes of server time after the last successful fetch. After that it is requested again. The
 * rows are rebuilt on every enable and destroyed on disable.
 */
using UnityEngine;
using System.Collections.Generic;
using Datas;

public class PvpRewardList : SceneSingleton<PvpRewardList>, IPressedBackKey
{
    public UnityEngine.UI.ScrollRect    scrollRect;
    public UnityEngine.UI.Text          title;

    Datas.RankInfo.Type                 rankType;
    int                                 rankNum;
    string                              rewardKey;

    /// <summary>
    /// Fetch times are stored with MFHttpManager.ServerNow, so they are compared on the same clock
    /// as the expiry check.
    /// </summary>
    Dictionary<string, System.DateTime> lastUpdateTimes = new Dictionary<string, System.DateTime>();
    Dictionary<string, List<RankReward>>rankRewards = new Dictionary<string, List<RankReward>>();

    void Awake()
    {
        foreach (Transform child in scrollRect.content)
        {
            Destroy(child.gameObject);
        }
    }

    public void Show(Datas.RankInfo.Type rankType, int rankNum, string title)
    {
        this.rankType   = rankType;
        this.rankNum    = rankNum;
        // Built the same way as the rank list key, type name followed by number, so the parameters
        // "A" and 3 give "A3".
        this.rewardKey  = rankType.ToString() + rankNum;
        this.title.text = title;

        if (!rankRewards.ContainsKey(rewardKey))
        {
            rankRewards[rewardKey] = new List<RankReward>();
        }

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        scrollRect.normalizedPosition = new Vector2(0, 1);

        ClearContents();

        if (AccountManager.Instance.isLogin)
        {
            // For example, a list fetched at 10:00 server time is reused when the screen reopens
            // at 10:30. At 11:01 it is requested again.
            if (!lastUpdateTimes.ContainsKey(rewardKey) || MFHttpManager.ServerNow > lastUpdateTimes[rewardKey].AddMinutes(60))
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

        MFHttpManager.Instance.Request(GameManager.GetServerUrl() + "get_rewardlist_v2.php",
            new Dictionary<string, object>()
            {
                { "type",                               rankType.ToString() },
                { "num",                                rankNum},
            }, (networkData) =>
            {
                if (networkData.errorCode == NetworkData.ErrorCode.Success)
                {
                    var rewards = rankRewards[rewardKey];
                    // The list is cleared so the new reply replaces the cached rewards.
                    rewards.Clear();
                                        
                    object[] rewardObjects = (object[])networkData.items["rankRewards"];

                    // Each element of the reply is cast directly to RankReward; unlike ranks, no
                    // fields are converted one by one.
                    foreach (RankReward reward in rewardObjects)
                    {
                        rewards.Add(reward);
                    }

                    // Stamped only on success, so a failed request is tried again on the next
                    // open.
                    lastUpdateTimes[rewardKey] = MFHttpManager.ServerNow;
                }
                else
                {
                    // error
                    MFMsgBox.Show(Localization.Format("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."), string.Empty, null, null, null);
                }
                         
                // Also runs after a failure, showing whatever rewards were cached for this key.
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
    }

    void InitList()
    {
        var rewards = rankRewards[rewardKey];
        for (int i = 0; i < rewards.Count; i++)
        {
            // SetSiblingIndex keeps the rows in the same order as the server's list.
            var item = PvpRewardItem.Create(scrollRect.content, rewards[i]);
            item.transform.SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// There is no detail panel here, so the back key always hides the screen and returns true.
    /// </summary>
    public bool OnPressedBackKey()
    {
        Hide();
        return true;
    }
}
