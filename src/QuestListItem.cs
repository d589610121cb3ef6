/*
 * Shows one quest row bound to an UpgradeBase: title, progress bar, progress text, claim button
 * and reward amount. Create instantiates the prefab, stores the base, parents the row and draws
 * it. While enabled, the row subscribes to player quest and mail events; it redraws when its own
 * quest code updates or on any mail event. Claiming calls RewardQuest on the player and redraws.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class QuestListItem : MonoBehaviour
{
    public Image iconImage;
    public Text titleText;
    public Text descriptionText;
    public Image fillImage;
    public Button rewardButton;
    public Text buttonText;
    public Image rewardTreasureIcon;
    public Text rewardValueText;
    public Image dim;


    private Datas.UpgradeBase upgradeBase;



    #region MONO
    public static QuestListItem Create(Transform parent, Datas.UpgradeBase upgradeBase)
    {
        GameObject obj = UnityEngine.GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/QuestListItem"));
        QuestListItem item = obj.GetComponent<QuestListItem>();

        item.upgradeBase = upgradeBase;

        obj.transform.SetParent(parent, false);
        obj.SetActive(true);

        item.UpdateUI();

        return item;
    }

    private void OnEnable()
    {
        // Subscriptions are paired with removals in OnDisable, so disabled or destroyed rows stop
        // receiving events.
        Datas.Player.UpdatedQuestEvent += this.UpdatedQuestEvent;
		Datas.Player.UpdatedMailEvent += UpdatedMailEvent;

        this.UpdateUI();
    }

    private void OnDisable()
    {
        Datas.Player.UpdatedQuestEvent -= this.UpdatedQuestEvent;
		Datas.Player.UpdatedMailEvent -= UpdatedMailEvent;
	}
    #endregion MONO


	#region BUILTIN
	private void UpdatedMailEvent()
	{
		UpdateUI();
	}

	private void UpdateUI()
    {
        // The early return covers OnEnable running before Create has stored the base.
        if (this.upgradeBase == null)
            return;

		if (this.upgradeBase.isMaxLevel())
		{
			// At max level the title shows the value for currentLevel - 1, the bar is full and the
			// claim button is hidden.
			this.titleText.text = string.Format(this.upgradeBase.name, this.upgradeBase.GetValue(this.upgradeBase.currentLevel - 1));
			this.fillImage.fillAmount = 1.0f;
			this.descriptionText.text = Localization.Format("보상완료");
			this.rewardButton.gameObject.SetActive(false);

		}
		else
		{
			double currentQuestValue = Datas.Player.main.questValues[this.upgradeBase.code];
			double requireQuestValue = this.upgradeBase.GetValue();

			// Example: 3 of 5 gives 0.6; 7 of 5 gives 1.4, which the next line clamps to 1.0.
			double fillAmount = (float)currentQuestValue / (float)requireQuestValue;

			if (fillAmount > 1.0) fillAmount = 1.0;

			

			// The base's name is a format string that takes the required value as {0}.
			this.titleText.text = string.Format(this.upgradeBase.name, requireQuestValue);
			this.fillImage.fillAmount = (float)fillAmount;
			this.descriptionText.text = currentQuestValue + " / " + requireQuestValue;

			// Claiming is only possible once progress reaches the requirement; the dim overlay
			// shows otherwise.
			this.rewardButton.interactable = currentQuestValue >= requireQuestValue;
			dim.enabled = !rewardButton.interactable;

			this.rewardTreasureIcon.sprite = SceneSingleton<ResourceManager>.Instance.GetJewelSprite(this.upgradeBase.jewelType, string.Empty);

			double price = this.upgradeBase.GetLvUpPrice();

			this.rewardValueText.text = price.ToString();

			Datas.MailData mailData;
			// Daily codes with a QuestEvent mail event add its reward value as a multiplier,
			// truncated to int; for example, price 50 and value 2 read "50 x2".
			if (this.upgradeBase.code.StartsWith("QuestDay"))
			{
				if(Singleton<Datas.DataManager>.Instance.mailEvents.TryGetValue("QuestEvent", out mailData))
				{
					// 일일 퀘스트일때 추가 보상이 있으면 퀘스트 거리가 몇 개인지 출력해준다.
					rewardValueText.text += " x" + (int)(double)mailData.rewardValue;
				}
			}

			// Shown again because the max-level branch hides it.
			this.rewardButton.gameObject.SetActive(true);
		}
    }

    public void TouchedRewardButton()
    {
        Datas.Player.main.RewardQuest(this.upgradeBase.code);
        UpdateUI();
    }

    /// <summary>
    /// Quest events carry a quest code, and only the row with that code redraws.
    /// </summary>
    private void UpdatedQuestEvent(string code)
    {
        if(this.upgradeBase != null && this.upgradeBase.code == code)
            this.UpdateUI();
    }
	#endregion BUILTIN
}
