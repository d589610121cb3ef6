using System.Collections.Generic;
using Datas;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 상점 (위쪽은 크리스탈 상품과 크리스탈로 사는 강화/장비상자/물약, 아래쪽은 재료 합성)
/// </summary>
public class StoreList : SceneSingleton<StoreList>
{
    public ScrollRect scrollRect;

    List<MoneyBuyListItem> moneyBuyListItems = new List<MoneyBuyListItem>();
    List<BuyListItem> buyListItems = new List<BuyListItem>();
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
        foreach (var item in buyListItems)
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

        // 크리스탈 강화 (스테이지 워프, 부재중 속도, 귀환 보너스, 장비 드랍률)
        foreach (string code in new[] { "StageWarp", "BackFellow", "ReturnBonus", "EquipDropRate" })
        {
            BuyListItem item = CreateBuyListItem(UpgradeBase.GetBase(code), "Store_" + code);
            item.buyButton.Init(item.upgradeBase, () => item.buyButton.ConfirmQuestionWithAfterAction(null, item.UpdateUIAction));
        }

        // 장비상자 (2 ~ 5등급): 가방 3칸이 있어야 열고, 결제는 상자의 저장과 함께
        for (int grade = 2; grade <= 5; grade++)
        {
            int baseGrade = grade;
            BuyListItem item = CreateBuyListItem(UpgradeBase.GetBase("StoreGrade" + grade + "Box"), "Store_Grade" + grade + "Box");
            item.buyButton.Init(item.upgradeBase, () => item.buyButton.ShowConfirmMsgBox("[" + item.upgradeBase.name + "]\n" + Localization.Format("구매하시겠습니까?"), (isOk) =>
            {
                if (!isOk)
                    return;

                if (Player.main.IsEquipSpace(3))
                {
                    SceneSingleton<GradeBoxPanel>.Instance.Show(baseGrade, () => item.buyButton.ConfirmIfCan());
                }
                else
                {
                    MFMsgBox.Show(Localization.Format("3칸 이상 장비보관 공간이 필요합니다. 먼저 필요없는 장비를 분해해주세요."));
                }
            }));
        }

        // 슈퍼 물약 (크리스탈)
        BuyListItem superPotion = CreateBuyListItem(UpgradeBase.GetBase("SuperPotion"), "Store_SuperPotion");
        superPotion.buyButton.Init(superPotion.upgradeBase, () => superPotion.buyButton.ConfirmQuestionWithAfterAction(null, () =>
            SceneSingleton<WorldManager>.Instance.AddSuperPotion((float)superPotion.upgradeBase.GetValue(), true)));

        // 무료 물약 (동영상 광고 뒤에 받고, 대기시간이 지나야 다시 받는다)
        BuyListItem freePotion = CreateBuyListItem(UpgradeBase.GetBase("FreeSuperPotion"), "Store_FreeSuperPotion");
        freePotion.buyButton.Init(freePotion.upgradeBase, () => Singleton<GameManager>.Instance.ShowUnityAds(delegate { }, () =>
            freePotion.buyButton.ConfirmQuestionWithAfterAction(null, () =>
                SceneSingleton<WorldManager>.Instance.AddSuperPotion((float)freePotion.upgradeBase.GetValue(), false))));

        // 재료 합성 (01 ~ 15)
        for (int i = 1; i <= 15; i++)
        {
            MaterialListItem item = MaterialListItem.Create(i.ToString("00"));
            item.transform.SetParent(scrollRect.content, false);
            item.gameObject.SetActive(true);
            materialListItems.Add(item);
        }
    }

    BuyListItem CreateBuyListItem(UpgradeBase upgradeBase, string iconName)
    {
        BuyListItem item = BuyListItem.Create(scrollRect.content, upgradeBase, Color.white);
        Sprite icon = SceneSingleton<ResourceManager>.Instance.menuIcons.GetSprite(iconName);
        item.UpdateUIAction = () => item.SetUI(icon, upgradeBase.name, upgradeBase.GetDescription());
        buyListItems.Add(item);
        return item;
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
