/*
 * Shows the price of one upgrade on a button and carries out its purchase. Init stores the upgrade
 * and an optional tap action, UpdateUI chooses the price text and icon, and UpdateDim darkens and
 * disables the button when the level-up is not possible. While enabled, the button follows the
 * player's jewel and upgrade-level events to refresh itself, and for timed upgrades a coroutine
 * rewrites the remaining time every half second. A tap either runs the custom action or goes
 * through a store check, an optional confirmation box and an optional server save before levelling
 * up.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class BuyButton : MonoBehaviour {
    public Image dim;
    public Button button;
    public Image treasureIcon;

    public Text titleText;
    public Image backgroundImage;
    public Text priceText;
    public Text remainTimeText;
    public Datas.UpgradeBase upgradeBase;

    public bool isInit = false;

    /// <summary>
    /// Init overwrites this with its argument, so after an Init without an action it is null and
    /// OnTouched falls back to the default confirm flow.
    /// </summary>
    System.Action ConfirmCustomAction = () => { };

    public void Init(Datas.UpgradeBase upgradeBase, System.Action ConfirmAction = null) {
        this.upgradeBase = upgradeBase;
        this.ConfirmCustomAction = ConfirmAction;
        // The remaining-time label is optional and shown only for the two timed upgrade types.
        if (remainTimeText != null) {
            if (upgradeBase.type == Datas.UpgradeBase.Type.Progress || upgradeBase.type == Datas.UpgradeBase.Type.ProgressPaid) {
                remainTimeText.gameObject.SetActive(true);
            } else {
                remainTimeText.gameObject.SetActive(false);
            }
        }

        // Off and on again, so a button already active when its price comes runs OnEnable and follows the jewel and level events.
        this.gameObject.SetActive(false);
        this.gameObject.SetActive(true);
        isInit = true;
        UpdateUI();
    }

    void OnAwake() {
        this.gameObject.SetActive(false);
    }

    void OnEnable() {
        // Before Init there is no upgrade, so nothing subscribes and nothing is drawn.
        if (upgradeBase == null)
            return;

        Datas.Player.AddedJewelEvent += AddedJewelEvent;
        Datas.Player.UpdatedUpgardeLevelEvent += UpdatedUpgardeLevelEvent;
        UpdateUI();
    }

    void OnDisable() {
        Datas.Player.AddedJewelEvent -= AddedJewelEvent;
        Datas.Player.UpdatedUpgardeLevelEvent -= UpdatedUpgardeLevelEvent;
    }

    /// <summary>
    /// A change in the currency this upgrade costs can only change affordability, so only the dim
    /// state is refreshed.
    /// </summary>
    void AddedJewelEvent(Datas.Jewel.Type jewelType, string code, double value) {
        if (jewelType == upgradeBase.jewelType) {
            UpdateDim();
        }
    }
    /// <summary>
    /// A level change also changes the price or the max state, so the whole UI is redrawn.
    /// </summary>
    void UpdatedUpgardeLevelEvent(string key, double value) {
        if (upgradeBase.code == key) {
            UpdateUI();
        }
    }

    /// <summary>
    /// Loops until stopped; UpdateUI stops it by name before starting it, so repeated refreshes
    /// keep a single loop.
    /// </summary>
    IEnumerator StartTimeChecker() {
        while (true) {
            remainTimeText.text = upgradeBase.GetProgressTime();
            yield return new WaitForSeconds(0.5f);
        }
    }

    void UpdateDim() {
        // Diamond upgrades that are below max and not free stay clickable even when unaffordable,
        // so a tap can reach CheckGotoStore; all others dim when CanLevelUp is false.
        if (upgradeBase.jewelType == Datas.Jewel.Type.Diamond  && !upgradeBase.isMaxLevel() && upgradeBase.GetLvUpPrice() != 0f) {
            dim.enabled = false;
        } else {
            dim.enabled = !upgradeBase.CanLevelUp();
        }
        button.interactable = !dim.enabled;

    }

    void UpdateUI() {
        // The SetActive in Init runs OnEnable before isInit is set, so that first draw is skipped
        // and Init draws afterwards.
        if (!isInit)
            return;

        if (upgradeBase.type == Datas.UpgradeBase.Type.Progress || upgradeBase.type == Datas.UpgradeBase.Type.ProgressPaid ) {
            StopCoroutine("StartTimeChecker");
            StartCoroutine("StartTimeChecker");
        }

        treasureIcon.sprite = ResourceManager.Instance.GetJewelSprite(upgradeBase.jewelType, upgradeBase.jewelCode);
        priceText.color = ResourceManager.Instance.GetJewelColor(upgradeBase.jewelType);
        // Max level shows "MAX" and a zero price shows "FREE", both without icon; gold and hero
        // scrolls use the shortened currency string, pet pieces show owned/needed such as 3/10,
        // others the plain number.
        if (upgradeBase.isMaxLevel()) {
            priceText.text = "MAX";
            treasureIcon.gameObject.SetActive(false);
        } else {
            double price = upgradeBase.GetLvUpPrice();
            if (price == 0f) {
                priceText.text = "FREE";
                treasureIcon.gameObject.SetActive(false);
            } else {
                if (upgradeBase.jewelType == Datas.Jewel.Type.Gold || upgradeBase.jewelType == Datas.Jewel.Type.HeroScroll) {
                    priceText.text = CurrencyConverter.ToExtensionCurrencyString(price);
                } else if (upgradeBase.jewelType == Datas.Jewel.Type.PetPiece) {

                    priceText.text = string.Format("{0}/{1}", Datas.Player.main.GetJewel(upgradeBase.jewelType, upgradeBase.jewelCode), price);
                } else {
                    priceText.text = price.ToString();
                }
                treasureIcon.gameObject.SetActive(true);
            }
        }
        UpdateDim();
    }

    /// <summary>
    /// ProgressPaid finishes a running timer at once through LevelUp, otherwise starts a timer with
    /// true; Progress only starts a timer; other types level up immediately.
    /// </summary>
    public bool ConfirmIfCan() {
        if (upgradeBase.CanLevelUp() == false) {
            return false;
        }

        if (upgradeBase.type == Datas.UpgradeBase.Type.Progress) {
            upgradeBase.StartLevelUpProgress();
        }else if (upgradeBase.type == Datas.UpgradeBase.Type.ProgressPaid) {
            if (upgradeBase.IsProgress()) {
                upgradeBase.LevelUp();
            } else {
                upgradeBase.StartLevelUpProgress(true);
            }
        }else{
            upgradeBase.LevelUp();
        }
        UpdateUI();

        return true;
    }

    bool ConfirmIfCan(System.Action AfterOkAction) {
        if (ConfirmIfCan()) {
            if (AfterOkAction != null)
                AfterOkAction();

            return true;
        }
        return false;
    }

    /// <summary>
    /// When diamonds fall short, this offers the crystal store and returns true so callers stop
    /// before any purchase.
    /// </summary>
    public bool CheckGotoStore() {
        if (upgradeBase.jewelType == Datas.Jewel.Type.Diamond && upgradeBase.GetLvUpPrice() > Datas.Player.main.GetJewel(upgradeBase.jewelType)) {
            MFMsgBox.ShowOkCancel(Localization.Format("보유한 {0}이 부족합니다.\n상점으로 이동하시겠습니까?", Datas.Jewel.GetName(upgradeBase.jewelType)), "", (isOk) => {
                if (isOk) {
                    SceneSingleton<BottomPanel>.Instance.OpenCristalStore();
                }
            });
            return true;
        }
        return false;
    }

    /// <summary>
    /// The callback gets false at once when the store offer replaced the question; otherwise it
    /// receives the box's answer.
    /// </summary>
    public void ShowConfirmMsgBox(string questionTitle, System.Action<bool> msgBoxAction) {
        if (CheckGotoStore()) {
            msgBoxAction(false);
            return;
        }

        string priceCurrencyString = Datas.Player.main.GetJewelColorString(upgradeBase.jewelType, upgradeBase.GetLvUpPrice(), true);
        MFMsgBox.ShowOkCancel(Localization.Format("{0}\n(비용:{1})", questionTitle , priceCurrencyString), "", msgBoxAction);
    }

    /// <summary>
    /// With a save, the purchase runs in the first callback of SaveWithServerRetry and ShowAction
    /// in the second; PaidAction runs only if the level-up succeeded.
    /// </summary>
    void ConfirmWithSave(bool isNeedSave, System.Action PaidAction, System.Action ShowAction) {
        if (isNeedSave) {
            Datas.DataManager.Instance.SaveWithServerRetry(() => {
                ConfirmIfCan(PaidAction);
            }, () => {
                if (ShowAction != null) {
                    ShowAction();
                }
            });
        }else{
            ConfirmIfCan(PaidAction);
            if (ShowAction != null) {
                ShowAction();
            }
        }
    }

    public void ConfirmQuestionWithAfterAction(string questionTitle = null, System.Action AfterOkAction = null, System.Action ShowAction=null, bool isNeedSave=false) {
        if (CheckGotoStore()) {
            return;
        }

        if (questionTitle == null) {
            questionTitle = upgradeBase.name;
        }

        // Free upgrades skip the confirmation box and go straight to the purchase.
        if (upgradeBase.GetLvUpPrice() > 0) {
            ShowConfirmMsgBox(questionTitle, (isOk) => {
                if (isOk) {
                    ConfirmWithSave(isNeedSave, AfterOkAction, ShowAction);
                }
            });
        } else {
            ConfirmWithSave(isNeedSave, AfterOkAction, ShowAction);
        }

    }

    public void OnTouched() {
        if (ConfirmCustomAction != null) {
            ConfirmCustomAction();
        }else{
            ConfirmQuestionWithAfterAction(questionTitle:null, AfterOkAction:null, ShowAction:null, isNeedSave:false);
        }
    }
}
