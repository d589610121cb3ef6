/*
 * Shows one mail's text and reward in a panel shared by all list rows, and lets the player claim
 * the reward. Show stores the mail and refreshes the UI, and TouchedRewardButton claims the reward
 * at most once before closing.
 */
using UnityEngine;
using Datas;
using UnityEngine.UI;

public class MailListDetail : MonoBehaviour {
    private MailData mailData;
    public Text descriptionText;
    public CanvasGroup rewardPanelGroup;
    public Image rewardIcon;
    public Text rewardText;
    public Button rewardButton;
    public Text rewardButtonText;
    public ScrollRect scrollRect;

    public void Show(MailData mailData) {
        gameObject.SetActive(true);
        this.mailData = mailData;
        UpdateUI();
    }

    void UpdateUI() {
        // Mail with an empty description shows its title instead.
        if (mailData.description.Length != 0) {
            descriptionText.text = mailData.description;
        } else {
            descriptionText.text = mailData.title;
        }
        scrollRect.verticalNormalizedPosition = 1f;

        rewardIcon.sprite = mailData.treasure.GetIconSprite();
        rewardText.text = mailData.treasure.GetColorTitle();
        // The claim button is disabled, relabeled and dimmed to half alpha once the reward has
        // been received.
        rewardButton.interactable = !mailData.IsReward();
        rewardButtonText.text = mailData.IsReward() ? Localization.Format("수령완료") : Localization.Format("받기");
        rewardPanelGroup.alpha = mailData.IsReward() ? 0.5f : 1f;
    }

    public void TouchedCloseButton() {
        gameObject.SetActive(false);
    }

    public void TouchedRewardButton() {
        // The IsReward guard keeps a reward from being claimed twice, and the panel closes either
        // way.
        if (!mailData.IsReward()) {
            mailData.ReceiveReward();
        }
        TouchedCloseButton();
    }
}
