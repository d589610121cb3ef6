/*
 * Shows the heroes currently for hire as Store rows and owns the refresh button for that list.
 * Rows are rebuilt from Player.main.heroesInStore on enable and after a refresh, while a hired
 * hero's row removes itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class HeroStoreList : MonoBehaviour
{
    public BuyButton refreshButton;
    ScrollRect scrollRect;
    List<HeroListItem> heroListItems = new List<HeroListItem>();

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();

        foreach (Transform child in scrollRect.content)
        {
            Destroy(child.gameObject);
        }

        var refreshBase = UpgradeBase.GetBase("HeroBuyRefresh");
        // A refresh price entry still at level 0 is started once, before the button is bound to
        // it.
        if(refreshBase.currentLevel==0)
            refreshBase.StartLevelUpProgress(true);

        refreshButton.Init(refreshBase, () =>
        {
            var helpText = Localization.Format("고용목록을 갱신하시겠습니까?");

            // The refresh runs on confirmation, and the after-action rebuilds the list so the new
            // store heroes appear.
            refreshButton.ConfirmQuestionWithAfterAction(helpText, () =>
            {
                Player.main.RefreshHeroStore();
            },
            () =>
            {
                UpdateUI();
            }, true);
        });
    }

    void Start()
    {
    }


    void OnEnable()
    {
        // The refresh button is shown only while this list is enabled.
        refreshButton.gameObject.SetActive(true);
        scrollRect.normalizedPosition = new Vector2(0, 1);
        UpdateUI();
    }

    void OnDisable()
    {
        ClearItems();
        refreshButton.gameObject.SetActive(false);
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

        foreach (var creature in Player.main.heroesInStore)
        {
            var item = HeroListItem.PopItemInPool();
            item.SetHero(creature, scrollRect.content, HeroListItem.ListType.Store);
            item.transform.SetAsLastSibling();

            heroListItems.Add(item);
        }
    }
}
