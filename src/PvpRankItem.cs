/*
 * Builds one row of the PvP ranking list from a pooled prefab and fills in the badge, rank, name,
 * points, and either a floor count (Sky rankings) or a win streak with a win/loss record. The
 * local player's row gets a cyan background, and a recent win streak gets an orange, larger
 * highlight. The caller's callback is stored and runs when the row's detail button is touched.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PvpRankItem : MonoBehaviour
{
    public Image backgroundImage;
    public Image icon;
    public Text rankText;
    public Text nameText;
    public Text winStreak;
    public Text winLoseText;
    public Text pointText;

    public Action TouchedAction;



    /// <summary>
    /// Each if/else pair sets the same fields on both paths, so every row gets explicit values
    /// whatever the object held before.
    /// </summary>
    public static PvpRankItem Create(Transform parent, Datas.Rank rank, Action TouchedAction)
    {
        GameObject obj = PoolingSystem.Instance.InstantiateAPS("PvpRankItem", false);


        var item = obj.GetComponent<PvpRankItem>();
        item.icon.sprite = SceneSingleton<ResourceManager>.Instance.GetRankBadge((int)rank.rank);
        item.rankText.text = rank.rank.ToString();
        item.nameText.text = rank.userName;
        item.pointText.text = Localization.Format("{0}점", rank.point);
        // Sky rankings show the floor count in the streak label and blank the win/loss text.
        if (rank.type == Datas.RankInfo.Type.Sky)
        {
            item.winStreak.text = Localization.Format("{0}층", rank.floor);
            item.winLoseText.text = string.Empty;
        }
        else
        {
            item.winStreak.text = Localization.Format("{0}연승", rank.winStreak);
            item.winLoseText.text = Localization.Format("{0}승\n{1}패", rank.win, rank.lose);
        }

        // 60분 이내만 텍스트 색 변경
        if ((int)rank.winStreak >= 1 && rank.saveTime > MFHttpManager.ServerNow.AddMinutes(-60))
        {
            // Example: a streak of 2 saved 30 minutes before ServerNow turns orange at size 25;
            // the same streak saved 90 minutes ago takes the point text's color at size 22.
            item.winStreak.color = new Color32(246, 155, 18, 255);
            item.winStreak.fontSize = 25;
        }
        else
        {
            item.winStreak.color = item.pointText.color;
            item.winStreak.fontSize = 22;
        }


        item.TouchedAction = TouchedAction;

        // Both ids are cast to long so the values themselves are compared.
        if ((long)rank.playerId == (long)Singleton<AccountManager>.Instance.account.playerId)
        {
            item.backgroundImage.color = new Color32(0, 234, 255, 255);
        }
        else
        {
            item.backgroundImage.color = Color.white;
        }


        // Passing false keeps the prefab's local layout under the new parent, and the row is only
        // activated once fully filled.
        obj.transform.SetParent(parent, false);
        obj.SetActive(true);
        return item;
    }

    /// <summary>
    /// Invokes the callback passed to Create.
    /// </summary>
    public void TouchedDetailButton()
    {
        TouchedAction();
    }
}
