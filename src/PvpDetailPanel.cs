/*
 * Shows a PvP match panel for one Stage. Show fills it in and locks the close button for one
 * second. Closing then either prompts about a reward box, or returns to the expedition; an
 * unfinished stage asks for confirmation first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Datas;

public class PvpDetailPanel : SceneSingleton<PvpDetailPanel> {
	public PvpPlayerPanel allyPanel;
	public PvpPlayerPanel enemyPanel;
	public Button closeButton;
	public Text title;
	Stage stage;
	static System.Action<bool> aim;

	public void Show(Stage stage) {
		this.stage = stage;
		this.gameObject.SetActive(true);
		UpdateUI();
		// Set after Show activates the panel; StartShowCloseButton turns the button back on after
		// one second of scaled time.
		closeButton.interactable = false;

		GetComponent<Animator>().SetTrigger("Start");
		StartCoroutine(StartShowCloseButton());
	}

	IEnumerator StartShowCloseButton() {
		yield return new WaitForSeconds(1.0f);
		closeButton.interactable = true;
	}

	public void Hide() {
		this.gameObject.SetActive(false);
	}

	void UpdateUI() {
		title.text = stage.GetTitle();
		allyPanel.UpdateUI(stage.playerRank);
		enemyPanel.UpdateUI(stage.pvpEnemyRank);
	}

	public void TouchedCloseButton() {
		if (stage.isEndStage == true) {
			if (BattleField.Instance.IsExistRewardBox() == true) {
				// 버튼 눌러달라고 메시지 하나 띄워주고
				MFMsgBox.Show(Localization.Format("보상상자를 터치해서 열어보세요!"), string.Empty, null, null, null);
			}
			else {
				// The && short-circuits, so the ad is attempted only when no live enemies remain,
				// and the bot check runs only if the ad was not shown.
				if (BattleField.Instance.GetAllLiveEnemyCount() == 0 &&
					Singleton<GameManager>.Instance.ShowAdmob(true, 2) == false) {
					BotBlockPanel.CheckAndShow();
				}

				// This runs even when enemies remain or an ad was shown.
				BattleField.Instance.StartFellowshipStage();
			}
		}
		else {
			MFMsgBox.ShowOkCancel(Localization.Format("진행을 중단하고 원정으로 돌아가시겠습니까? 대전은 패배로 기록됩니다"), string.Empty, (bool isOk) => {
				if (isOk == true) {
					// The defeat is recorded before the expedition restarts; cancelling changes
					// nothing.
					BattleField.Instance.DefeatStage();
					BattleField.Instance.StartFellowshipStage();
				}
			});
		}
	}
}
