/*
 * Lists the equipment for sale in Datas.Player.main.equipsInStore through the inherited list. It
 * also wires a refresh button that, after confirmation, calls RefreshEquipStore and redraws. The
 * list is redrawn on every enable and whenever an added equip leaves the rendered count different
 * from the store's count.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class EquipStoreList : EquipDynamicList {
    public UITab tabButton;
    public BuyButton refreshButton;

    void Awake ()
    {
        // 초기화 한번만
        foreach (Transform child in scrollRect.content)
        {
            // Only active children are destroyed, which clears items placed in the content while
            // leaving inactive ones.
            if (child.gameObject.activeSelf) Destroy(child.gameObject);
        }

        // 갱신버튼 설정
        var upgradeBase = Datas.UpgradeBase.GetBase("EquipBuyRefresh");
        // At level 0 the refresh upgrade first runs StartLevelUpProgress(true), and only then is
        // the button bound to it.
        if (upgradeBase.currentLevel == 0)
            upgradeBase.StartLevelUpProgress(true);
        refreshButton.Init(upgradeBase, () => refreshButton.ConfirmQuestionWithAfterAction(Localization.Format("판매목록을 갱신하시겠습니까?"), () => Datas.Player.main.RefreshEquipStore(), UpdateUI, true));
    }

	void OnEnable()
    {
        Datas.Player.AddedEquipEvent += AddedEquipEvent;
        refreshButton.gameObject.SetActive(true);
        scrollRect.normalizedPosition = new Vector2(0, 1); // 제일 위로 스크롤 초기화
        UpdateUI();
    }
  
    void OnDisable()
    {
        Datas.Player.AddedEquipEvent -= AddedEquipEvent;
        refreshButton.gameObject.SetActive(false);
        ClearItems();
    }

    void AddedEquipEvent(Datas.Equip equip)
    {
        // Redraws only when the rendered item count no longer matches the store list.
        if (equipListItems.Count != Datas.Player.main.equipsInStore.Count)
            UpdateUI();
    }

    protected override void UpdateUI()
    {
        base.UpdateUI();
    }

    protected override List<Datas.Equip> Equips()
    {
        return Datas.Player.main.equipsInStore;
    }

    protected override EquipListItem.ListType EquipListType()
    {
        return EquipListItem.ListType.Store;
    }
}
