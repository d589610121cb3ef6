/*
 * Battle heads-up panel. OnEnable subscribes to Player events and OnDisable unsubscribes; most of
 * those events lead to UpdateUI, which redraws the stage and fellowship labels and, while open,
 * the folding stat panel. Waking the king boss builds an HP bar with skill icons, and Update
 * shrinks the bar each frame until the boss dies. Messages from AddNotificationText, including
 * those sent by TreasureBar, go into a queue that a coroutine shows one at a time. The panel also
 * keeps the mail badge and event list current, shows result notices and stage time limits,
 * persists the auto-skill toggle, and opens popups under UIOver's popup container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class TopPanel : SceneSingleton<TopPanel>
{
	public Text stageText;
	public Text eventText;
	public Text nextFellowshipText;

	// 하단 정보 표시 패널
	public GameObject foldingInfoPanel;
    public Text offensiveSumText;
    public Text defenceSumText;
    public Text exploreSumText;
    public Text goldFindSumText;
    public Text equipFindSumText;
    public Text materialFindSumText;

    // Boss HP
    public GameObject bossHpBar;
    public Image bossHpBarImage;
    public Text bossHpBarText;
    public List<Image> skillImages;
    /// <summary>
    /// First-in, first-out list of pending messages. It is a field, so unsent messages survive
    /// while the panel is disabled.
    /// </summary>
    private Queue<string> notificationTextQueue = new Queue<string>();
    /// <summary>
    /// Set by SetBoss and cleared on stage arrival or when the boss dies. Update drives the HP bar
    /// only while it is non-null.
    /// </summary>
    private Creature bossCreature;

    // 보상 팝업
    public GameObject resultNotice;
    public Text limitTime;
    public Text resultNoticeText;
    public List<Text> resultSubTexts;

    // 자동스킬 관련
    public RectTransform skillButtonParent;
    public Toggle autoSkillToggle;
    public Button autoSkillLockButton;

    // 우편함 패널
    public Image mailBoxNewImage;

	void Awake () {
		bossHpBar.SetActive(false);
		resultNotice.SetActive(false);
	}

	void Start() {
		InitAutoSkill();
	}

	void OnEnable () {
        Player.ArrivedStageEvent += this.ArrivedStageEvent;
        Player.WakeUpCreatureEvent += this.WakeUpCreatureEvent;
		Player.UpdatedHeroEvent += this.UpdatedHeroEvent;
		Player.DieOrLiveCreatureEvent += this.DieOrLiveCreatureEvent;
        Player.UpdatedMailEvent += this.UpdatedMailEvent;
		Player.UpdatedPassiveAbility += this.UpdatedPassiveAbility;
        // Called directly so that the mail badge and event text are correct on enable, before any
        // mail event arrives.
        this.UpdatedMailEvent ();
		// Started by name on each enable. Unity stops it on disable, and any queued messages wait
		// for the next run.
		StartCoroutine ("StartTreasureNotification");
	}

	void OnDisable () {
        Player.ArrivedStageEvent -= this.ArrivedStageEvent;
        Player.WakeUpCreatureEvent -= this.WakeUpCreatureEvent;
		Player.UpdatedHeroEvent -= this.UpdatedHeroEvent;
		Player.DieOrLiveCreatureEvent -= this.DieOrLiveCreatureEvent;
        Player.UpdatedMailEvent -= this.UpdatedMailEvent;
		Player.UpdatedPassiveAbility -= this.UpdatedPassiveAbility;
	}

	private void UpdatedMailEvent() {
		bool isNew = false;
		// The new-mail badge shows if at least one mail is neither a reward nor an event; the loop
		// stops at the first match.
		foreach (MailData data in DataManager.Instance.mailDatas) {
			if (data.IsReward() == false && data.IsEvent() == false) {
				isNew = true;
				break;
			}
		}
		mailBoxNewImage.gameObject.SetActive(isNew);

        string eventTitles = string.Empty;
        // Event titles are joined by newlines and prefixed with a tag, e.g. titles A and B give
        // "[EVENT]", "A" and "B" on three lines. With no events the label is hidden.
        foreach (MailData data in DataManager.Instance.mailEvents.Values) {
            if (eventTitles.Length > 0) {
                eventTitles += "\n";
            }
            eventTitles += (string)data.title;
        }
        if (eventTitles.Length > 0) {
            eventText.gameObject.SetActive(true);
            eventTitles = "[EVENT]\n" + eventTitles;
            eventText.text = eventTitles;
        } else {
            eventText.gameObject.SetActive(false);
        }

	}

    private void InitAutoSkill() {
        // Restores the state that ChangedAutoSkillToggle saved under the same key, and defaults to
        // off.
        autoSkillToggle.isOn = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool("AutoSkill", false);

        // Below two fellowships the lock button stays visible, and clicking it only shows an
        // explanatory message; otherwise it is hidden.
        if (Player.main.fellowshipCount < 2) {
            autoSkillLockButton.onClick.AddListener(delegate() {
                MFMsgBox.Show(Localization.Format("마을 귀환 1회 후 사용할 수 있습니다(귀환은 {0}스테이지 이후 가능)", Player.ReturnMinStage), string.Empty);
            });
        } else {
            autoSkillLockButton.gameObject.SetActive(false);
        }
    }

	private void UpdatedHeroEvent(Creature creature) {
		UpdateUI();
	}

	private void DieOrLiveCreatureEvent(CreatureSprite creatureSprite) {
		UpdateUI();
	}

	private void UpdatedPassiveAbility() {
		UpdateUI();
	}

	private void ArrivedStageEvent(Stage stage) {
		// Drops the previous stage's boss so that Update stops resizing the bar, and hides the
		// boss and result UI for the new stage.
		bossCreature = null;
		bossHpBar.SetActive(false);
		resultNotice.SetActive(false);

		if (!Player.main.IsEquipSpace()) {
            this.AddNotificationText(Localization.Format("장비가방이 가득 찼습니다. 필요없는 장비를 분해해주세요"));
		}
        
		// 스테이지의 제한 시간이 있다면 그 시간을 가운데 정보 패널에 출력한다.
		if (SceneSingleton<BattleField>.Instance.stageInfo.limitTime > 0f) {
			limitTime.gameObject.SetActive(true);
			// The first display rounds up, e.g. a 29.2-second limit shows 30.
			limitTime.text = Mathf.CeilToInt((float)SceneSingleton<BattleField>.Instance.stageInfo.limitTime).ToString();
			StartCoroutine(StartLimitTimeCheak());
		} else {
			limitTime.gameObject.SetActive(false);
			StopCoroutine(StartLimitTimeCheak());
		}

		UpdateUI();
	}

	private IEnumerator StartLimitTimeCheak () {
		while (true) {
			// Polls five times a second. The label shows the remaining time rounded up, and shows
			// the localized end text only when the time is exactly 0.
			yield return new WaitForSeconds(0.2f);
            float currentTime = (float)SceneSingleton<BattleField>.Instance.stageInfo.currentTime;
			if (currentTime == 0f) {
                limitTime.text = Localization.Format("시간종료");
			} else {
				limitTime.text = Mathf.CeilToInt(currentTime).ToString();
			}
		}
	}

	public void ShowResultNotice (string noticeText, List<string> subTexts = null) {
		resultNotice.gameObject.SetActive(true);
		resultNoticeText.text = noticeText;
		// Fills the sub-text slots in order from subTexts. Extra entries are ignored and unused
		// slots are blanked, e.g. three slots with one entry leave two empty; a null list blanks
		// every slot.
		for (int index = 0; index < resultSubTexts.Count; ++index) {
			if (subTexts != null && index < subTexts.Count) {
				resultSubTexts[index].text = subTexts[index];
			} else {
				resultSubTexts[index].text = string.Empty;
			}
		}
		resultNotice.GetComponent<Animator>().SetTrigger("Show");
	}

	public void HideResultNotice () {
		resultNotice.gameObject.SetActive(false);
	}

	private void WakeUpCreatureEvent (CreatureSprite creatureSprite) {
		// Only the king boss gets the HP bar; other creatures that wake up are ignored.
		if (SceneSingleton<BattleField>.Instance.IsKingBoss(creatureSprite)) {
            SetBoss(creatureSprite.creature);
		}
	}

    public void SetBoss(Creature creature) {
		// 보스 체력바를 구성한다.
		bossCreature = creature;
		bossHpBar.gameObject.SetActive(true);
        bossHpBarText.text = SceneSingleton<BattleField>.Instance.stageInfo.GetBossTitle();

		foreach (Image image in skillImages) {
			image.gameObject.SetActive(false);
		}
		int skillCount = 0;
		// Passive skills with no SkillBase are skipped without using an icon slot, so the icons
		// stay packed from slot 0.
		for (int index = 0; index < creature.passiveSkillCodes.Count; ++index) {
			string code = (string)creature.passiveSkillCodes[index];
			SkillBase skillBase = SkillBase.GetBase(code);
			if (skillBase != null) {
				skillImages[skillCount].gameObject.SetActive(true);
				skillImages[skillCount].sprite = ResourceManager.Instance.GetSkillSprite(skillBase.abilityName, false);
				skillCount++;
			}
		}

		// A buff skill that has a cycle takes the next free slot after the passive icons.
		if (creature.buffSkill.buffCycle != Datas.SkillBase.BuffCycle.None) {
			skillImages[skillCount].gameObject.SetActive(true);
			skillImages[skillCount].sprite = ResourceManager.Instance.GetSkillSprite(creature.buffSkill.rsCode, false);
			skillCount++;
		}

		bossHpBar.GetComponent<Animator>().SetTrigger("Show");
    }

	void Update() {
		if (bossCreature != null) {
			if (bossCreature.IsLive() == true) {
				// Bar width is 30 plus 340 times the HP rate, e.g. a rate of 0.5 gives 200 and
				// full HP gives 370.
				bossHpBarImage.rectTransform.sizeDelta = new Vector2(30f + 340f * (float)bossCreature.GetHpRate(), bossHpBarImage.rectTransform.sizeDelta.y);
			} else {
				bossHpBarImage.rectTransform.sizeDelta = new Vector2(0f, bossHpBarImage.rectTransform.sizeDelta.y);
				bossHpBar.GetComponent<Animator>().SetTrigger("Hide");
				// Clearing the boss makes the zero width and the Hide trigger happen only once.
				bossCreature = null;
			}
		}
	}

	public void UpdateUI () {
		nextFellowshipText.text = Localization.Format("{0}번째 원정대", Player.main.fellowshipCount);
		if (SceneSingleton<BattleField>.Instance.stageInfo.IsFellowshipStage()) {
            stageText.text = Localization.Format("STAGE {0}", SceneSingleton<BattleField>.Instance.stageInfo.level);
		} else {
			stageText.text = string.Empty;
		}

        // Stat sums are computed only while the folding panel is open.
        // TouchedFoldingInformationButton calls this after opening the panel, so the values are
        // fresh.
        if (foldingInfoPanel.activeSelf) {
            offensiveSumText.text = Localization.Format("전투 {0}", CurrencyConverter.ToExtensionCurrencyString(SceneSingleton<BattleField>.Instance.GetBattleOffensivePoint()));
            defenceSumText.text = Localization.Format("생존 {0}", CurrencyConverter.ToExtensionCurrencyString(SceneSingleton<BattleField>.Instance.GetBattleDefencePoint()));
            exploreSumText.text = Localization.Format("탐험 {0}", CurrencyConverter.ToExtensionCurrencyString(SceneSingleton<BattleField>.Instance.GetBattleExplorePoint()));
            // Find rates use the percent format, e.g. 0.25 shows as 25%.
            goldFindSumText.text = Localization.Format("골드 {0}", SceneSingleton<BattleField>.Instance.GetBattleGoldFind().ToString("0%"));
            equipFindSumText.text = Localization.Format("장비 {0}", SceneSingleton<BattleField>.Instance.GetBattleEquipFind().ToString("0%"));
            materialFindSumText.text = Localization.Format("재료 {0}", SceneSingleton<BattleField>.Instance.GetBattleMaterialFind().ToString("0%"));
        }
	}

    public void TouchedFoldingInformationButton() {
        this.foldingInfoPanel.SetActive(!this.foldingInfoPanel.activeSelf);
        UpdateUI();
    }

	public void ChangedAutoSkillToggle () {
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool("AutoSkill", this.autoSkillToggle.isOn);
	}

    public bool IsAutoSkill() {
        return this.autoSkillToggle.isOn;
    }

	public void AddNotificationText (string text) {
        this.notificationTextQueue.Enqueue(text);
	}

    // 팝업 UI에서 추가되는 Text 메시지
    private System.Collections.IEnumerator StartTreasureNotification() {
        // Checks every 0.1 seconds and shows one queued message at the treasure bar's position,
        // then waits 0.3 seconds, so a burst of messages comes out about 0.4 seconds apart.
        while (true) {
            yield return new WaitForSeconds(0.1f);
            if (this.notificationTextQueue.Count > 0) {
                NotificationPanel.Create(this.notificationTextQueue.Dequeue(), SceneSingleton<TreasureBar>.Instance.transform.position, 0f);
                yield return new WaitForSeconds(0.3f);
            }
        }
    }

	public void TouchedMailBoxButton() {
		SingleInstanceUI<MailBoxPanel>.Instance.Show(SceneSingleton<UIOver>.Instance.popupContainer);
	}

	public void TouchedEquipBookButton () {
		SingleInstanceUI<EquipBookPanel>.Instance.Show (SceneSingleton<UIOver>.Instance.popupContainer);
	}

	public void TouchedSettingButton () {
		SingleInstanceUI<SettingsPanel>.Instance.Show (SceneSingleton<UIOver>.Instance.popupContainer);
	}
}
