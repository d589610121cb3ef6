/*
 * Drives one shop row for an upgrade or product, choosing the buy button's label and state from
 * the product code and its level. UpdateUI handles three cases: ad removal on Android, which is a
 * download link; an owned daily pack, which is a daily claim; and ordinary products, which show a
 * price or purchased. TouchedBuyButton carries out the matching action, and the UpdateUIAction
 * delegate is invoked when this product's upgrade level changes.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class MoneyBuyListItem : MonoBehaviour {
	public Image iconImage;
	public Text titleText;
	public Text descriptionText;
	public Button buyButton;
	public UpgradeBase upgradeBase;
	/// <summary>
	/// Starts as an empty delegate so it can be invoked before a caller assigns a real refresh.
	/// </summary>
	public System.Action UpdateUIAction = delegate { };

	public static MoneyBuyListItem Create(Transform parent, UpgradeBase upgradeBase) {
		GameObject go = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MoneyBuyListItem"));
		MoneyBuyListItem item = go.GetComponent<MoneyBuyListItem>();
		item.upgradeBase = upgradeBase;
		go.transform.SetParent(parent, false);
		// Create does not call UpdateUI; the caller supplies the icon and texts.
		go.SetActive(true);
		return item;
	}

	public void UpdateUI(Sprite icon, string title, string description) {
		iconImage.sprite = icon;
		titleText.text = title;
		descriptionText.text = description;

        // On Android an unowned ad-removal product turns into a download button instead of a
        // purchase.
        if (upgradeBase.code.EndsWith("noads") && Singleton<GameManager>.Instance.buildInfo.platform == "Android" && !upgradeBase.isMaxLevel()) {
            buyButton.GetComponentInChildren<Text>().text = Localization.Format("다운로드");
            buyButton.interactable = true;
            return;
        }
		if (upgradeBase.code.EndsWith("dailypack") && upgradeBase.isMaxLevel()) {
			// The label shows the next day to claim, so with 2 rewards already claimed it reads
			// day 3.
			buyButton.GetComponentInChildren<Text>().text = Localization.Format("{0}일차\n받기", (int)Player.main.dailyPackReward + 1);
            // A claim is available once the start date plus the number of claimed days has arrived
            // on the server clock, compared as local dates. For example, with a start on day D and
            // 2 claims, it opens on D+2.
            if (Player.main.dailyPackStart.ToLocalTime().Date.AddDays(Player.main.dailyPackReward) <= MFHttpManager.ServerNow.ToLocalTime().Date) {
                buyButton.interactable = true;
            } else {
                buyButton.interactable = false;
            }
            return;
		}

		// Any other product is disabled as purchased when maxed, or shows its store price
		// otherwise.
		if (upgradeBase.isMaxLevel()) {
			buyButton.interactable = false;
			buyButton.GetComponentInChildren<Text>().text = Localization.Format("구매완료");
		} else {
			buyButton.interactable = true;
            buyButton.GetComponentInChildren<Text>().text = Singleton<PurchaseManager>.Instance.GetProductPriceText(upgradeBase.code);
		}
	}

	void OnEnable() {
        Player.UpdatedUpgardeLevelEvent += UpdatedUpgardeLevelEvent;
    }

	void OnDisable() {
        Player.UpdatedUpgardeLevelEvent -= UpdatedUpgardeLevelEvent;
	}

	void UpdatedUpgardeLevelEvent(string code, double value) {
		// Only level changes for this row's code trigger a refresh.
		if (upgradeBase.code == code) {
			UpdateUIAction();
		}
	}

	public void TouchedBuyButton() {
        if (upgradeBase.code.EndsWith("noads") && Singleton<GameManager>.Instance.buildInfo.platform == "Android" && !upgradeBase.isMaxLevel()) {
            // 사용자 데이터 저장
            Singleton<DataManager>.Instance.SaveWithServerRetry(() => Application.OpenURL("https://play.google.com/store/apps/details?id=com.raldara.infinity"), null);
            return;
        }
        if (upgradeBase.code.EndsWith("dailypack") && upgradeBase.isMaxLevel()) {
			// Grants the pack's daily jewel value, tagged with the claim index before it is
			// incremented.
			Player.main.AddJewel(upgradeBase.GetValue(), Jewel.Type.Diamond, string.Empty, "dailypack_" + Player.main.dailyPackReward, true);
			Player.main.dailyPackReward++;
            // After the last claim, the counter and the upgrade level return to 0, so the pack can
            // be bought again. For example, with a custom value of 30, the 30th claim resets both.
            if (Player.main.dailyPackReward >= upgradeBase.GetCustomValue()) {
                Player.main.dailyPackReward = 0;
                Player.main.SetUpgradeValue(upgradeBase.code, 0);
            }
            UpdateUIAction();
            return;
		}
        // Every other case goes through PurchaseManager with the product code.
        Singleton<PurchaseManager>.Instance.BuyProductID(upgradeBase.code);
    }
}
