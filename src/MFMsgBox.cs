/*
 * Builds a reusable modal message box from a prefab with one or two buttons, routing the chosen
 * button to a bool callback and destroying itself afterwards. Show fills the texts and wires the
 * listeners, ShowOkCancel adds a cancel label, OnPressedBackKey lets the back key act like a
 * button press, and OnDisable clears the listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MFMsgBox : MonoBehaviour, IPressedBackKey {
    public Text titleText;
    public Text contentText;
    public Text okText;
    public Text cancelText;

    public RectTransform okButtonTransform;
    public RectTransform cancelButtonTransfrom;

    public Button okButton;
    public Button cancelButton;

    // Use this for initialization
    void Awake() {

    }

    // Use this for initialization
    void Start() {

    }

    void OnEnable() {

    }

    /// <summary>
    /// Clears the listeners added in Show, so a box that is disabled and re-enabled keeps no stale
    /// callbacks.
    /// </summary>
    void OnDisable() {
        okButton.onClick.RemoveAllListeners();
        cancelButton.onClick.RemoveAllListeners();
    }

    // Update
    void Update() {

    }

    /// <summary>
    /// Creates a new box on every call. The title defaults to an empty string, so the localized
    /// fallback title applies only when null is passed explicitly, while ok falls back whenever it
    /// is null.
    /// </summary>
    public static MFMsgBox Show(string content, string title = "", Action<bool> callback = null, string ok = null, string cancel = null) {
        GameObject msgBoxObject = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/MFMsgBox"));
        if (ok == null) {
            ok = Localization.Format("확인");
        }

        if (title == null) {
            title = Localization.Format("알림");
        }

        MFMsgBox msgBox = msgBoxObject.GetComponent<MFMsgBox>();
        msgBox.titleText.text = title;
        msgBox.contentText.text = content;
        msgBox.okText.text = ok;
        // The callback runs before the box is destroyed, with true for ok.
        msgBox.okButton.onClick.AddListener(() => {
            if (callback != null) callback(true);
            GameObject.Destroy(msgBoxObject);
        });

        // The cancel button appears only when a cancel label is given, and it reports false
        // through the same callback.
        if (cancel != null) {
            msgBox.cancelButtonTransfrom.gameObject.SetActive(true);
            msgBox.cancelText.text = cancel;
            msgBox.cancelButton.onClick.AddListener(() => {
                if (callback != null) callback(false);
                GameObject.Destroy(msgBoxObject);
            });
        } else {
            msgBox.cancelButtonTransfrom.gameObject.SetActive(false);
        }

        return msgBox;
    }

    public static MFMsgBox ShowOkCancel(string content, string title, Action<bool> callback) {
        // Always passes a cancel label, so the cancel button is shown.
        return Show(content, title, callback, Localization.Get("확인", "OK"), Localization.Get("취소", "Cancel"));
    }

    public void Close() {
        // Destroys the box without invoking any callback.
        Destroy(gameObject);
    }

    /// <summary>
    /// Runs the cancel listener if the cancel button's own object is active and the ok listener
    /// otherwise, so the back key behaves like a tap, callback included, and is always reported as
    /// handled.
    /// </summary>
    public bool OnPressedBackKey() {
        if (cancelButton.gameObject.activeSelf) {
            cancelButton.onClick.Invoke();
        } else {
            okButton.onClick.Invoke();
        }
        return true;
    }
}
