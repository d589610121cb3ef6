/*
 * Builds one row of a buy list from the BuyListItem prefab under a parent and fills its icon and
 * texts. Create stores the upgrade, tint colour and animation flag, and SetUI, called later,
 * applies the texts and passes the flag to the animator.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BuyListItem : MonoBehaviour
{
    public Image iconImage;
    public Text titleText;
    public Text descriptionText;
    public BuyButton buyButton;
    public System.Action UpdateUIAction;
    public Datas.UpgradeBase upgradeBase;

    public Image effectImage;
    public Animator effectAnimator;

    bool isAnimate;

    public static BuyListItem Create(Transform parent, Datas.UpgradeBase upgradeBase, Color color, bool isAnimate=false) {
        GameObject gameObj = Instantiate(Resources.Load<GameObject>("Prefabs/UI/BuyListItem"));
        BuyListItem item = gameObj.GetComponent<BuyListItem>();
        item.upgradeBase = upgradeBase;
        // Passing false keeps the prefab's local layout instead of its world position.
        gameObj.transform.SetParent(parent, false);
        gameObj.SetActive(true);
        item.effectImage.color = color;
        item.isAnimate = isAnimate;
        return item;
    }

    public void SetUI(Sprite icon, string title, string description) {
        this.iconImage.sprite = icon;
        this.titleText.text = title;
        this.descriptionText.text = description;
        // The flag set in Create only reaches the animator here.
        effectAnimator.SetBool("Rotate", isAnimate);
    }
}
