/*
 * Scene-wide panel for choosing which heroes enter a rank. Show records the rank type and a
 * completion callback, then activates the panel, and enabling builds the Selection rows. Hide,
 * also reached by the back key, runs the callback before deactivation returns the rows to the
 * pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class HeroSelectionPanel : SceneSingleton<HeroSelectionPanel>, IPressedBackKey
{
    public Text title;
    public ScrollRect scrollRect;
    RankInfo.Type rankType;
    System.Action CompletedAction;

    List<HeroListItem> heroListItems = new List<HeroListItem>();

    public void Show(RankInfo.Type rankType, System.Action CompletedAction)
    {
        this.rankType = rankType;
        this.CompletedAction = CompletedAction;
        title.text = Localization.Format("{0} 출전용사", RankInfo.GetName(rankType));
        gameObject.SetActive(true);
        transform.SetAsLastSibling();
    }
    public void Hide()
    {
        CompletedAction?.Invoke();
        gameObject.SetActive(false);
    }

    void Awake()
    {
        foreach (Transform child in scrollRect.content)
        {
            Destroy(child.gameObject);
        }
    }

    void OnEnable()
    {
        scrollRect.normalizedPosition = new Vector2(0, 1);
        UpdateUI();
    }

    void OnDisable()
    {
        ClearItems();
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
        ClearItems();

        var heroes = Player.main.heroes;
        // Sorts the player's own hero list in place, so its order also changes outside this panel.
        heroes.Sort(Creature.GradeCompare);

        for (int index = 0; index < heroes.Count; index++)
        {
            // Each row gets a deep copy with fellowship mode switched off. Rows match rank entries
            // by id, and TouchedSelectionButton adds this copy, not the original hero, to the rank
            // list.
            var creature = heroes[index].DeepCopy() as Creature;

            creature.SetFellowshipMode(false);

            var item = HeroListItem.PopItemInPool();
            item.SetHero(creature, scrollRect.content, HeroListItem.ListType.Selection, rankType);
            item.transform.SetAsLastSibling();

            heroListItems.Add(item);
        }
    }

    public bool OnPressedBackKey()
    {
        Hide();
        return true;
    }
}
