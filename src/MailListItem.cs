/*
 * Displays one mail row showing the reward icon, title, local send time and claimed state, and
 * opens the shared detail view on tap. While enabled, the row listens to Player.UpdatedMailEvent
 * and refreshes itself whenever mail data changes.
 */
using UnityEngine;
using Datas;
using UnityEngine.UI;

public class MailListItem : MonoBehaviour {
    public Image icon;
    public Image checkedIcon;
    public CanvasGroup canvasGroup;
    public Text title;
    public Text dateText;

    MailData mailData;
    MailListDetail mailListDetail;

    /// <summary>
    /// Data and the detail view are assigned before UpdateUI, which needs mailData, and before the
    /// row is parented and activated.
    /// </summary>
    public static MailListItem Create(Transform parent, MailData mailData, MailListDetail mailListDetail) {
        GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/UI/MailListItem"));
        MailListItem mailListItem = go.GetComponent<MailListItem>();
        mailListItem.mailListDetail = mailListDetail;
        mailListItem.mailData = mailData;
        mailListItem.UpdateUI();
        go.transform.SetParent(parent, false);
        go.SetActive(true);
        return mailListItem;
    }

    void OnEnable() {
        // Subscribing only while enabled, and unsubscribing in OnDisable, keeps disabled or
        // destroyed rows from handling the static event.
        Player.UpdatedMailEvent += UpdatedMailEvent; ;
    }

    void OnDisable() {
        Player.UpdatedMailEvent -= UpdatedMailEvent; ;
    }

    void UpdatedMailEvent() {
        UpdateUI();
    }

    public void UpdateUI() {
        icon.sprite = mailData.treasure.GetIconSprite();
        checkedIcon.gameObject.SetActive(mailData.IsReward());
        title.text = mailData.title;
        // Converts to local time and formats it as month/day hours:minutes, for example 3/7 14:05.
        dateText.text = mailData.createdTime.ToLocalTime().ToString("M/d HH:mm");
        // Claimed mail is drawn at half alpha, and the checked icon marks it.
        if (mailData.IsReward()) {
            canvasGroup.alpha = 0.5f;
        } else {
            canvasGroup.alpha = 1f;
        }
    }

    public void TouchedDetailButton() {
        mailListDetail.Show(mailData);
    }
}
