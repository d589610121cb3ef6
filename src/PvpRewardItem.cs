/*
 * Builds one row of the PvP reward table from a pooled prefab: a badge for the starting rank, a
 * label for the rank range, and three reward slots. Each slot is filled by SetTreasure from one
 * reward type/value pair, and a slot whose treasure count is zero is hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PvpRewardItem : MonoBehaviour
{
    public Image icon;
    public Text rankText;
    public List<Image> rewardImages = new List<Image>();
    public List<Text> rewardText = new List<Text>();



    public static PvpRewardItem Create(Transform parent, Datas.RankReward rankReward)
    {
        GameObject obj = PoolingSystem.Instance.InstantiateAPS("PvpRewardItem", false);


        var item = obj.GetComponent<PvpRewardItem>();
        // The rank is cast to float and then to int, so the badge index is the truncated whole
        // rank.
        item.icon.sprite = SceneSingleton<ResourceManager>.Instance.GetRankBadge((int)(float)rankReward.rank);
        // Label choice: equal bounds show one rank; isRate treats rankTo as a fraction, so 0.05
        // shows as 5 percent; otherwise a range such as 4~10 is shown.
        if ((float)rankReward.rank == (float)rankReward.rankTo)
        {
            item.rankText.text = Localization.Format("{0}위", rankReward.rank);
        }
        else if (rankReward.isRate)
        {
            item.rankText.text = Localization.Format("상위 {0}%", Mathf.Round((float)rankReward.rankTo * 100.0f));
        }
        else
        {
            item.rankText.text = Localization.Format("{0}~{1}위", rankReward.rank, rankReward.rankTo);
        }





        // Slots 0 to 2 index rewardImages and rewardText, so both inspector lists need at least
        // three entries.
        item.SetTreasure(Datas.RankReward.GetTreasure(rankReward.rewardType1, rankReward.rewardValue1), 0);
        item.SetTreasure(Datas.RankReward.GetTreasure(rankReward.rewardType2, rankReward.rewardValue2), 1);
        item.SetTreasure(Datas.RankReward.GetTreasure(rankReward.rewardType3, rankReward.rewardValue3), 2);


        obj.transform.SetParent(parent, false);
        obj.SetActive(true);
        return item;
    }

    /// <summary>
    /// A zero count hides the icon and text and leaves their old sprite and title untouched; any
    /// other count shows them with the treasure's icon, title and color.
    /// </summary>
    private void SetTreasure(Datas.Treasure treasure, int index)
    {
        rewardImages[index].gameObject.SetActive(treasure.count != 0.0);
        rewardText[index].gameObject.SetActive(treasure.count != 0.0);
        if (treasure.count != 0.0)
        {
            rewardImages[index].sprite = treasure.GetIconSprite();
            rewardText[index].text = treasure.GetTitle();
            rewardText[index].color = treasure.GetColor();
        }
    }
}
