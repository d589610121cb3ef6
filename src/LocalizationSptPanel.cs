/*
 * Runs a community translation panel that fetches one translation task from the server, shows it
 * in either voting mode or writing mode, and posts the player's vote or suggested text back. Start
 * requests the task, stores the source and target entries plus the mode, and then calls Init,
 * which switches the buttons, input field and texts between the two modes. Voting goes through
 * SendVote, which grants a jewel reward once the thank-you box is confirmed. Writing goes through
 * TouchedSuggestion, with ValueChangeCheck keeping the send button disabled until the input
 * differs from the source. Every finished or failed path ends in Hide, which destroys the panel.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Datas;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class LocalizationSptPanel : MonoBehaviour {
    public Transform suggesctionPanel;
    public Text titleText;
    public Text descriptionText;
    public Text fromText;
    public Text toTitle;
    public Text fromTitle;
    public InputField toInputField;
    public Button likeButton;
    public Button hateButton;
    public Button suggestionButton;

    /// <summary>
    /// Reward for a successful vote; OnEnable resets it to 3 and it drops to 0 after being granted.
    /// </summary>
    private ObscuredInt jewelCount = 3;
    private LocalizationSpt fromLocalizationSpt;
    private LocalizationSpt toLocalizationSpt;
    /// <summary>
    /// Mode string from the server; only the exact value "Vote" selects voting mode, and any other
    /// value, including null, selects writing mode.
    /// </summary>
    private string type;

    public static void Show() {
        // Loads the prefab from Resources and activates it without a parent; the work then happens
        // in Awake and Start.
        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI/LocalizationSptPanel"));
        obj.SetActive(true);
    }

    void Awake() {
        // The content panel stays hidden until Init has filled it from the server response.
        suggesctionPanel.gameObject.SetActive(false);
        likeButton.onClick.AddListener(() => SendVote(true));
        hateButton.onClick.AddListener(() => SendVote(false));
        suggestionButton.onClick.AddListener(() => TouchedSuggestion());
    }

    void OnEnable() {
        jewelCount = 3;
    }

    // Use this for initialization
    public void Start() {
        // Registered before the request, so edits made later by Init and by the player both
        // refresh the send button state.
        toInputField.onValueChanged.AddListener((string val) => ValueChangeCheck());

        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "get_localization_spt.php", new Dictionary<string, object>(), (networkData) => {
            // A null response and an error code are handled alike: a message box is shown and the
            // panel is destroyed when it closes.
            if (networkData == null || networkData.errorCode != NetworkData.ErrorCode.None) {
                MFMsgBox.Show(Localization.Format("평가가 필요한 번역이 없습니다. 다음에 다시 시도해주세요."), "", (isOK) => Hide());
            } else {
                fromLocalizationSpt = (LocalizationSpt)networkData.items["fromLocalizationSpt"];
                toLocalizationSpt = (LocalizationSpt)networkData.items["toLocalizationSpt"];
                type = networkData.items["type"].ToString();
                Init();
            }

            // Runs on both branches so the loading indicator is always released.
            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, false, MFHttpManager.CachePolicy.None);
    }

    /// <summary>
    /// Replaces the format placeholders {0} to {4} and the [c], [R] and [n] tags with fixed sample
    /// text, so raters see plain text instead of markup. For example "{0} x{1}" becomes "00 x11".
    /// </summary>
    public string ConvertIndicator(string source) {
        source = source.Replace("{0}", "00");
        source = source.Replace("{1}", "11");
        source = source.Replace("{2}", "22");
        source = source.Replace("{3}", "33");
        source = source.Replace("{4}", "44");
        source = source.Replace("[c]", "0");
        source = source.Replace("[R]", "AA");
        source = source.Replace("[n]", "99%");
        return source;
    }

    public void Init() {
        bool isWriting = (type != "Vote");

        suggestionButton.gameObject.SetActive(isWriting);

        likeButton.gameObject.SetActive(!isWriting);
        hateButton.gameObject.SetActive(!isWriting);

        toInputField.interactable = isWriting;
        fromText.text = ConvertIndicator(fromLocalizationSpt.suggestion);
        fromTitle.text = Localization.Format("원본");
        // Picks a category label from the prefix of the source's ic code; any other prefix leaves
        // the title without a suffix.
        if (fromLocalizationSpt.ic.StartsWith("HN")) {
            fromTitle.text += Localization.Format("(용사이름)");
        } else if (fromLocalizationSpt.ic.StartsWith("TIP")) {
            fromTitle.text += Localization.Format("(게임팁)");
        } else if (fromLocalizationSpt.ic.StartsWith("EQ")) {
            fromTitle.text += Localization.Format("(장비이름)");
        }

        toTitle.text = Localization.Format("번역");
        if (isWriting) {
            fromText.gameObject.SetActive(true);
            // In writing mode the target language is the player's current local code, shown by its
            // native culture name.
            toTitle.text += string.Format("({0})", CultureInfo.GetCultureInfoByIetfLanguageTag(Singleton<Localization>.Instance.localCode).NativeName);
            // Clearing the text and calling ValueChangeCheck below leave the send button disabled
            // until the player types something.
            toInputField.text = string.Empty;
            toInputField.transform.Find("Text").GetComponent<Text>().color = Color.black;
            titleText.text = Localization.Format("번역을 지원해주세요");
            descriptionText.text = Localization.Format("유저들에게 '좋아요'를 많이 받으면 크리스탈를 보내드립니다.");
            toInputField.ActivateInputField();
            toInputField.Select();
            ValueChangeCheck();
        } else {
            // In voting mode the source text is shown only when the source and target language
            // codes differ.
            fromText.gameObject.SetActive(fromLocalizationSpt.langCode != toLocalizationSpt.langCode);
            toTitle.text += string.Format("({0})", CultureInfo.GetCultureInfoByIetfLanguageTag(toLocalizationSpt.langCode).NativeName);
            toInputField.text = ConvertIndicator(toLocalizationSpt.suggestion);
            toInputField.transform.Find("Text").GetComponent<Text>().color = new Color32(213, 176, 97, 255);
            titleText.text = Localization.Format("번역이 마음에 드세요?");
            descriptionText.text = Localization.Format("위의 번역이 마음에 드시면 '좋아요'를 터치하세요");
            // Appends the like and hate counts in green and red rich text, for example "Like 12 |
            // Hate 3".
            descriptionText.text += string.Format("\n<color=#00FF00>{0} {1}</color> | <color=#FF0000>{2} {3}</color>", Localization.Format("좋아요"), toLocalizationSpt.voteLike, Localization.Format("싫어요"), toLocalizationSpt.voteHate);
        }

        suggesctionPanel.gameObject.SetActive(true);
    }

    public void ValueChangeCheck() {
        // Only plain spaces are stripped, so input made only of spaces counts as empty.
        string textWithoutSpaces = this.toInputField.text.Replace(" ", string.Empty);

        // fromText holds the converted source, so retyping that converted text exactly also keeps
        // the button disabled.
        if (this.fromText.text == this.toInputField.text || textWithoutSpaces == string.Empty) {
            this.suggestionButton.enabled = false;
        } else {
            this.suggestionButton.enabled = true;
        }
        // The Dim child acts as a visual overlay and is shown whenever the button is disabled.
        this.suggestionButton.transform.Find("Dim").gameObject.SetActive(!this.suggestionButton.enabled);
    }

    public void SendVote(bool vote) {
        PrefabSingleton<LoadingPanel>.Instance.StartProcess();
        // Identifies the suggestion being judged by its ic, language code and author id, all taken
        // from toLocalizationSpt.
        Dictionary<string, object> doc = new Dictionary<string, object>() {
            { "ic", toLocalizationSpt.ic },
            { "langCode", toLocalizationSpt.langCode },
            { "supporterId", toLocalizationSpt.playerId },
            { "vote", vote }
        };
        Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "set_localization_vote.php", doc, (networkData) => {
            // On failure only the loading indicator is cleared and the panel stays open, so the
            // player can vote again.
            if (networkData != null && networkData.errorCode == NetworkData.ErrorCode.None) {
                Hide();
                MFMsgBox.Show(Localization.Format("참여해 주셔서 감사합니다. 번역 개선을 위해 노력하겠습니다"), "", (isOK) => {
                    // 크리스탈 보상
                    Player.main.AddJewel(jewelCount, Jewel.Type.Diamond, string.Empty, "Spt_" + toLocalizationSpt.ic, true);
                    jewelCount = 0;
                });
            }

            PrefabSingleton<LoadingPanel>.Instance.EndProcess();
        }, true, MFHttpManager.CachePolicy.None);
    }

    public void TouchedSuggestion() {
        MFMsgBox.ShowOkCancel(Localization.Format("작성한 번역을 전송하시겠습니까?"), "", (isOk) => {
            if (isOk) {
                PrefabSingleton<LoadingPanel>.Instance.StartProcess();
                // Sends the raw input text, not a converted one, together with the source ic and
                // the player's local code; no reward is granted on this path.
                Dictionary<string, object> doc = new Dictionary<string, object>() {
                    { "ic", fromLocalizationSpt.ic },
                    { "localCode", Singleton<Localization>.Instance.localCode },
                    { "suggestion", toInputField.text }
                };
                Singleton<MFHttpManager>.Instance.Request(GameManager.GetServerUrl() + "set_localization_spt.php", doc, (networkData) => {
                    if (networkData != null && networkData.errorCode == NetworkData.ErrorCode.None) {
                        MFMsgBox.Show(Localization.Format("참여해 주셔서 감사합니다. 번역 개선을 위해 노력하겠습니다"), "", (isOK) => Hide());
                    }

                    PrefabSingleton<LoadingPanel>.Instance.EndProcess();
                }, true, MFHttpManager.CachePolicy.None);
            }
        });
    }

    public void TouchedCloseButton() {
        Hide();
    }

    public void Hide() {
        Destroy(gameObject);
    }
}
