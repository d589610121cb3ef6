/*
 * Shows the player's mailbox as a scrolling list, rebuilding it each time the panel is enabled.
 * OnEnable clears old rows, hides the detail view and scrolls to the top, and then, if logged in,
 * RequestList fetches mail through DataManager and InitList creates one MailListItem per entry,
 * sharing one detail view among them.
 */
using Datas;
using UnityEngine;
using UnityEngine.UI;

public class MailBoxPanel : SingleInstanceUI<MailBoxPanel> {
    public ScrollRect scrollRect;
    public MailListDetail mailListDetail;

    public override void Show(Transform parent) {
        base.Show(parent);

        // Plays the open sound and logs an analytics event in addition to the base show.
        SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenPanel");
        Singleton<GameManager>.Instance.LogEvent("MailBox", "Show");
    }

    public override void Hide() {
        base.Hide();
    }

    void OnEnable() {
        // Old rows are destroyed so the list is rebuilt from current data each time the panel
        // opens.
        foreach (Transform child in scrollRect.content) {
            Destroy(child.gameObject);
        }
        mailListDetail.gameObject.SetActive(false);

        // (0,1) is the top-left of the scroll area, so the list opens at its first mail.
        scrollRect.normalizedPosition = new Vector2(0, 1);

        // When not logged in the list stays empty and no request is made.
        if (Singleton<AccountManager>.Instance.isLogin) {
            RequestList();
        }
    }

    void RequestList() {
        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Singleton<DataManager>.Instance.UpdateMailDatas(5, (errorCode) => {
            if (errorCode != 0) {
                // The list is still built after an error, from whatever mailDatas already holds.
                MFMsgBox.Show(Localization.Format("서버에 접속할 수 없습니다. 네트웍 연결을 확인해 주세요."), "");
            }
            InitList();

            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        });
    }

    void InitList() {
        for (int i = 0; i < Singleton<DataManager>.Instance.mailDatas.Count; i++) {
            MailData mailData = Singleton<DataManager>.Instance.mailDatas[i];
            MailListItem item = MailListItem.Create(scrollRect.content, mailData, mailListDetail);
            // Sets each row's position to its index, so the on-screen order follows mailDatas.
            item.transform.SetSiblingIndex(i);
        }
    }
}
