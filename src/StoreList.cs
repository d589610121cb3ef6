using System.Collections.Generic;
using Datas;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 상점 (위쪽은 크리스탈 상품, 아래쪽은 재료 합성)
/// </summary>
public class StoreList : SceneSingleton<StoreList>
{
    public ScrollRect scrollRect;

    List<MoneyBuyListItem> moneyBuyListItems = new List<MoneyBuyListItem>();
    List<MaterialListItem> materialListItems = new List<MaterialListItem>();

    void OnEnable()
    {
        if (moneyBuyListItems.Count == 0)
        {
            InitList();
        }

        foreach (var item in moneyBuyListItems)
        {
            item.UpdateUIAction();
        }
        foreach (var item in materialListItems)
        {
            item.UpdateUI();
        }
    }

    void InitList()
    {
        foreach (Transform child in scrollRect.content)
        {
            Destroy(child.gameObject);
        }

        // 크리스탈 상품 (현금 결제)
        foreach (UpgradeBase upgradeBase in DataManager.Instance.upgradeBases.Values)
        {
            if (upgradeBase.jewelType == Jewel.Type.Money)
            {
                MoneyBuyListItem item = MoneyBuyListItem.Create(scrollRect.content, upgradeBase);
                Sprite icon = SceneSingleton<ResourceManager>.Instance.GetJewelSprite(Jewel.Type.Diamond);
                item.UpdateUIAction = () => item.UpdateUI(icon, upgradeBase.name, upgradeBase.description);
                moneyBuyListItems.Add(item);
            }
        }

        // 재료 합성 (01 ~ 15)
        for (int i = 1; i <= 15; i++)
        {
            MaterialListItem item = MaterialListItem.Create(i.ToString("00"));
            item.transform.SetParent(scrollRect.content, false);
            item.gameObject.SetActive(true);
            materialListItems.Add(item);
        }
    }

    /// <summary>
    /// 크리스탈 상점 열기 (목록 맨 위)
    /// </summary>
    public void OpenCristalStore()
    {
        gameObject.SetActive(true);
        scrollRect.normalizedPosition = new Vector2(0, 1);
    }
}
