/*
 * Lists the resting heroes as LevelUp rows, sorted by grade, inside this object's ScrollRect.
 * Every rebuild first returns all rows to the HeroListItem pool and then takes fresh ones. The
 * list is rebuilt on enable and whenever a hero changes place.
 */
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

        // Removes any children already in the content so only pooled rows live there.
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

        var restHeroes = Player.main.GetHeroes(Creature.Type.Rest);
        restHeroes.Sort(Creature.GradeCompare);

        for(int index = 0; index< restHeroes.Count; index++)
        {
            var creature = restHeroes[index];
            var item = HeroListItem.PopItemInPool();
            item.SetHero(creature, scrollRect.content, HeroListItem.ListType.LevelUp);
            // Pooled rows may already sit under this content, so moving each one to last keeps the
            // sorted order.
            item.transform.SetAsLastSibling();

            heroListItems.Add(item);
        }        
    }
}
