/*
 * Store tab that lists pets for sale, built on EquipDynamicList, which renders what Equips()
 * returns as Store-type list items. Awake clears the active placeholder children and binds the
 * refresh button to its upgrade. OnEnable subscribes to jewel events, shows or hides the list
 * according to the player's progress, and redraws it. OnDisable unsubscribes and clears the items.
 */
using System;
using System.Collections.Generic;
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class StorePetList : EquipDynamicList {
    public UITab tabButton;
    public BuyButton refreshButton;
    public GameObject noEquipPanel;

    private void Awake() {
        // Only active children of the content are destroyed; inactive ones stay.
        foreach (Transform child in scrollRect.content) {
            if (child.gameObject.activeSelf) {
                Destroy(child.gameObject);
            }
        }

        // An upgrade at level 0 is started before the button is bound to it.
        UpgradeBase refreshUpgrade = UpgradeBase.GetBase("PetBuyRefresh");
        if (refreshUpgrade.currentLevel == 0) {
            refreshUpgrade.StartLevelUpProgress(true);
        }
        // Pressing the button asks for confirmation. On yes the pet store is refreshed, and the
        // after-action then redraws the list.
        refreshButton.Init(refreshUpgrade, () => {
            refreshButton.ConfirmQuestionWithAfterAction(Localization.Format("판매목록을 갱신하시겠습니까?"), ()=>{
                Player.main.RefreshPetStore();
            }, () => {
                this.UpdateUI();
            });
        });
    }

    private void OnEnable() {
        Player.AddedJewelEvent += this.AddedJewelEvent;
        refreshButton.gameObject.SetActive(true);
        scrollRect.normalizedPosition = new Vector2(0, 1);

        // Below a top cleared stage of 500, the list and the refresh button are hidden and the
        // empty panel shows instead.
        if (Player.main.topClearStage >= 500) {
            refreshButton.gameObject.SetActive(true);
            scrollRect.content.gameObject.SetActive(true);
            noEquipPanel.gameObject.SetActive(false);
        } else {
            refreshButton.gameObject.SetActive(false);
            scrollRect.content.gameObject.SetActive(false);
            noEquipPanel.gameObject.SetActive(true);
        }

        UpdateUI();
    }

    private void OnDisable() {
        Player.AddedJewelEvent -= this.AddedJewelEvent;
        refreshButton.gameObject.SetActive(false);
        ClearItems();
    }

    private void AddedJewelEvent (Jewel.Type type, string code, double value) {
        if (type == Jewel.Type.PetPiece) {
            // Only pet-piece events count. A redraw happens only when the shown item count differs
            // from the store's count, e.g. 6 items shown against 5 stored.
            if (equipListItems.Count != Player.main.petsInStore.Count) {
                UpdateUI();
            }
        }
    }

    protected override void UpdateUI() {
        base.UpdateUI();
    }

    protected override List<Equip> Equips() {
        return Player.main.petsInStore;
    }

    protected override EquipListItem.ListType EquipListType() {
        return EquipListItem.ListType.Store;
    }
}
