/*
 * Shows the player's battle heroes as pooled level-up rows, with toggles that set the level-up
 * step to 1, 10 or 100. The rows are rebuilt on enable and whenever hero placement changes. Toggle
 * listeners are attached on enable and removed on disable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Datas;


public class HeroBattleList : MonoBehaviour {

    List<HeroListItem> heroListItems = new List<HeroListItem>();
    public ScrollRect scrollRect;
    public List<Toggle> gapToggles;

    void Awake()
    {
        // 미리 instatiate 된 오브젝트 제거
        foreach (Transform child in scrollRect.content)
        {
            // Removes every child placed in the content, so only the pooled rows that UpdateUI
            // adds remain.
            Destroy(child.gameObject);
        }
    }

    void OnEnable()
    {
        scrollRect.normalizedPosition = new Vector2(0, 1); // 제일 위로 스크롤 초기화

        Datas.Player.UpdatedHeroPlaceEvent += UpdatedHeroPlaceEvent;
        // Any levelUpGap other than 10 or 100 falls back to the first toggle.
        int defaultGapIndex = 0;

        if(Datas.Player.main.levelUpGap == 10)
        {
            defaultGapIndex = 1;
        }
        else if (Datas.Player.main.levelUpGap == 100)
        {
            defaultGapIndex = 2;
        }

        gapToggles[defaultGapIndex].isOn = true;
        for (int i = 0; i < gapToggles.Count; i++)
        {
            if (defaultGapIndex != i)
                gapToggles[i].isOn = false;
        }
        // Listeners are attached only after the toggles are set, so setting the initial selection
        // does not run OnGapChanged.
        foreach (var toggle in gapToggles)
            toggle.onValueChanged.AddListener(OnGapChanged);

        UpdateUI();
    }

    void OnDisable()
    {
        ClearItems();
        Datas.Player.UpdatedHeroPlaceEvent -= UpdatedHeroPlaceEvent;
        foreach (var toggle in gapToggles)
            toggle.onValueChanged.RemoveAllListeners();
    }

    public void OnGapChanged(bool state)
    {
        // Calls with false are ignored, so only the toggle being switched on stores and announces
        // the step. Anything other than toggle 0 or 1 means 100.
        if (state)
        {
            if (gapToggles[0].isOn)
                Datas.Player.main.levelUpGap = 1;
            else if (gapToggles[1].isOn)
                Datas.Player.main.levelUpGap = 10;
            else
                Datas.Player.main.levelUpGap = 100;

            Datas.Player.UpdatedLevelUpGapEvent((int)Datas.Player.main.levelUpGap);
        }
    }

    void UpdatedHeroPlaceEvent(Creature creature)
    {
        UpdateUI();
    }

    void ClearItems()
    {
        foreach (var item in heroListItems)
        {
            item.PushItemInPool();
        }
        heroListItems.Clear();
    }

    void UpdateUI()
    {
        // Returns all current rows to the pool before building, so a rebuild never duplicates
        // rows.
        ClearItems();

        List<Creature> heroes = Datas.Player.main.GetHeroes(Creature.Type.Battle);
        heroes.Sort(Creature.NormalCompare);

        for (int i = 0; i < heroes.Count; i++)
        {
            Creature hero = heroes[i];

            var newItem = HeroListItem.PopItemInPool();
            newItem.SetHero(hero, scrollRect.content, HeroListItem.ListType.LevelUp, Datas.RankInfo.Type.Infinity);
            // Keeps the rows in NormalCompare order inside the content.
            newItem.transform.SetAsLastSibling();
            heroListItems.Add(newItem);
        }
    }

}
