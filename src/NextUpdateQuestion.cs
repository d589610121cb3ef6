/*
 * Questionnaire pop-up that appears once, after enough fellowships, and sends the selected answers
 * and free text to the server. The send button is enabled only while some answer exists. A
 * successful send grants diamonds, offers a review link and closes. Closing by any path records
 * the question key so CheckShow won't show it again.
 */
using System;
using System.Collections.Generic;
using Datas;
using UnityEngine.UI;

public class NextUpdateQuestion : SingleInstanceUI<NextUpdateQuestion>
{
	public static void CheckShow()
	{
		// Shows only with at least 4 fellowships and while this question's key is absent from
		// notiRewardedKeys.
		if (Player.main.fellowshipCount >= 4 && !Player.main.notiRewardedKeys.Contains(NextUpdateQuestion.questionKey))
		{
			NextUpdateQuestion.Instance.Show(SceneSingleton<UIOver>.Instance.popupContainer);
		}
	}

	public override void Show(UnityEngine.Transform parent)
	{
		base.Show(parent);
        SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenPanel", 1f);
	}

	public override void Hide()
	{
		// Recording the key here covers the close button and a successful send alike.
		Player.main.notiRewardedKeys.Add(NextUpdateQuestion.questionKey);
		base.Hide();
	}

	private void Awake()
	{
		// Toggles are collected once; ones added to the hierarchy later are not read.
		this.toggles = new List<Toggle>(base.GetComponentsInChildren<Toggle>());
	}

	private void Update()
	{
		bool active = false;
		foreach (Toggle toggle in this.toggles)
		{
			if (toggle.isOn)
			{
				active = true;
				break;
			}
		}
		// Free text counts as an answer, so any checked toggle or non-empty text enables sending.
		if (this.etcText.text.Length > 0)
		{
			active = true;
		}
		this.sendButtonDim.SetActive(!active);
		this.sendButton.interactable = active;
	}

	public void TouchedSendButton()
	{
		string answers = string.Empty;
		foreach (Toggle toggle in this.toggles)
		{
			if (toggle.isOn)
			{
				// Each checked toggle adds its label, e.g. labels X and Y with text Z give
				// "A:X&\nA:Y&\nETC:Z&\n".
				answers = answers + "A:" + toggle.GetComponentInChildren<Text>().text + "&\n";
			}
		}
		if (this.etcText.text.Length > 0)
		{
			answers = answers + "ETC:" + this.etcText.text + "&\n";
		}
		PrefabSingleton<LoadingPanel>.Instance.StartProcess();
		Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "set_answers.php", new Dictionary<string, object>
		{
			{
				"answers",
				answers
			}
		}, delegate(NetworkData networkData)
		{
            if (networkData.errorCode == NetworkData.ErrorCode.Success)
            {
                MFMsgBox.Show(Localization.Format("의견 감사합니다!\n즐겁게 플레이하고 계신다면 게임을 평가해주세요.\n별점은 개발자에게 큰 힘이됩니다!"), string.Empty, delegate(bool isOk)
                {
                    if (isOk)
                    {
                        Singleton<GameManager>.Instance.LinkReview();
                    }
                }, Localization.Format("리뷰남기기"), Localization.Format("나중에"));
                // Diamonds are granted only on success; a failed request shows a network message
                // and keeps the panel open to retry.
                Player.main.AddJewel(50.0, Jewel.Type.Diamond, string.Empty, "NextUpdate", true);
                this.TouchedCloseButton();
            }
            else
            {
                MFMsgBox.Show(Localization.Format("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."), string.Empty, null, null, null);
            }
            // Loading ends for both outcomes.
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, false, MFHttpManager.CachePolicy.None);
	}

	public void TouchedCloseButton()
	{
		this.Hide();
	}

	public Button sendButton;

	public UnityEngine.GameObject sendButtonDim;

	public Text etcText;

	private List<Toggle> toggles;

	private static readonly string questionKey = "Question2";
}
