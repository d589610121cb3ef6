/*
 * Store tab that lists skins for sale on top of EquipDynamicList, with a refresh button bound to
 * its upgrade in Awake. Unlike the pet list, its content is always shown. It redraws on enable and
 * whenever an added equip leaves its item count out of step with the store.
 */
using System;
using System.Collections.Generic;
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class StoreSkinList : EquipDynamicList {
    public UITab tabButton;
    public BuyButton refreshButton;

    private void Awake() {
        // Only active children of the content are destroyed; inactive ones stay.
        foreach (Transform child in scrollRect.content) {
            if (child.gameObject.activeSelf) {
                Destroy(child.gameObject);
            }
        }

        UpgradeBase refreshUpgrade = UpgradeBase.GetBase("SkinBuyRefresh");
        if (refreshUpgrade.currentLevel == 0) {
            refreshUpgrade.StartLevelUpProgress(true);
        }
        // Confirming refreshes the skin store, and the after-action redraws the list.
        refreshButton.Init(refreshUpgrade, () => {
            refreshButton.ConfirmQuestionWithAfterAction(Localization.Format("판매목록을 갱신하시겠습니까?"), ()=>{
                Player.main.RefreshSkinStore();
            }, () => {
                this.UpdateUI();
            });
        });
    }

    private void OnEnable() {
        Player.AddedEquipEvent += AddedEquipEvent;

        refreshButton.gameObject.SetActive(true);
        scrollRect.normalizedPosition = new Vector2(0, 1);
        UpdateUI();
    }

    private void OnDisable() {
        Player.AddedEquipEvent -= AddedEquipEvent;
        refreshButton.gameObject.SetActive(false);
        ClearItems();
    }

    private void AddedEquipEvent(Equip equip) {
        // Any added equip triggers this, but a redraw happens only when the shown count differs
        // from skinsInStore, e.g. 4 shown against 5 stored.
        if (equipListItems.Count != Player.main.skinsInStore.Count) {
            UpdateUI();
        }
    }

    protected override void UpdateUI() {
        base.UpdateUI();
    }

    protected override List<Equip> Equips() {
        return Player.main.skinsInStore;
    }

    protected override EquipListItem.ListType EquipListType() {
        return EquipListItem.ListType.Store;
    }
}
