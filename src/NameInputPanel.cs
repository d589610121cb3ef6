/*
 * Shows a pop-up where the player picks a user name, checks the name on each edit and again on
 * submit, and sends it to the server. Show creates the panel and stores a callback. Start hooks
 * edits to ValueChangeCheck, which shows the first rule the text breaks. TouchedStart sends only a
 * name that passes CheckInputText; on success it updates the local player and rank data, runs the
 * callback and destroys the panel.
 */
using System;
using System.Collections.Generic;
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class NameInputPanel : MonoBehaviour
{
	/// <summary>
	/// Loads the prefab from Resources, focuses the input field and shows a warning text until the
	/// first edit replaces it.
	/// </summary>
	public static void Show(Action OkAction)
	{
        GameObject obj = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/UI/NameInputPanel"));
        NameInputPanel panel = obj.GetComponent<NameInputPanel>();
        panel.userNameInputField.ActivateInputField();
        panel.userNameInputField.Select();
        panel.OkAction = OkAction;
        panel.descriptionText.text = Localization.Format("타인에게 불쾌감을 줄 수 있는 이름은 \n제재를 받을 수 있습니다.");
	}

	public void Start()
	{
		// Re-validates on every change to the text, so the hint always matches what is typed.
		this.userNameInputField.onValueChanged.AddListener(delegate(string a)
		{
			this.ValueChangeCheck();
		});
	}

	/// <summary>
	/// Checks run in order and the first failure sets helpText and returns false; a length of 3 to
	/// 16 by LenghtToWide passes.
	/// </summary>
	public bool CheckInputText(out string helpText)
	{
		int length = this.userNameInputField.text.LenghtToWide();
		if (length < 3)
		{
			helpText = Localization.Format("이름이 너무 짧습니다");
			return false;
		}
		if (length > 16)
		{
			helpText = Localization.Format("이름이 너무 깁니다");
			return false;
		}
		if (!this.userNameInputField.text.IsLangOrDigit())
		{
			helpText = Localization.Format("특수문자나 공백은 사용할 수 없습니다");
			return false;
		}
		long number;
		// Rejects text that parses whole as a long, e.g. "12345"; "a1234" fails to parse and
		// passes.
		if (long.TryParse(this.userNameInputField.text, out number))
		{
			helpText = Localization.Format("이름이 숫자로만 이루어져 있습니다. 1자 이상은 문자를 입력해주세요");
			return false;
		}
		helpText = string.Empty;
		return true;
	}

	public void ValueChangeCheck()
	{
		string helpText;
		this.CheckInputText(out helpText);
		// A valid name leaves helpText empty, which clears the hint.
		this.descriptionText.text = helpText;
	}

	public void TouchedStart()
	{
		string helpText;
		// Invalid names show a message box and return before the loading panel starts or any
		// request is sent.
		if (!this.CheckInputText(out helpText))
		{
			MFMsgBox.Show(helpText, string.Empty, delegate(bool isOk)
			{
			}, null, null);
			return;
		}
		PrefabSingleton<LoadingPanel>.Instance.StartProcess();
		Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "set_player_name.php", new Dictionary<string, object>
		{
			{
				"userName",
				this.userNameInputField.text
			}
		}, delegate(NetworkData networkData)
		{
            if (networkData.errorCode == NetworkData.ErrorCode.Success)
            {
                Player.main.userName = this.userNameInputField.text;
                // Every cached Rank gets the new name, so rank entries match the player without
                // reloading.
                foreach (Rank rank in Singleton<DataManager>.Instance.ranks.Values)
                {
                    rank.userName = Player.main.userName;
                }
                // Runs the caller's callback before the panel destroys itself.
                this.OkAction.Invoke();
                this.Hide();
            }
            else if (networkData.errorCode == NetworkData.ErrorCode.Duplicated)
            {
                MFMsgBox.Show(Localization.Format("다른 유저가 사용하고 있는 이름입니다.\n다른 이름을 입력해 주세요"), "알림", delegate(bool isOk)
                {
                }, null, null);
            }
            // Ends loading for every result; error codes other than Duplicated show nothing and
            // leave the panel open.
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, true, MFHttpManager.CachePolicy.None);
	}

	public void TouchedCancelButton()
	{
		this.Hide();
	}

	public void Hide()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	public InputField userNameInputField;

	public Text userNameText;

	public Text descriptionText;

	private Action OkAction;
}
