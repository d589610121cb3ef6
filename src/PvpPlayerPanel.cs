/*
 * Fills a player card from a Datas.Rank: name, current rank and badge, previous-season badges, a
 * stats text and the hero slots. Sky ranks show score, floor, combat stats and, in red, the heroes
 * banned on that floor. Other types show points, win and loss record, win rate and streak.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class PvpPlayerPanel : MonoBehaviour
{
    public Image rankBadge;
    public Text userNameText;
    public Text rankText;

    public Text previousRanksText;
    public List<Image> previousRankBadgeImages;

    public Text descriptionText;
    public List<SimpleHeroItem> heroItems;

    public void UpdateUI(Datas.Rank rank, bool showRate = false)
    {
        userNameText.text = rank.userName;
        // A battle count of 0 means no matches yet, so badge 0 and a no-record label replace the
        // rank.
        if(rank.battle == 0)
        {
            rankBadge.sprite = SceneSingleton<ResourceManager>.Instance.GetRankBadge(0);
            rankText.text = Localization.Format("전적 없음");
        }
        else
        {
            rankBadge.sprite = SceneSingleton<ResourceManager>.Instance.GetRankBadge(rank.rank);
            rankText.text = Localization.Format("현재순위 {0}위", rank.rank);
            // The rate is added only when showRate is true and the rate is not 0. It is multiplied
            // by 100 and rounded up, e.g. 0.123 becomes 13 and shows "(13%)".
            if(rank.rankRate != 0
               && showRate)
            {
                rankText.text +=  string.Format("({0}%)", Mathf.CeilToInt((float)rank.rankRate * 100));
            }
        }
        
        previousRanksText.text = Localization.Format("시즌뱃지 : ");
        if(rank.previousRankList.Count == 0)
        {
            for(int i=0; i<previousRankBadgeImages.Count; ++i)
            {
                previousRankBadgeImages[i].gameObject.SetActive(false);
            }
            previousRanksText.text += Localization.Format("기록 없음");
        }
        else
        {
            // Badges fill the slots in list order and unused slots are hidden. With 2 past ranks
            // and 4 slots, the first 2 show. Past ranks beyond the slot count are not shown.
            for(int i=0; i<previousRankBadgeImages.Count; ++i)
            {
                if(i<rank.previousRankList.Count)
                {
                    previousRankBadgeImages[i].gameObject.SetActive(true);
                    previousRankBadgeImages[i].sprite = SceneSingleton<ResourceManager>.Instance.GetRankBadge(rank.previousRankList[i]);
                }
                else
                {
                    previousRankBadgeImages[i].gameObject.SetActive(false);
                }
            }
        }

        string description = string.Empty;
        if(rank.type == Datas.RankInfo.Type.Sky)
        {
            description = Localization.Format("점수 : {0}점", rank.point);
            description += "\n" + Localization.Format("현재 층 : {0}층", rank.floor);
            description += "\n" + Localization.Format("전투 : {0}", CurrencyConverter.ToExtensionCurrencyString(rank.offensivePoint));
            description += "\n" + Localization.Format("생존 : {0}", CurrencyConverter.ToExtensionCurrencyString(rank.defencePoint));

            // The colour tag opened here wraps the banned-hero list and is closed after it.
            description += "\n<color=#DD3322>" + Localization.Format("[{0}층 입장 제한]", rank.floor) + "\n";
            // The banned heroes come from this rank type's season info at the current floor, and
            // their names are joined with commas.
            List<Datas.Creature.HeroCode> bannedHeroCodes = Datas.DataManager.Instance.rankInfos[rank.type].GetSkyBannedHeroes(rank.floor);
            if(bannedHeroCodes.Count == 0)
            {
                description += Localization.Format("없음");
            }
            else
            {
                for(int i=0; i<bannedHeroCodes.Count; ++i)
                {
                    if(i>0)
                    {
                        description += ", ";
                    }
                    description += (string)Datas.CreatureBase.GetBase(bannedHeroCodes[i].ToString()).name;
                }
            }
            description += "</color>";
        }
        else
        {
            description = Localization.Format("대전점수 : {0}점", rank.point);
            description += "\n" + Localization.Format("전적 : {0}승 {1}패", rank.win, rank.lose);
            description += "\n" + Localization.Format("승률 : {0}%", rank.GetPvpWinPercent());
            description += "\n" + Localization.Format("연승 : {0}", rank.winStreak);
            description += "\n" + Localization.Format("전투 : {0}", CurrencyConverter.ToExtensionCurrencyString(rank.offensivePoint));
            description += "\n" + Localization.Format("생존 : {0}", CurrencyConverter.ToExtensionCurrencyString(rank.defencePoint));
        }
        descriptionText.text = description;
        
        // Hero slots follow the same pattern: one slot for each hero in heroList order, with any
        // extra slots hidden.
        for(int i=0; i<heroItems.Count; ++i)
        {
            if(i<rank.heroList.Count)
            {
                heroItems[i].gameObject.SetActive(true);
                heroItems[i].Init(rank.heroList[i]);
            }
            else
            {
                heroItems[i].gameObject.SetActive(false);
            }
        }
    }
}
