using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class HeroRestList : MonoBehaviour
{
    ScrollRect scrollRect;
    List<HeroListItem> heroListItems = new List<HeroListItem>();

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();

        foreach (Transform child in scrollRect.content)
        {
            Destroy(child.gameObject);
        }
    }


    void OnEnable()
    {
        scrollRect.normalizedPosition = new Vector2(0,1);
        Player.UpdatedHeroPlaceEvent += UpdatedHeroPlaceEvent;
        UpdateUI();
    }

    void OnDisable()
    {
        ClearItems();
        Player.UpdatedHeroPlaceEvent -= UpdatedHeroPlaceEvent;
    }

    void UpdatedHeroPlaceEvent(Creature creature)
    {
        UpdateUI();
    }

    void ClearItems()
    {
        foreach(var item in heroListItems)
        {
            item.PushItemInPool();
        }

        heroListItems.Clear();
    }

    void UpdateUI()
    {
        ClearItems();

        var heroRest = Player.main.GetHeroes(Creature.Type.Rest);
        heroRest.Sort(Creature.GradeCompare);

        for(int index = 0; index< heroRest.Count; index++)
        {
            var creature = heroRest[index];
            var item = HeroListItem.PopItemInPool();
            item.SetHero(creature, scrollRect.content, HeroListItem.ListType.LevelUp);
            item.transform.SetAsLastSibling();

            heroListItems.Add(item);
        }        
    }
}
