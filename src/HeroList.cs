/*
 * Keeps the hero panel's two tab labels in step with hero placement. The first tab shows the
 * battle hero count against Datas.Player.HeroBattleMax, and the second shows the resting hero
 * count. The rest tab is hidden while no hero rests, and any tab that switches on plays the
 * sub-panel sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class HeroList : MonoBehaviour {

    public List<UITab> tabs;
	
    void Start()
    {
        foreach(var tab in tabs)
        {
            tab.onValueChanged.AddListener(OnToggleStateChanged);
        }
        // 첫번째 탭 선택 사운드 우회용
        OnToggleStateChanged(true);
    }

    void OnToggleStateChanged(bool state)
    {
        if(state)
        {
            SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenSubPanel", 1);
        }
    }

    void OnEnable()
    {
        Datas.Player.UpdatedHeroPlaceEvent += UpdatedHeroPlaceEvent;
        SceneSingleton<TreasureBar>.Instance.ReplaceVisibleType(TreasureBar.VisibleType.Normal);
        UpdateUI();
    }

    void OnDisable()
    {
        Datas.Player.UpdatedHeroPlaceEvent -= UpdatedHeroPlaceEvent;
    }

    void UpdatedHeroPlaceEvent(Creature creature)
    {
        UpdateUI();
    }


    void UpdateUI()
    {
        List<Creature> battleHeroes = Datas.Player.main.GetHeroes(Creature.Type.Battle);
        Text battleText = tabs[0].GetComponentInChildren<Text>();
        // With 3 battle heroes and a maximum of 5, the label is the localized word, a line break,
        // then "(3/5)".
        battleText.text = Localization.Format("원정") + "\n(" + battleHeroes.Count + "/" + Datas.Player.HeroBattleMax + ")";

        List<Creature> restHeroes = Datas.Player.main.GetHeroes(Creature.Type.Rest);
        if (restHeroes.Count == 0)
        {
            // If the rest tab is showing when its last hero leaves, it is switched off and the
            // first tab is activated before the rest tab is hidden, so a hidden tab is not left
            // selected.
            if (tabs[1].IsActive())
            {
                tabs[1].isOn = false;
                tabs[0].Activate();
            }
            tabs[1].gameObject.SetActive(false);
        }
        else
        {
            tabs[1].gameObject.SetActive(true);
            Text restText = tabs[1].GetComponentInChildren<Text>();
            restText.text = Localization.Format("휴식") + "\n(" + restHeroes.Count + ")";
        }
    }

}
