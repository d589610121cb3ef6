/*
 * A modal panel where the player names a referrer, which can only be done once. Show instantiates
 * it, focuses the input and sets the UI from whether Player.main.recommender is already set.
 * TouchedStart checks the input locally, then posts it to set_recommender.php behind a loading
 * panel; on success it stores the returned id, grants 100 diamonds and refreshes. The share button
 * offers a text with the player's own name to pass on, and cancel destroys the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class RecommenderInputPanel : MonoBehaviour
{
    public Text title;
    public InputField userNameInputField;
    public Text userNameText;
    public Button okButton;

    public static void Show()
    {
        GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/UI/RecommenderInputPanel"));
        var inputPanel = obj.GetComponent<RecommenderInputPanel>();
        inputPanel.userNameInputField.ActivateInputField();
        inputPanel.userNameInputField.Select();
		inputPanel.UpdateUI();
    }

    public void Start()
    {
    }

    public void UpdateUI()
    {
        // Any positive recommender marks the referral as done, disabling OK and hiding the input.
        if (Datas.Player.main.recommender > 0)
        {
            this.title.text = Localization.Format("추천인 입력완료");
            this.okButton.interactable = false;
            this.userNameInputField.gameObject.SetActive(false);
        }
        else
        {
            this.title.text = Localization.Format("추천인을 입력해주세요.");
            this.okButton.interactable = true;
            this.userNameInputField.gameObject.SetActive(true);
        }
    }

    public void TouchedStart()
    {
        // Each failed check shows a message and returns before any request is sent.
        if (userNameInputField.text.Length < 1)
        {
            MFMsgBox.Show(Localization.Format("추천인을 입력해주세요."), "알림", (isOk) =>
            {

            });
            return;
        }
		if(!userNameInputField.text.IsLangOrDigit())
		{
            MFMsgBox.Show(Localization.Format("특수문자나 공백은 사용할 수 없습니다"), "알림", (isOk) =>
            {

            });
            return;
        }
		// The input is cast to ObscuredString to compare with the player's obscured user name.
		if((ObscuredString)userNameInputField.text == Datas.Player.main.userName)
		{
            MFMsgBox.Show(Localization.Format("본인을 추천인으로 입력할 수 없습니다"), "알림", (isOk) =>
            {

            });
            return;
        }

		// The loading panel started here is ended in the callback for every error code, including
		// ones that show no message.
		PrefabSingleton<LoadingPanel>.Instance.StartProcess();
		Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "set_recommender.php", new Dictionary<string, object>{
			{ "userName", userNameInputField.text },
		}, (networkData) =>
		{
			if(networkData.errorCode == NetworkData.ErrorCode.Ok)
			{
				// The id the server returns becomes the local recommender, which makes UpdateUI
				// lock the panel.
				Datas.Player.main.recommender = Convert.ToInt64(networkData.items["recommender"]);

				Datas.Player.main.AddJewel(100, Datas.Jewel.Type.Diamond, string.Empty, "Recommender", true);

				Singleton<GameManager>.Instance.LogEvent("Setting", "SetRecommender");
				UpdateUI();
			}
			else if(networkData.errorCode == NetworkData.ErrorCode.NotExistNickname)
			{
				MFMsgBox.Show(Localization.Format("존재하지 않는 닉네임입니다.\n추천인의 닉네임을 다시 확인해 주세요"), "알림", (isOk) =>
				{

				});
			}
			PrefabSingleton<LoadingPanel>.Instance.EndProcess();
		}, true, MFHttpManager.CachePolicy.None);
	}

	public void TouchedShareButton()
    {
		// This Jewel is only used to get the colored title of the 50-diamond reward for the
		// message.
		Datas.Jewel reward = new Datas.Jewel(Datas.Jewel.Type.Diamond, 50, "Recommender");
		MFMsgBox.Show(Localization.Format("게임을 카톡이나 SNS로 소문내 보세요! 추천인으로 입력될 때마다\n{0}을 소식함으로 보내드립니다.(최대 30명 제한)", reward.GetColorTitle()), string.Empty, (isOk) =>
		{
			if(isOk)
			{
				Singleton<GameManager>.Instance.LogEvent("Setting", "ShareRecommender");
				var nativeShare = new NativeShare();
				// The shared text includes the player's nickname, which others enter as their
				// referrer.
				nativeShare.ShareText(Localization.Format("[방치형RPG] 무한원정대\n추천인 : {0}\n구글플레이 http://store.example/android\niOS앱스토어 http://store.example/ios", Datas.Player.main.userName), string.Empty);
				Singleton<GameManager>.Instance.LogEvent("Setting", "Share");
            }
		}, Localization.Format("확인"), Localization.Format("취소"));
    }

    public void TouchedCancelButton()
    {
        this.Hide();
    }

    public void Hide()
    {
        // Destroys the whole panel object; Show builds a new one each time.
        Destroy(this.gameObject);
    }
}
